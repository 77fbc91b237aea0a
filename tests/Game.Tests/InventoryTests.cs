using System;
using System.Collections.Generic;
using System.Reflection;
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
		soda.pooled = true;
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
		row.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
		Assert.Equal(1, sodas.GetCount());
		Assert.NotNull(player.GetCondition(buzzed));
		Assert.Contains("You used Soda.", Messages());

		Press(KeyCode.Tab);
		Assert.Null(menu.GetCurrentMenu());
		Assert.Equal(0, player.GetHotkeyIndex(sodas));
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
		Serialized(item);
		return item;
	}

	// As Unity's serializer leaves them: no null strings or lists in public fields.
	private static void Serialized(Component component)
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (field.GetValue(component) != null || field.IsDefined(typeof(NonSerializedAttribute)))
			{
				continue;
			}
			if (field.FieldType == typeof(string))
			{
				field.SetValue(component, "");
			}
			else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
			{
				field.SetValue(component, Activator.CreateInstance(field.FieldType));
			}
		}
	}

	private List<string> Messages()
	{
		List<string> messages = new List<string>();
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
