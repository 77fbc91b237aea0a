/*
 * Most tests take the global singleton from Globals.GetInstance, drive it with direct calls and
 * with frames stepped by EngineHost, and then check what changed. The areas covered are key flags,
 * stacked time scales, the critical-hit frame hold, courier runs, the infinite cooler, saving,
 * reset, config and quitting. A later launch of the game is simulated by calling EngineHost.Reset
 * and clearing Globals.globalsInitialized before taking the instance again. State then comes back
 * only from files in the working folder, such as savegame.json and config.sav.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class GlobalsTests : GameTest
{
	[Fact]
	public void ConsoleMacroFromWorkingFolderSetsFlagsAndClock()
	{
		Globals globals = Globals.GetInstance();
		// worldTime counts seconds, so 8 * 3600 is 8:00 AM on the first day.
		globals.worldTime = 8 * 3600;
		// The macro runs by its file name without the extension, and the line starting with // is
		// not executed.
		File.WriteAllText("macro.txt", "AddFlag met_the_dog\n// not run\nSetTime 3 30 pm\nSetTime 7 0 am\n");

		Wenzil.Console.Console.ExecuteCommand("macro");

		Assert.True(globals.HasKey("met_the_dog"));
		// 3:30 PM the same day, then 7:00 AM the next.
		Assert.Equal(86400 + 7 * 3600, globals.GetWorldTime(), 3);
		// Days count from one, so a clock of 86400 + 25200 seconds reads as Day 2 at 7:00 AM.
		Assert.Equal("Day 2, 7:00 AM", globals.GetWorldDateString());
	}

	[Fact]
	public void KeysMatchListsAndNegationsAndNotifyOnChangeOnly()
	{
		Globals globals = Globals.GetInstance();
		int changes = 0;
		// The counter shows how many times the event fired, which should be only when the key set
		// actually changes.
		globals.onKeysChanged += () => changes++;

		globals.AddKey("can_visit_cooler_2");
		// Adding a key that is already present does not notify, so the count stays at 1.
		globals.AddKey("can_visit_cooler_2");
		Assert.Equal(1, changes);
		// An empty query names no keys, so it holds.
		Assert.True(globals.HasKey(""));
		// A query is a comma list in which every term must hold, and spaces around the terms are
		// allowed. A leading ! requires the key to be absent.
		Assert.True(globals.HasKey("can_visit_cooler_2, !disable_car"));
		Assert.False(globals.HasKey("can_visit_cooler_2,disable_car"));
		Assert.False(globals.HasKey("!can_visit_cooler_2"));

		globals.RemoveKey("can_visit_cooler_2");
		// Removing a key that is not there does not notify, so the count reaches 2 rather than 3.
		globals.RemoveKey("can_visit_cooler_2");
		Assert.Equal(2, changes);
		Assert.True(globals.HasKey("!can_visit_cooler_2"));
	}

	[Fact]
	public void TimeScalesAndFrameHoldsStopTheWorld()
	{
		Globals globals = Globals.GetInstance();
		globals.AddTimeScale("photo_mode", 0f);
		// A time scale takes effect on the next frame, not at the AddTimeScale call.
		EngineHost.RunFrame();
		Assert.Equal(0f, Time.timeScale);
		Assert.True(globals.GetWorldPaused());
		// Once the scale is zero, the frame's deltaTime is zero as well.
		EngineHost.RunFrame();
		Assert.Equal(0f, Time.deltaTime);

		globals.RemoveTimeScale("photo_mode");
		// With photo_mode removed, 0.5 × 0.5 gives 0.25, so named scales combine by multiplying.
		globals.AddTimeScale("slow_a", 0.5f);
		globals.AddTimeScale("slow_b", 0.5f);
		EngineHost.RunFrame();
		Assert.Equal(0.25f, Time.timeScale);
		globals.RemoveTimeScale("slow_a");
		globals.RemoveTimeScale("slow_b");

		// A critical hit holds the frame for a tenth of a second of real time.
		globals.FreezeFrame();
		// The hold runs on real time. After 0.05 s of a 0.1 s hold the scale is still 0, and after
		// a second 0.05 s frame it is back to 1.
		EngineHost.RunFrame(0.05f);
		Assert.Equal(0f, Time.timeScale);
		EngineHost.RunFrame(0.05f);
		Assert.Equal(1f, Time.timeScale);

		// With this option set, FreezeFrame leaves the scale alone.
		globals.critFrameHoldDisabled = true;
		globals.FreezeFrame();
		EngineHost.RunFrame(0.05f);
		Assert.Equal(1f, Time.timeScale);
	}
	[Fact]
	public void OnlineCourierRunNeedsTheServerAndRunsOnceADay()
	{
		Globals globals = Globals.GetInstance();
		bool failed = false;
		bool started = false;
		// The final true asks for an online run. Before any server time has arrived, only the
		// failure callback runs and no run starts.
		globals.StartCourierRun(() => failed = true, () => started = true, true);
		Assert.True(failed);
		Assert.False(globals.IsInfiniteCooler());

		// GetTimeFromServer is a coroutine, so it needs to be started and given a frame before
		// online mode reports true.
		globals.StartCoroutine(globals.GetTimeFromServer(null));
		EngineHost.RunFrame();
		Assert.True(globals.IsOnlineMode());
		failed = false;
		globals.StartCourierRun(() => failed = true, () => started = true, true);
		Assert.True(started);
		Assert.False(failed);
		Assert.True(globals.IsInfiniteCooler());
		DateTime today = DateTime.UtcNow.Date;
		// The seed is year * 10000 + month * 100 + day of the UTC date, so every run on the same
		// UTC day gets the same seed.
		Assert.Equal(today.Year * 10000 + today.Month * 100 + today.Day, globals.GetInfiniteSeed());

		// The next run of the game, the same day.
		EngineHost.Reset();
		// Clearing the flag makes GetInstance build fresh state, as it would on a new launch.
		Globals.globalsInitialized = false;
		globals = Globals.GetInstance();
		globals.StartCoroutine(globals.GetTimeFromServer(null));
		// This coroutine checks the run already used today, after which CanAttemptCourierRun
		// reports false.
		globals.StartCoroutine(globals.CheckCourierRunValidity());
		EngineHost.RunFrame();
		Assert.False(globals.CanAttemptCourierRun());
		failed = false;
		globals.StartCourierRun(() => failed = true, null, true);
		Assert.True(failed);
		Assert.False(globals.IsInfiniteCooler());
	}

	/// <summary>What was shipped in the courier box during a courier run arrives whole in the delivery at home.</summary>
	[Fact]
	public void ACourierRunDeliversWholeStacks()
	{
		Globals globals = Globals.GetInstance();
		// false starts the courier run without the server check.
		globals.StartCourierRun(null, null, false);
		globals.courierBox.AddItem(globals.currency);
		globals.courierBox.AddItem(globals.currency);
		globals.courierBox.AddItem(globals.lockpickItem);

		// Going home moves the courier box contents into courierRunBox with the stack counts kept:
		// 2 Dollars and 1 Lockpick.
		globals.GoHome();
		Assert.Equal(2, globals.courierRunBox.GetItemCount(globals.currency));
		Assert.Equal(1, globals.courierRunBox.GetItemCount(globals.lockpickItem));
		Assert.Empty(globals.courierBox.GetItems(true));
	}

	/// <summary>Redeeming the delivery at home moves whole stacks: to the inventory, or to the Stash when they don't fit.</summary>
	[Fact]
	public void RedeemingACourierDeliveryMovesWholeStacks()
	{
		Globals globals = Globals.GetInstance();
		Container inventory = StartLevel("Home").GetInventory();
		// The inventory is full for the first delivery; for the second it has one free slot, where
		// the Dollars and the Lockpick each fit alone but not together.
		int[] slot_limits = { inventory.GetItems().Count, inventory.GetItems().Count + 1, inventory.slotLimit };
		// The three rounds cover a full inventory, a single free slot, and the original limit.
		// Only the last round fits the whole delivery, so the first two go to the Stash
		// (globalContainer).
		for (int redeem = 0; redeem < 3; redeem++)
		{
			inventory.slotLimit = slot_limits[redeem];
			globals.courierRunBox.AddItem(globals.currency);
			globals.courierRunBox.AddItem(globals.currency);
			globals.courierRunBox.AddItem(globals.lockpickItem);
			Container destination = redeem < 2 ? globals.globalContainer : inventory;
			int dollars = destination.GetItemCount(globals.currency);
			int lockpicks = destination.GetItemCount(globals.lockpickItem);
			// IsValid performs the redemption itself, and it returns true only when the stacks
			// went to the inventory.
			Assert.Equal(redeem == 2, new GameObject().AddComponent<CourierRunRedeemTransition>().IsValid(null));
			Assert.Equal(dollars + 2, destination.GetItemCount(globals.currency));
			Assert.Equal(lockpicks + 1, destination.GetItemCount(globals.lockpickItem));
			Assert.Empty(globals.courierRunBox.GetItems(true));
		}
	}

	[Fact]
	public void InfiniteCoolerSeedsEachFloorIsNotSavedAndEndsAtHome()
	{
		Globals globals = Globals.GetInstance();
		// The floor seed is the override plus the level, so the first floor uses 42 + 1 = 43.
		globals.infiniteCoolerSeedOverride = 42;
		globals.level = 4;
		// Starting the run sets the level to 1, while the save keeps the level 4 it had before.
		globals.StartInfiniteCooler(false);

		Assert.True(globals.IsInfiniteCooler());
		Assert.Equal(1, globals.level);
		Assert.Equal(new SeededRandom(43).value, globals.GetDungeonRandom().value);
		globals.AddKey("found_in_run");
		globals.SaveGame();
		// Keys gained during the run are not written to the save.
		Assert.DoesNotContain("found_in_run", File.ReadAllText("savegame.json"));
		// The run started from where the game was saved.
		Assert.Contains("\"level\": 4", File.ReadAllText("savegame.json"));

		globals.level = 5;
		// GoHome ends the run and sets the level back to 1, and the Home scene is loaded on the
		// following frame.
		globals.GoHome();
		Assert.False(globals.IsInfiniteCooler());
		Assert.Equal(1, globals.level);
		EngineHost.RunFrame();
		Assert.Equal("Home", Application.loadedLevelName);
	}
	[Fact]
	public void LevelGetsThePlayerTheClockRunsAndThePlayerIsSaved()
	{
		Globals globals = Globals.GetInstance();
		globals.worldTime = 0.0;
		StartLevel("Home");

		Player player = globals.GetPlayer();
		Assert.NotNull(player);
		Assert.True(globals.GetDungeon().IsLevelStarted());
		Assert.True(globals.CanSave());
		double before = globals.worldTime;
		// Sixty host frames advance worldTime by 1.0, so each default frame is 1/60 s of game
		// time.
		EngineHost.RunFrames(60);
		Assert.Equal(before + 1.0, globals.worldTime, 2);

		globals.AddTimeScale("photo_mode", 0f);
		// With the world paused, the clock does not move.
		EngineHost.RunFrames(10);
		Assert.Equal(before + 1.0, globals.worldTime, 2);
		globals.RemoveTimeScale("photo_mode");

		player.characterName = "Gus";
		globals.AddKey("unlocked_computer");
		globals.level = 3;
		double saved_time = globals.worldTime;
		globals.SaveGame();
		Assert.True(File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "savegame.json")));

		// The next run of the game.
		EngineHost.Reset();
		Globals.globalsInitialized = false;
		globals = Globals.GetInstance();
		Assert.True(globals.HasKey("unlocked_computer"));
		Assert.Equal(3, globals.level);
		Assert.Equal(saved_time, globals.worldTime);
		StartLevel("Home");
		// Loading builds a new Player and restores its name from the save.
		Assert.NotSame(player, globals.GetPlayer());
		Assert.Equal("Gus", globals.GetPlayer().characterName);
	}
	[Fact]
	public void NewGameResetClearsProgressThrowsAwayBoxedItemsAndRemakesThePlayer()
	{
		Globals globals = Globals.GetInstance();
		StartLevel("Home");
		Player old_player = globals.GetPlayer();
		// GiveAllItems puts one of each item into globalContainer, which is why the two counts
		// match.
		globals.GiveAllItems();
		List<BaseItem> boxed = globals.globalContainer.GetItems(true);
		Assert.Equal(globals.items.Count, boxed.Count);
		// An item moved between boxes in a frame is kept.
		globals.courierBox.AddItem(boxed[0]);
		EngineHost.RunFrame();
		// Destroyed Unity objects compare equal to null, so == is used here rather than
		// Assert.NotNull.
		Assert.True(boxed[0] != null);
		Assert.Same(globals.courierBox, boxed[0].GetContainer());

		globals.AddKey("beat_the_game");
		globals.level = 5;
		// Reset(true) clears keys and level, and the boxed items and the old player are destroyed
		// by the next frame.
		globals.Reset(true);
		EngineHost.RunFrame();

		Assert.False(globals.HasKey("beat_the_game"));
		Assert.Equal(1, globals.level);
		Assert.All(boxed, item => Assert.True(item == null));
		Assert.Empty(globals.lostItems.GetItems(true));
		Assert.True(old_player == null);
		// Exactly one Player remains, and it is the one Globals returns.
		Assert.Same(globals.GetPlayer(), Assert.Single(UnityEngine.Object.FindObjectsOfType<Player>()));
	}
	[Fact]
	public void DeathMessageNamesVictimAndKiller()
	{
		Globals globals = Globals.GetInstance();
		StartLevel("Home");
		Player player = globals.GetPlayer();
		player.characterName = "Gus";
		player.female = false;
		WeaponClass shotgun = new GameObject("Shotgun").AddComponent<WeaponClass>();
		shotgun.killStrings = new List<string> { "[VICTIM] blew [KILLER'S] head off." };

		// The killer is the victim and female is false, so [KILLER'S] becomes "his own".
		player.OnDeath(-10f, null, null, null, null, shotgun, player);
		Assert.Equal("Gus blew his own head off.", player.killText);

		// With no killer, the kill string is not used and a plain message is written instead.
		player.OnDeath(-10f, null, null, null, null, shotgun, null);
		Assert.Equal("Gus died.", player.killText);
	}
	[Fact]
	public void OptionsFromTheConfigFileInTheWorkingFolderReachGlobals()
	{
		File.WriteAllText("config.sav", "[display]\nfov=0\n\n[input]\nsensitivity=3\n\n[gameplay]\ncrit_frame_hold_disabled=1\n");
		Globals globals = Globals.GetInstance();
		// The fov=0 from the file reads back as 50.
		Assert.Equal(50f, globals.GetFOV());
		Assert.Equal(3f, globals.sensitivity);
		Assert.True(globals.critFrameHoldDisabled);

		// Saving the configuration updates the field of view in Globals without a reload.
		ConfigManager.GetInstance().SetFloat("fov", "display", 70f);
		ConfigManager.GetInstance().SaveConfiguration();
		Assert.Equal(70f, globals.GetFOV());
		Assert.Contains("fov=70", File.ReadAllText("config.sav"));
	}
	[Fact]
	public void QuitToMenuSavesDropsThePlayerAndReadsTheSaveBack()
	{
		Globals globals = Globals.GetInstance();
		StartLevel("Home");
		globals.GetPlayer().characterName = "Gus";
		globals.AddKey("found_house");

		// QuitGame saves, and over the next two frames it loads the Main Menu, removes the player
		// and hides the loading screen.
		globals.QuitGame();
		EngineHost.RunFrames(2);
		Assert.Equal("Main Menu", Application.loadedLevelName);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Player>());
		Assert.Null(globals.GetPlayer());
		Assert.False(globals.loadingScreen.IsActive());
		Assert.True(globals.HasKey("found_house"));

		StartLevel("Home");
		Assert.Equal("Gus", globals.GetPlayer().characterName);
	}

	/// <summary>A stamped (important) item keeps its mod through a save and a load.</summary>
	[Fact]
	public void AStampedItemKeepsItsModAfterALoad()
	{
		Globals globals = Globals.GetInstance();
		StartLevel("Home");
		BaseArmor bat = MakeItem<BaseArmor>("Bat");
		bat.pooled = false;
		// The bat is made non-pooled, registered, and kept across scene loads so that loading can
		// find it again by prefab.
		bat.Register();
		UnityEngine.Object.DontDestroyOnLoad(bat.gameObject);
		((BaseEquipment)globals.GetPlayer().GetInventory().AddItem(bat)).AddMod(globals.importantMod);

		globals.QuitGame();
		EngineHost.RunFrames(2);
		StartLevel("Home");
		BaseEquipment loaded = (BaseEquipment)globals.GetPlayer().GetInventory().GetItemByPrefab(bat);
		Assert.True(loaded.HasMod(globals.importantMod));
		// The important mod adds "Important" in front of the item name.
		Assert.Equal("Important Bat", loaded.GetItemName());
	}

	/// <summary>A copy of an object already loaded is removed without marking the original's save as destroyed.</summary>
	[Fact]
	public void ADuplicateSaveableIsRemovedAndTheOriginalStaysSaved()
	{
		StartLevel();
		SaveableRigidbody original = new GameObject("Crate").AddComponent<SaveableRigidbody>();
		original.identifierName = "crate_1";
		// The two frames give the original time to start before the copy appears.
		EngineHost.RunFrames(2);
		SaveableRigidbody copy = new GameObject("Crate").AddComponent<SaveableRigidbody>();
		copy.identifierName = "crate_1";
		EngineHost.RunFrames(3);

		Assert.True(copy == null);
		Assert.True(original != null);
		// saveData is keyed by identifierName, and removing the copy leaves that entry not
		// destroyed.
		Assert.False(Globals.GetInstance().saveData["crate_1"].destroyed);
	}
}
