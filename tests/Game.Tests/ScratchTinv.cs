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
