/*
 * Rolls a LootRoll into a new Container under twelve seeds. It checks that each container holds
 * exactly one item from the list, that both items appear across the seeds, and that the cans come
 * in both amounts of their 2 to 3 range.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LootRollTests : GameTest
{
	[Fact]
	public void ContainerGetsOneRolledItemInItsLootRange()
	{
		BaseItem cans = MakeItem("Cans", 2, 3);
		BaseItem bottles = MakeItem("Bottles", 1, 1);
		HashSet<BaseItem> picked = new HashSet<BaseItem>();
		HashSet<int> amounts = new HashSet<int>();
		for (int seed = 1; seed <= 12; seed++)
		{
			Globals.GetInstance().GetDungeonRandom().SetSeed(seed);
			GameObject box = new GameObject("Box");
			// LootRoll and Container are added while the object is inactive, so the roll happens
			// on activation with both components present.
			box.SetActive(false);
			box.AddComponent<LootRoll>().items = new List<BaseItem> { cans, bottles };
			Container container = box.AddComponent<Container>();
			box.SetActive(true);

			List<BaseItem> items = container.GetItems();
			Assert.Single(items);
			picked.Add(items[0].GetPrefab());
			if (items[0].GetPrefab() == cans)
			{
				amounts.Add(container.GetItemCount(cans));
			}
		}
		Assert.Equal(2, picked.Count);
		// The maximum is a possible roll.
		Assert.Equal(new HashSet<int> { 2, 3 }, amounts);
	}

	static BaseItem MakeItem(string name, int min, int max)
	{
		BaseItem item = MakeItem(name);
		item.minLootAmount = min;
		item.maxLootAmount = max;
		return item;
	}
}
