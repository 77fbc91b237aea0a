using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class LootTests : GameTest
{
	/// <summary>
	/// A chest filled by its initializers (a Chest roll by tag and a listed loot list) opens in the
	/// loot menu; clicking a row moves one, a big stack asks how many, and the rest goes to the
	/// Stash, which every stash interactor shares.
	/// </summary>
	[Fact]
	public void AChestsLootIsTakenAndPutInTheStash()
	{
		Player player = StartLevel();
		IngameMenu menu = Globals.GetInstance().GetDungeon().ingameMenu;
		Globals.GetInstance().GetDungeonRandom().SetSeed(1);
		BaseItem bread = MakeItem("Bread", "food");
		BaseItem nails = MakeItem("Nails", "hardware");
		nails.minLootAmount = 8;
		nails.maxLootAmount = 8;
		Globals.GetInstance().items = new List<BaseItem> { bread, nails };

		GameObject crate = new GameObject("Crate");
		crate.SetActive(false);
		Container container = crate.AddComponent<Container>();
		container.containerName = "Crate";
		Chest food = crate.AddComponent<Chest>();
		food.itemCount = new IntRange(2, 2);
		food.requiredTags = "food";
		GameObject list = new GameObject("Hardware List");
		Chest hardware = list.AddComponent<Chest>();
		hardware.itemCount = new IntRange(1, 1);
		hardware.requiredTags = "hardware";
		crate.AddComponent<AddListedLoot>().lootList = list;
		LootInteractor looter = crate.AddComponent<LootInteractor>();
		looter.container = container;
		crate.SetActive(true);
		Assert.Equal(2, container.GetItemCount(bread));
		Assert.Equal(8, container.GetItemCount(nails));

		looter.OnInteract(player);
		Assert.Same(menu.lootMenu, menu.GetCurrentMenu());
		ContainerList other = menu.lootMenu.containerList;
		Click(other.GetListItemForItem(container.GetItemByPrefab(bread)));
		Assert.Equal(1, container.GetItemCount(bread));
		Assert.Equal(1, player.GetInventory().GetItemCount(bread));

		// Eight nails: the popup offers all of them, and Accept moves them.
		Click(other.GetListItemForItem(container.GetItemByPrefab(nails)));
		Assert.Equal(8, container.GetItemCount(nails));
		Press(KeyCode.Return);
		Assert.Null(container.GetItemByPrefab(nails));
		Assert.Equal(8, player.GetInventory().GetItemCount(nails));
		Press(KeyCode.Escape);
		Assert.Null(menu.GetCurrentMenu());

		GlobalContainerInteractor stash = new GameObject("Stash Box").AddComponent<GlobalContainerInteractor>();
		GlobalContainerInteractor other_stash = new GameObject("Stash Box 2").AddComponent<GlobalContainerInteractor>();
		EngineHost.RunFrame();
		stash.OnInteract(player);
		Click(menu.lootMenu.playerList.GetListItemForItem(player.GetInventory().GetItemByPrefab(bread)));
		Assert.Null(player.GetInventory().GetItemByPrefab(bread));
		Assert.Same(Globals.GetInstance().globalContainer, other_stash.container);
		Assert.Equal(1, other_stash.container.GetItemCount(bread));
	}

	/// <summary>
	/// Shift-click takes a whole stack at once; right-click on equipment in the container moves it
	/// to the player and puts it on.
	/// </summary>
	[Fact]
	public void ShiftClickTakesTheStackAndRightClickWearsEquipment()
	{
		Player player = StartLevel();
		IngameMenu menu = Globals.GetInstance().GetDungeon().ingameMenu;
		GameObject crate = new GameObject("Crate");
		Container container = crate.AddComponent<Container>();
		LootInteractor looter = crate.AddComponent<LootInteractor>();
		looter.container = container;
		BaseItem nails = MakeItem("Nails");
		for (int i = 0; i < 4; i++)
		{
			container.AddItem(nails);
		}
		BaseArmor hat = new GameObject("Hat").AddComponent<BaseArmor>();
		hat.itemName = "Hat";
		hat.equipSlot = EquipSlot.Head;
		container.AddItem(hat);

		looter.OnInteract(player);
		ContainerList other = menu.lootMenu.containerList;
		EngineHost.SetKey(KeyCode.LeftShift, true);
		Click(other.GetListItemForItem(container.GetItemByPrefab(nails)));
		EngineHost.SetKey(KeyCode.LeftShift, false);
		Assert.Equal(4, player.GetInventory().GetItemCount(nails));
		Assert.Null(container.GetItemByPrefab(nails));

		other.GetListItemForItem(container.GetItemByPrefab(hat)).OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Right });
		Assert.Null(container.GetItemByPrefab(hat));
		Assert.Same(player.GetInventory().GetItemByPrefab(hat), player.GetEquipmentInSlot(EquipSlot.Head));
	}
}
