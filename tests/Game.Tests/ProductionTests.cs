using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class ProductionTests : GameTest
{
	/// <summary>
	/// Analysing a drug learns (and uses up) it; concocting it brews for an hour of world time;
	/// collecting it then takes a vial, and without one only tells so.
	/// </summary>
	[Fact]
	public void TheChemistrySetLearnsBrewsAndCollectsADrugWithAVial()
	{
		Player player = StartLevel();
		BaseItem pills = MakeItem("Pills", "drugs");
		BaseItem vial = MakeItem("Vial", "");
		GameObject obj = new GameObject("Chemistry Set");
		obj.SetActive(false);
		ChemistrySet set = obj.AddComponent<ChemistrySet>();
		set.readyEffect = new GameObject("Ready");
		set.chemicalLoadedEffect = new GameObject("Loaded");
		set.cookingEffect = new GameObject("Cooking");
		set.requiredItem = vial;
		set._knownRecipes = new List<BaseItem>();
		obj.SetActive(true);
		player.GetInventory().AddItem(pills);

		set.OnInteract(player);
		Click("Analyze substance");
		ClickRow(pills);
		Assert.Contains(pills, set._knownRecipes);
		Assert.Null(player.GetInventory().GetItemByPrefab(pills));

		set.OnInteract(player);
		Click("Concoct substance");
		Click("Make Pills");
		EngineHost.RunFrame();
		Assert.True(set.cookingEffect.activeSelf);
		Globals.GetInstance().AdvanceTime(set.brewTime);
		EngineHost.RunFrame();
		Assert.True(set.readyEffect.activeSelf);

		set.OnInteract(player);
		Click("Collect substance with Vial");
		Assert.Null(player.GetInventory().GetItemByPrefab(pills));
		player.GetInventory().AddItem(vial);
		set.OnInteract(player);
		Click("Collect substance with Vial");
		Assert.Equal(1, player.GetInventory().GetItemCount(pills));
		Assert.Null(player.GetInventory().GetItemByPrefab(vial));
		Assert.False(set.IsReady());
	}

	/// <summary>
	/// A plantable item is planted from the inventory, ripens over growTime, is harvested (and
	/// replanted), and the sprout can be removed.
	/// </summary>
	[Fact]
	public void AGardenPlotGrowsItsPlantAndIsHarvestedUntilTheSproutIsRemoved()
	{
		Player player = StartLevel();
		BaseItem tomato = MakeItem("Tomato", "plantable");
		tomato.itemModel = new GameObject("Tomato Model");
		GameObject obj = new GameObject("Garden Plot");
		obj.SetActive(false);
		GardenPlot plot = obj.AddComponent<GardenPlot>();
		plot.readyEffect = new GameObject("Ready");
		plot.objectModelContainer = new GameObject("Models");
		plot.plotAnimation = obj.AddComponent<Animation>();
		plot.plotAnimation.animations = new AnimationClip[] { Clip("Idle"), Clip("Growth") };
		obj.SetActive(true);
		player.GetInventory().AddItem(tomato);

		plot.OnInteract(player);
		ClickRow(tomato);
		Assert.Null(player.GetInventory().GetItemByPrefab(tomato));
		Assert.Equal("Remove \nTomato Sprout", plot.GetInteractText(player));
		Assert.Equal(1, plot.objectModelContainer.transform.childCount);

		Globals.GetInstance().AdvanceTime(plot.growTime);
		EngineHost.RunFrame();
		Assert.Equal("Harvest\nTomato", plot.GetInteractText(player));
		Assert.True(plot.readyEffect.activeSelf);
		plot.OnInteract(player);
		Assert.Equal(1, player.GetInventory().GetItemCount(tomato));
		Assert.Equal("Remove \nTomato Sprout", plot.GetInteractText(player));

		plot.OnInteract(player);
		Click("Remove Tomato Sprout");
		Assert.Equal("Plant\nGarden Plot", plot.GetInteractText(player));
		Assert.Null(plot.plantedItem);
	}

	/// <summary>
	/// A seed planted in the item generator gives its last growth stage's item after 3600 of world
	/// time, and nothing before.
	/// </summary>
	[Fact]
	public void TheItemGeneratorGivesTheSeedsHarvestAfterAnHour()
	{
		Player player = StartLevel();
		BaseItem potato = MakeItem("Potato", "");
		PlantSeedItem seed = new GameObject("Potato Seed").AddComponent<PlantSeedItem>();
		seed.itemName = "Potato Seed";
		// PlantGrowthStage isn't [Serializable], so the stages are set in code.
		seed.growthStages = new List<PlantSeedItem.PlantGrowthStage> { new PlantSeedItem.PlantGrowthStage { harvestItem = potato } };
		ItemGenerator generator = new GameObject("Planter").AddComponent<ItemGenerator>();
		player.GetInventory().AddItem(seed);

		generator.OnInteract(player);
		ClickRow(seed);
		Assert.Null(player.GetInventory().GetItemByPrefab(seed));
		generator.OnInteract(player);
		Assert.Null(player.GetInventory().GetItemByPrefab(potato));

		Globals.GetInstance().AdvanceTime(3600f);
		generator.OnInteract(player);
		Assert.Equal(1, player.GetInventory().GetItemCount(potato));
		Assert.False(generator.IsReady());
	}

	private Player StartLevel()
	{
		Globals.GetInstance();
		Application.LoadLevel("Test Level");
		EngineHost.RunFrames(5);
		return Globals.GetInstance().GetPlayer();
	}

	private static AnimationClip Clip(string name)
	{
		AnimationClip clip = new AnimationClip();
		clip.name = name;
		clip.length = 1f;
		return clip;
	}

	/// <summary>
	/// Clicks the player's item of this prefab in the open item select menu.
	/// </summary>
	private void ClickRow(BaseItem prefab)
	{
		ItemSelect select = Globals.GetInstance().GetDungeon().ingameMenu.itemSelect;
		Assert.Same(select, Globals.GetInstance().GetDungeon().ingameMenu.GetCurrentMenu());
		BaseItem item = Globals.GetInstance().GetPlayer().GetInventory().GetItemByPrefab(prefab);
		select.playerList.GetListItemForItem(item).OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
	}

	private void Click(string label)
	{
		foreach (PopupWidget widget in Globals.GetInstance().popup.widgets)
		{
			if (widget is PopupButton && ((PopupButton)widget).label.text.EndsWith(label))
			{
				((PopupButton)widget).OnPointerClick(new PointerEventData());
				return;
			}
		}
		Assert.Fail("No button " + label);
	}

	private BaseItem MakeItem(string name, string tags)
	{
		BaseItem item = new GameObject(name).AddComponent<BaseItem>();
		item.itemName = name;
		item.itemTags = tags;
		return item;
	}
}
