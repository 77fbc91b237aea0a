using System.Collections.Generic;
using UnityEngine;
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
		BaseItem vial = MakeItem("Vial");
		GameObject obj = new GameObject("Chemistry Set");
		obj.SetActive(false);
		ChemistrySet set = obj.AddComponent<ChemistrySet>();
		set.readyEffect = new GameObject("Ready");
		set.chemicalLoadedEffect = new GameObject("Loaded");
		set.cookingEffect = new GameObject("Cooking");
		set.requiredItem = vial;
		obj.SetActive(true);
		player.GetInventory().AddItem(pills);

		set.OnInteract(player);
		PressButton("Analyze substance");
		ClickRow(pills);
		Assert.Contains(pills, set._knownRecipes);
		Assert.Null(player.GetInventory().GetItemByPrefab(pills));

		set.OnInteract(player);
		PressButton("Concoct substance");
		PressButton("Make Pills");
		EngineHost.RunFrame();
		Assert.True(set.cookingEffect.activeSelf);
		Globals.GetInstance().AdvanceTime(set.brewTime);
		EngineHost.RunFrame();
		Assert.True(set.readyEffect.activeSelf);

		set.OnInteract(player);
		PressButton("Collect substance with Vial");
		Assert.Null(player.GetInventory().GetItemByPrefab(pills));
		player.GetInventory().AddItem(vial);
		set.OnInteract(player);
		PressButton("Collect substance with Vial");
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
		plot.plotAnimation.animations = new AnimationClip[] { MakeAnimationClip("Idle", 1f), MakeAnimationClip("Growth", 1f) };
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
		PressButton("Remove Tomato Sprout");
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
		BaseItem potato = MakeItem("Potato");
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

	/// <summary>
	/// The stamp soaks in guts for its cooldown of world time, then stamps a chosen piece of
	/// equipment with its mod (renaming it); the item converter smashes that piece into its
	/// materials and gives the mod back as its ModItem.
	/// </summary>
	[Fact]
	public void TheStampModsEquipmentAndTheConverterGivesTheModBack()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		BaseItem guts = MakeItem("Guts", "guts");
		BaseItem plank = MakeItem("Plank");
		BaseArmor bat = MakeItem<BaseArmor>("Bat", "wood");
		EquipmentModification important = new GameObject("Important").AddComponent<EquipmentModification>();
		important.modificationName = "Important";
		important.nameModification = "Important [ITEM]";
		ModItem seal = MakeItem<ModItem>("Seal");
		seal.mod = important;
		globals.items = new List<BaseItem> { guts, plank, bat, seal };
		player.GetInventory().AddItem(guts);
		BaseEquipment my_bat = player.GetInventory().AddItem(bat) as BaseEquipment;

		GameObject obj = new GameObject("Stamp");
		obj.SetActive(false);
		ImportantStamp stamp = obj.AddComponent<ImportantStamp>();
		stamp.readyEffect = new GameObject("Ready");
		stamp.equipmentMod = important;
		obj.SetActive(true);

		stamp.OnInteract(player);
		PressButton("Soak stamp in guts");
		ClickRow(guts);
		Assert.Equal("Use\nSoaking Important Looking Stamp", stamp.GetInteractText(player));
		stamp.OnInteract(player);
		Assert.Null(Globals.GetInstance().GetDungeon().ingameMenu.GetCurrentMenu());

		globals.AdvanceTime(stamp.cooldown);
		EngineHost.RunFrame();
		Assert.True(stamp.readyEffect.activeSelf);
		stamp.OnInteract(player);
		ClickRow(bat);
		Assert.True(my_bat.HasMod(important));
		Assert.Equal("Important Bat", my_bat.GetItemName());
		Assert.Equal("Use\nImportant Looking Stamp", stamp.GetInteractText(player));

		ItemConverter converter = new GameObject("Smasher").AddComponent<ItemConverter>();
		converter.itemConversions = new List<ItemConverter.ItemConversion>
		{
			new ItemConverter.ItemConversion { item = plank, requiredTag = "wood", amount = 2 },
			new ItemConverter.ItemConversion { item = guts, requiredTag = "flesh", amount = 1 }
		};
		converter.OnInteract(player);
		ClickRow(bat);
		Assert.Equal("Success!", globals.popup.popupTitle.text);
		Assert.Null(player.GetInventory().GetItemByPrefab(bat));
		Assert.False(my_bat.HasMod(important));
		Assert.Equal(2, player.GetInventory().GetItemCount(plank));
		Assert.Equal(1, player.GetInventory().GetItemCount(seal));
		Assert.Equal(1, player.GetInventory().GetItemCount(guts));
	}

	/// <summary>
	/// Clicks the player's item of this prefab in the open item select menu.
	/// </summary>
	private void ClickRow(BaseItem prefab)
	{
		ItemSelect select = Globals.GetInstance().GetDungeon().ingameMenu.itemSelect;
		Assert.Same(select, Globals.GetInstance().GetDungeon().ingameMenu.GetCurrentMenu());
		BaseItem item = Globals.GetInstance().GetPlayer().GetInventory().GetItemByPrefab(prefab);
		Click(select.playerList.GetListItemForItem(item));
	}
}
