/*
 * Checks GetRandomItem against a three-item table under a fixed seed. Items are filtered by tag, a
 * required key keeps an item out until the key is held, and draws follow defaultItemWeight.
 */
using System.Collections.Generic;
using Xunit;

public class LootTableTests : GameTest
{
	[Fact]
	public void RandomItemsHaveTheTagsAndFollowTheWeights()
	{
		StartLevel();
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		Globals.GetInstance().GetDungeonRandom().SetSeed(1);
		BaseItem shells = MakeItem("Shells", "ammo,shells", 1f);
		BaseItem slugs = MakeItem("Slugs", "ammo", 3f);
		slugs.requiredKeys.Add("found_slugs");
		BaseItem bread = MakeItem("Bread", "food", 5f);
		Globals.GetInstance().items = new List<BaseItem> { shells, slugs, bread };

		// Slugs weigh nothing until their key is found.
		for (int i = 0; i < 20; ++i)
		{
			Assert.Same(shells, dungeon.GetRandomItem("ammo"));
		}
		// A tag that starts with ! excludes items carrying it, which leaves only bread, and since
		// no item has drink that draw is null.
		Assert.Same(bread, dungeon.GetRandomItem("!ammo"));
		Assert.Null(dungeon.GetRandomItem("drink"));

		Globals.GetInstance().AddKey("found_slugs");
		int slug_count = 0;
		for (int i = 0; i < 400; ++i)
		{
			BaseItem item = dungeon.GetRandomItem("ammo");
			Assert.NotSame(bread, item);
			if (item == slugs)
			{
				++slug_count;
			}
		}
		// Weights 1 and 3: about three draws in four are slugs.
		Assert.InRange(slug_count, 260, 340);
	}

	private BaseItem MakeItem(string name, string tags, float weight)
	{
		BaseItem item = MakeItem(name, tags);
		item.defaultItemWeight = weight;
		return item;
	}
}
