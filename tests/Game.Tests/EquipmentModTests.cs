using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class EquipmentModTests : GameTest
{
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
		BaseItem guts = MakeItem<BaseItem>("Guts", "guts");
		BaseItem plank = MakeItem<BaseItem>("Plank", "");
		BaseArmor bat = MakeItem<BaseArmor>("Bat", "wood");
		EquipmentModification important = new GameObject("Important").AddComponent<EquipmentModification>();
		important.modificationName = "Important";
		important.nameModification = "Important [ITEM]";
		important.attributeEffects = new List<BuffAttribute>();
		ModItem seal = MakeItem<ModItem>("Seal", "");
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
		Click("Soak stamp in guts");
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

	private Player StartLevel()
	{
		Globals.GetInstance();
		Application.LoadLevel("Test Level");
		EngineHost.RunFrames(5);
		return Globals.GetInstance().GetPlayer();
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

	private T MakeItem<T>(string name, string tags) where T : BaseItem
	{
		T item = new GameObject(name).AddComponent<T>();
		item.itemName = name;
		item.itemTags = tags;
		return item;
	}
}
