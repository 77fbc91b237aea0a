/*
 * Shows how many of one item prefab the player carries, written as prefix + count + suffix. Update
 * polls until a player exists, then subscribes to that player's inventory change event and forces
 * a first refresh. OnDisable unsubscribes and clears the player, so the next Update subscribes
 * again.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class HUDItemCountDisplay : MonoBehaviour {
    protected Player _player;
    public BaseItem itemPrefab;
    protected int _currentCount;
    public string prefix = string.Empty;
    public string suffix = string.Empty;
    public Text text;

    public void Start() {
    }

    public void Update() {
        if (this._player == null) {
            this._player = Globals.GetInstance().GetPlayer();
            if (this._player != null) {
                this._player.GetInventory().inventoryChanged += new Container.Callback(this.OnInventoryChanged);
                // -1 matches no real count, so the refresh that follows always writes the label.
                this._currentCount = -1;
                this.OnInventoryChanged();
            }
        }
    }

    public void OnDisable() {
        if (this._player != null) {
            // A new delegate built from the same method compares equal to the one added earlier,
            // so this removes that subscription.
            this._player.GetInventory().inventoryChanged -= new Container.Callback(this.OnInventoryChanged);
            this._player = null;
        }
    }

    public void OnInventoryChanged() {
        BaseItem item_by_prefab = this._player.GetInventory().GetItemByPrefab(this.itemPrefab);
        if (item_by_prefab != null) {
            int count = item_by_prefab.GetCount();
            // Skips rewriting the label when the count has not changed.
            if (count != this._currentCount) {
                this.SetCount(count);
            }
        } else {
            // An item that is not in the inventory shows as 0.
            this.SetCount(0);
        }
    }

    public void SetCount(int count) {
        this._currentCount = count;
        this.text.text = this.prefix + this._currentCount + this.suffix;
    }
}
