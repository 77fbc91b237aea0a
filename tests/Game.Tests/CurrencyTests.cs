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
	/// Spilled currency (as Enemy.Die throws it: a sheet worth 1 and a roll worth 10) lies for its
	/// time to live, then flies to the player, who gets its worth; the HUD sums what arrives
	/// together into one message.
	/// </summary>
	[Fact]
	public void SpilledToiletPaperFliesToThePlayerAndPaysItsWorth()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		Spill(1, new Vector3(3, 1, 0));
		Spill(10, new Vector3(-3, 1, 0));

		EngineHost.RunFrames(60);
		Assert.Equal(0, player.GetInventory().GetItemCount(globals.currency));
		EngineHost.RunFrames(150);
		Assert.Equal(11, player.GetInventory().GetItemCount(globals.currency));
		Assert.Null(Object.FindObjectOfType<ToiletPaperRoll>());
		EngineHost.RunFrames(30);
		Assert.Contains("Got 11 Dollar!", CombatMessages());
	}

	private void Spill(int amount, Vector3 position)
	{
		GameObject obj = new GameObject("TP");
		obj.transform.position = position;
		obj.AddComponent<Rigidbody>();
		ToiletPaperRoll roll = obj.AddComponent<ToiletPaperRoll>();
		roll.amount = amount;
		roll.trackCurve = new AnimationCurve();
		roll.trackCurve.AddKey(new Keyframe(0f, 0f, 1f, 1f));
		roll.trackCurve.AddKey(new Keyframe(1f, 1f, 1f, 1f));
	}
}
