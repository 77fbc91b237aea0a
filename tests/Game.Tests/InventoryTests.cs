using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class InventoryTests : GameTest
{
	/// <summary>
	/// The inventory key opens the inventory; clicking a consumable uses one (its condition goes on
	/// the player); a hotkey given to the hovered item uses the next one once the menu is closed.
	/// </summary>
	[Fact]
	public void AConsumableIsUsedFromTheInventoryAndByItsHotkey()
	{
		Player player = StartLevel();
		IngameMenu menu = Globals.GetInstance().GetDungeon().ingameMenu;
		GameObject buzz = new GameObject("Buzz");
		buzz.SetActive(false);
		Condition buzzed = buzz.AddComponent<Condition>();
		buzzed.conditionName = "Buzz";
		buzzed.stackType = Condition.StackType.Stack;
		Consumable soda = MakeItem<Consumable>("Soda");
		soda.stackCapacity = 10;
		soda.conditionEffects.Add(new ConditionEffect { condition = buzzed, variables = new List<BuffAttribute>() });
		player.GetInventory().AddItem(soda);
		BaseItem sodas = player.GetInventory().AddItem(soda);
		Assert.Equal(2, sodas.GetCount());

		Press(KeyCode.Tab);
		Assert.Same(menu.inventoryMenu, menu.GetCurrentMenu());

		BaseListItem<BaseItem> row = menu.inventoryMenu.playerList.GetListItemForItem(sodas);
		row.OnPointerEnter(new PointerEventData());
		Press(KeyCode.Alpha1);
		Assert.Equal(0, player.GetHotkeyIndex(sodas));
		Click(row);
		Assert.Equal(1, sodas.GetCount());
		Assert.NotNull(player.GetCondition(buzzed));
		Assert.Contains("You used Soda.", CombatMessages());

		Press(KeyCode.Tab);
		Assert.Null(menu.GetCurrentMenu());
		Assert.Equal(0, player.GetHotkeyIndex(sodas));
		Press(KeyCode.Alpha1);
		Assert.Null(player.GetInventory().GetItemByPrefab(soda));
	}

	/// <summary>
	/// Carrying more items than the slot limit keeps the inventory open with a warning.
	/// </summary>
	[Fact]
	public void TheInventoryWontCloseOverTheCarryLimit()
	{
		Player player = StartLevel();
		IngameMenu menu = Globals.GetInstance().GetDungeon().ingameMenu;
		player.GetInventory().AddItem(MakeItem("Brick"));
		player.GetInventory().AddItem(MakeItem("Anvil"));
		player.GetInventory().slotLimit = 1;

		Press(KeyCode.Tab);
		Press(KeyCode.Tab);
		Assert.Same(menu.inventoryMenu, menu.GetCurrentMenu());
		Assert.Equal("Overencumbered!", Globals.GetInstance().popup.popupTitle.text);
	}

	/// <summary>
	/// An item lying in the world goes into the inventory when interacted with; the pickup goes.
	/// </summary>
	[Fact]
	public void AnItemPickupInteractorPutsItsItemInTheInventory()
	{
		Player player = StartLevel();
		BaseItem coin = MakeItem("Coin");
		ItemPickupInteractor pickup = new GameObject("Coin Pickup").AddComponent<ItemPickupInteractor>();
		pickup.item = coin;
		Assert.Equal("Pick up\nCoin", pickup.GetInteractText(player));

		pickup.OnInteract(player);
		EngineHost.RunFrame();

		Assert.NotNull(player.GetInventory().GetItemByPrefab(coin));
		Assert.True(pickup == null);
	}

	/// <summary>
	/// Drop Item on the hovered row drops the whole stack at the player's feet as a pickup, which
	/// gives it all back.
	/// </summary>
	[Fact]
	public void DropItemDropsTheHoveredStackAsAPickup()
	{
		Player player = StartLevel();
		IngameMenu menu = Globals.GetInstance().GetDungeon().ingameMenu;
		BaseItem dollar = Globals.GetInstance().currency;
		for (int i = 0; i < 3; i++)
		{
			player.GetInventory().AddItem(dollar);
		}
		Press(KeyCode.Tab);
		menu.inventoryMenu.playerList.GetListItemForItem(player.GetInventory().GetItemByPrefab(dollar)).OnPointerEnter(new PointerEventData());
		Press(KeyCode.G);
		Assert.Null(player.GetInventory().GetItemByPrefab(dollar));
		ItemPickup pickup = Object.FindObjectOfType<ItemPickup>();
		Assert.Equal(3, pickup.item.GetCount());
		Assert.InRange(Vector3.Distance(player.transform.position, pickup.transform.position), 0f, 0.5f);

		Press(KeyCode.Tab);
		pickup.OnInteract(player);
		Assert.Equal(3, player.GetInventory().GetItemCount(dollar));
	}
}
