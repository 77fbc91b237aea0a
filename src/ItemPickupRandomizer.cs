/*
 * On start, draws a random item prefab matching the required tags from the dungeon, spawns a copy
 * and passes it to the sibling ItemPickup. If nothing matches, the pickup object is removed.
 */
using UnityEngine;

public class ItemPickupRandomizer : MonoBehaviour {
    public string requiredTags;

    public void Start() {
        Dungeon dungeon = Globals.GetInstance().GetDungeon();
        BaseItem itemPrefab = dungeon.GetRandomItem(requiredTags);
        if (itemPrefab == null) {
            Destroy(this.gameObject);
            return;
        }
        BaseItem newItem = (Instantiate(itemPrefab.gameObject) as GameObject).GetComponent<BaseItem>();
        newItem.itemPrefab = itemPrefab;
        if (newItem.pooled) {
            // Pooled items get a random stack size from the dungeon random source, with the upper
            // bound passed as maxLootAmount + 1.
            newItem.pooledCount = Globals.GetInstance().GetDungeonRandom().Range(newItem.minLootAmount, newItem.maxLootAmount + 1);
        }
		GetComponent<ItemPickup>().SetItem(newItem);
    }
}
