using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fills a container with one item picked at random from the list, using the dungeon's random
/// source; the amount is rolled between the item's minimum and maximum loot amounts.
/// </summary>
public class LootRoll : InventoryInitializer
{
	public List<BaseItem> items;

	protected override void _Apply(Container container)
	{
		SeededRandom random = Globals.GetInstance().GetDungeonRandom();
		BaseItem item = Util.GetRandom(items, random);
		if (item == null)
		{
			return;
		}
		// The upper bound is exclusive, hence +1, as in Chest.
		int num = random.Range(item.minLootAmount, item.maxLootAmount + 1);
		for (int i = 0; i < num; i++)
		{
			container.AddItem(item, false);
		}
	}
}
