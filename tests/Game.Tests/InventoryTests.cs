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
		buzzed.stackType = Condition.StackType.Stack;
		Consumable soda = MakeItem<Consumable>("Soda");
		soda.pooled = true;
		soda.stackCapacity = 10;
		soda.conditionEffects.Add(new ConditionEffect { condition = buzzed, variables = new System.Collections.Generic.List<BuffAttribute>() });
		player.GetInventory().AddItem(soda);
		BaseItem sodas = player.GetInventory().AddItem(soda);
		Assert.Equal(2, sodas.GetCount());

		Press(KeyCode.Tab);
		Assert.Same(menu.inventoryMenu, menu.GetCurrentMenu());

		BaseListItem<BaseItem> row = menu.inventoryMenu.playerList.GetListItemForItem(sodas);
		row.OnPointerEnter(new PointerEventData());
		Press(KeyCode.Alpha1);
		row.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
		Assert.Equal(1, sodas.GetCount());
		Assert.NotNull(player.GetCondition(buzzed));
		Assert.Contains("You used Soda.", Messages());

		Press(KeyCode.Tab);
		Assert.Null(menu.GetCurrentMenu());
		Press(KeyCode.Alpha1);
		Assert.Null(player.GetInventory().GetItemByPrefab(soda));
	}

	/// <summary>
	/// An item lying in the world goes into the inventory when interacted with; the pickup goes.
	/// </summary>
	[Fact]
	public void AnItemPickupInteractorPutsItsItemInTheInventory()
	{
		Player player = StartLevel();
		BaseItem coin = MakeItem<BaseItem>("Coin");
		ItemPickupInteractor pickup = new GameObject("Coin Pickup").AddComponent<ItemPickupInteractor>();
		pickup.item = coin;
		Assert.Equal("Pick up\nCoin", pickup.GetInteractText(player));

		pickup.OnInteract(player);
		EngineHost.RunFrame();

		Assert.NotNull(player.GetInventory().GetItemByPrefab(coin));
		Assert.True(pickup == null);
	}

	private Player StartLevel()
	{
		Globals.GetInstance();
		Application.LoadLevel("Test Level");
		EngineHost.RunFrames(5);
		return Globals.GetInstance().GetPlayer();
	}

	private T MakeItem<T>(string name) where T : BaseItem
	{
		GameObject prefab = new GameObject(name);
		T item = prefab.AddComponent<T>();
		item.itemName = name;
		if (item is Consumable)
		{
			(item as Consumable).conditionEffects = new System.Collections.Generic.List<ConditionEffect>();
		}
		return item;
	}

	private System.Collections.Generic.List<string> Messages()
	{
		System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();
		foreach (UnityEngine.UI.Text text in Globals.GetInstance().GetDungeon().hud.combatMessageList.GetComponentsInChildren<UnityEngine.UI.Text>())
		{
			messages.Add(text.text);
		}
		return messages;
	}

	private void Press(KeyCode key)
	{
		EngineHost.SetKey(key, true);
		EngineHost.RunFrame();
		EngineHost.SetKey(key, false);
		EngineHost.RunFrame();
	}
}
