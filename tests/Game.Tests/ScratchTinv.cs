using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class ScratchTinvTests : GameTest
{
	[Fact]
	public void Drop()
	{
		Globals.GetInstance();
		Application.LoadLevel("Test Level");
		EngineHost.RunFrames(5);
		Player player = Globals.GetInstance().GetPlayer();
		IngameMenu menu = Globals.GetInstance().GetDungeon().ingameMenu;
		BaseItem dollar = Globals.GetInstance().currency;
		for (int i = 0; i < 3; i++) player.GetInventory().AddItem(dollar);
		EngineHost.SetKey(KeyCode.Tab, true); EngineHost.RunFrame(); EngineHost.SetKey(KeyCode.Tab, false); EngineHost.RunFrame();
		BaseItem mine = player.GetInventory().GetItemByPrefab(dollar);
		menu.inventoryMenu.playerList.GetListItemForItem(mine).OnPointerEnter(new PointerEventData());
		EngineHost.SetKey(KeyCode.G, true); EngineHost.RunFrame(); EngineHost.SetKey(KeyCode.G, false); EngineHost.RunFrame();
		Assert.Null(player.GetInventory().GetItemByPrefab(dollar));
		ItemPickup pickup = Object.FindObjectOfType<ItemPickup>();
		Assert.NotNull(pickup);
		Assert.Equal(3, pickup.item.GetCount());
		EngineHost.SetKey(KeyCode.Tab, true); EngineHost.RunFrame(); EngineHost.SetKey(KeyCode.Tab, false); EngineHost.RunFrame();
		pickup.OnInteract(player);
		Assert.Equal(3, player.GetInventory().GetItemCount(dollar));
	}
}
public class ScratchTinv2Tests : GameTest
{
	[Fact]
	public void EnemyDrop()
	{
		Globals.GetInstance();
		Application.LoadLevel("Test Level");
		EngineHost.RunFrames(5);
		Player player = Globals.GetInstance().GetPlayer();
		GameObject obj = new GameObject("Thug");
		obj.SetActive(false);
		obj.transform.position = new Vector3(0, 1, 4);
		obj.AddComponent<CharacterController>();
		Container inv = obj.AddComponent<Container>();
		Enemy enemy = obj.AddComponent<Enemy>();
		enemy.characterRace = Resources.Load<Race>("Races/Human");
		enemy.faction = Resources.Load<Faction>("Factions/Player");
		enemy.inventory = inv;
		enemy.randomlyGenerated = false;
		foreach (var f in typeof(Enemy).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
		{
			if (f.GetValue(enemy) != null || f.IsDefined(typeof(System.NonSerializedAttribute), false)) continue;
			if (f.FieldType == typeof(string)) f.SetValue(enemy, "");
			else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) f.SetValue(enemy, System.Activator.CreateInstance(f.FieldType));
		}
		obj.SetActive(true);
		EngineHost.RunFrames(2);
		for (int i = 0; i < 237; i++) inv.AddItem(Globals.GetInstance().currency);
		enemy.currentHP = 1;
		Weapon.ProcessHit(null, null, "-1", "0", Vector3.zero, null, null, "ignore_armor", null, null, null, false, null, enemy, true);
		Assert.False(enemy.IsAlive());
		ToiletPaperRoll[] rolls = Object.FindObjectsOfType<ToiletPaperRoll>();
		Assert.Equal(12, rolls.Length);
		int sum = 0; foreach (var r in rolls) sum += r.amount;
		Assert.Equal(237, sum);
		Assert.Equal(0, inv.GetItemCount(Globals.GetInstance().currency));
		EngineHost.RunFrames(200);
		Assert.Equal(237, player.GetInventory().GetItemCount(Globals.GetInstance().currency));
	}
}
