/*
 * A station that, on interaction, opens the in-game craft menu bound to itself and plays the
 * model's Open animation if it is not already playing. It remembers the interacting player until
 * the menu closes. Then it refreshes that player's interaction target and unsubscribes.
 * GetItemCount totals an item across the player's inventory and the station's item pool. The pool
 * is the assigned container, or else a global special container.
 */
using UnityEngine;

public class CraftingStation : MonoBehaviour, Interactable {
	public GameObject model;

	public string stationName = "Crafting Station";
	public string recipeType = string.Empty;

	public Globals.SpecialContainers specialContainer;
	public Container itemPool;

	/// <summary>
	/// Set in OnInteract and cleared in OnCraftMenuClosed, so it is only meaningful while the craft
	/// menu is open.
	/// </summary>
	protected Player _player;

	public bool IsInteractable(Player player) {
		return true;
	}

	public virtual string GetInteractText(Player player) {
		string text = "Use\n" + this.stationName;

		return text;
	}

	public void OnInteract(Player player) {
		this._player = player;

		Dungeon dungeon = Globals.GetInstance().GetDungeon();

		dungeon.ingameMenu.OpenMenu(dungeon.ingameMenu.craftMenu);
		dungeon.ingameMenu.craftMenu.SetCraftingStation(this);
		// The handler is added on each interaction and removed in OnCraftMenuClosed, so handlers
		// do not pile up across uses.
		dungeon.ingameMenu.craftMenu.onClose += this.OnCraftMenuClosed;

		if (this.model != null && this.model.GetComponent<Animation>() != null && !this.model.GetComponent<Animation>().IsPlaying("Open")) {
			this.model.GetComponent<Animation>().Play("Open");
		}
	}

	/// <summary>
	/// Uses the same counting rules as CraftingRecipe.CanCraft: pooled items add their stack count,
	/// others add one per instance with a matching prefab. For example, 2 held by the player plus 5
	/// in the pool returns 7.
	/// </summary>
	public int GetItemCount(BaseItem item_prefab) {
		int counted_count = 0;
		
		BaseItem stack_item = null;
		// If the item is pooled...
		if (item_prefab.pooled) {
			// Get total count from the player's inventory
			stack_item = Globals.GetInstance().GetPlayer().GetInventory().GetItemByPrefab(item_prefab);
			if (stack_item != null) {
				counted_count += stack_item.GetCount();
			}
		} else {
			// Otherwise, count individual items
			foreach (BaseItem actual_item in Globals.GetInstance().GetPlayer().GetInventory().GetActualItemsList()) {
				if (actual_item.GetPrefab() == item_prefab) {
					counted_count += 1;
				}
			}
		}
		
		// If we've got an item pool...
		if (this.GetItemPool() != null) {
			// If the item is pooled...
			if (item_prefab.pooled) {
				// Get total count from the additional container's inventory
				stack_item = this.GetItemPool().GetItemByPrefab(item_prefab);
				if (stack_item != null) {
					counted_count += stack_item.GetCount();
				}
			} else {
				// Otherwise, count individual items
				foreach (BaseItem actual_item in this.GetItemPool().GetActualItemsList()) {
					if (actual_item.GetPrefab() == item_prefab) {
						counted_count += 1;
					}
				}
			}
		}
		
		// Returns 0 when neither source holds the item.
		return counted_count;
	}
	
	public void OnCraftMenuClosed() {
		Dungeon dungeon = Globals.GetInstance().GetDungeon();

		dungeon.ingameMenu.craftMenu.onClose -= this.OnCraftMenuClosed;

		// The player's interaction target is refreshed after the menu closes, then the player
		// reference is dropped.
		this._player.UpdateInteractionTarget();
		this._player = null;
	}

	public string GetStationName() {
		return this.stationName;
	}

	public void OnTarget(Player player) {}

	/// <summary>
	/// A directly assigned container takes priority; otherwise the selected special container is
	/// looked up on Globals.
	/// </summary>
	public Container GetItemPool() {
		if (this.itemPool != null) {
			return this.itemPool;
		}
		
		return Globals.GetInstance().GetSpecialContainer(this.specialContainer);
	}
}
