using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CurrencyTests : GameTest
{
	/// <summary>
	/// The printer counts world time from the level start: before growTime it pays nothing; after
	/// 2.2 periods it pays two and keeps the leftover time toward the next.
	/// </summary>
	[Fact]
	public void TheMoneyPrinterPaysOneCurrencyPerFullPeriodOfWorldTime()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		GameObject ready = new GameObject("Ready Light");
		GameObject obj = new GameObject("Printer");
		obj.SetActive(false);
		MoneyPrinter printer = obj.AddComponent<MoneyPrinter>();
		printer.readyEffect = ready;
		obj.SetActive(true);
		EngineHost.RunFrame();

		printer.OnInteract(player);
		Assert.Equal(0, player.GetInventory().GetItemCount(globals.currency));
		Assert.False(ready.activeSelf);

		globals.AdvanceTime(2.2f * printer.growTime);
		EngineHost.RunFrame();
		Assert.True(ready.activeSelf);
		printer.OnInteract(player);
		Assert.Equal(2, player.GetInventory().GetItemCount(globals.currency));

		globals.AdvanceTime(0.8f * printer.growTime + 1f);
		printer.OnInteract(player);
		Assert.Equal(3, player.GetInventory().GetItemCount(globals.currency));
	}

	/// <summary>
	/// Deposit moves the slider's amount of currency from the player to the bank, Withdraw moves it
	/// back; withdrawing from an empty bank only tells so.
	/// </summary>
	[Fact]
	public void ThePiggyBankDepositsAndWithdrawsTheSlidersAmount()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		GameObject obj = new GameObject("Piggy Bank");
		Container bank = obj.AddComponent<Container>();
		bank.containerName = "Piggy Bank";
		PiggyBankInteractor piggy = obj.AddComponent<PiggyBankInteractor>();
		piggy.container = bank;
		piggy.itemPrefab = globals.currency;
		for (int i = 0; i < 7; ++i)
		{
			player.GetInventory().AddItem(globals.currency);
		}

		piggy.OnInteract(player);
		PressButton("Withdraw");
		Assert.Equal("Piggy Bank", globals.popup.popupTitle.text);
		PressButton("Deposit");
		PopupWidgets<PopupSlider>()[0].SetValue(5);
		PressButton("Accept");
		Assert.Equal(5, bank.GetItemCount(globals.currency));
		Assert.Equal(2, player.GetInventory().GetItemCount(globals.currency));

		PressButton("Withdraw");
		PopupWidgets<PopupSlider>()[0].SetValue(3);
		PressButton("Accept");
		Assert.Equal(2, bank.GetItemCount(globals.currency));
		Assert.Equal(5, player.GetInventory().GetItemCount(globals.currency));
		PressButton("Cancel");
		Assert.False(globals.popup.IsActive());
	}
	/// <summary>
	/// A dying enemy spills its currency as one piece per digit unit (237: 7 sheets worth 1, 3 rolls
	/// worth 10, 2 rolls worth 100); the pieces lie for a while, then fly to the player, who gets
	/// their whole worth, summed in one HUD message.
	/// </summary>
	[Fact]
	public void ADeadEnemysCurrencySpillsAndFliesToThePlayer()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		Enemy enemy = MakeHuman<Enemy>("Thug", new Vector3(0, 1, 4));
		EngineHost.RunFrames(2);
		for (int i = 0; i < 237; i++)
		{
			enemy.inventory.AddItem(globals.currency);
		}

		enemy.currentHP = 1;
		Weapon.ProcessHit(null, null, "-1", "0", Vector3.zero, null, null, "ignore_armor", null, null, null, false, null, enemy, true);
		Assert.False(enemy.IsAlive());
		Assert.Null(enemy.inventory.GetItemByPrefab(globals.currency));
		ToiletPaperRoll[] pieces = Object.FindObjectsOfType<ToiletPaperRoll>();
		Assert.Equal(12, pieces.Length);
		Assert.Equal(237, pieces.Sum(piece => piece.amount));

		EngineHost.RunFrames(60);
		Assert.Equal(0, player.GetInventory().GetItemCount(globals.currency));
		EngineHost.RunFrames(150);
		Assert.Equal(237, player.GetInventory().GetItemCount(globals.currency));
		EngineHost.RunFrames(30);
		Assert.Contains("Got 237 Dollar!", CombatMessages());
	}
}
