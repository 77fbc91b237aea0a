/*
 * Each test starts a level, builds the drink object on a fresh GameObject and steps a frame so its
 * startup runs. It then interacts as the player and answers popups by button label. Effects are
 * read back through buff levels on buffs from MakeBuff, player and Globals keys, the last combat
 * message and the loaded level name. MakeBottle gives every bottle an empty, inactive Cutscene, so
 * drinking finishes without waiting on cutscene actions. That lets the level change that follows a
 * bottle be checked within a few frames.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drinking in a started level: booze bottles, flasks, the bar's cocktails and the toilet that
/// purges hangovers.
/// </summary>
public class DrinkTests : GameTest
{
	[Fact]
	public void ABottleAsksFirstThenGivesItsBuffAndThePlayerWakesUpAtHome()
	{
		Player player = StartLevel();
		// Made with a third argument of 1. After one drink the player is at its cap, which the
		// last part of this test relies on.
		BaseBuff rotgut = MakeBuff("Rotgut", BaseBuff.BuffType.Hangover, 1);
		BoozeBottle bottle = MakeBottle(rotgut);

		bottle.OnInteract(player);
		Assert.Equal("Drink?", Globals.GetInstance().popup.popupTitle.text);
		Assert.Equal(new List<string> { "Yes!", "No" }, ButtonLabels());
		// Answering No closes the popup and gives no buff.
		PressButton("No");
		Assert.False(Globals.GetInstance().popup.IsActive());
		Assert.Equal(0, player.GetBuffLevel(rotgut));

		bottle.OnInteract(player);
		PressButton("Yes!");
		Assert.Equal(1, player.GetBuffLevel(rotgut));
		Assert.True(player.HasKey("passed_out"));
		EngineHost.RunFrames(10);
		// The bottle is compared with == and not Assert.Null, so that Unity's overloaded equality
		// reports the destroyed component as null.
		Assert.True(bottle == null);
		Assert.Equal("Home", Application.loadedLevelName);
		Assert.Equal(1, Globals.GetInstance().level);

		// At its cap, a bottle of the same drink is refused without asking.
		BoozeBottle another = MakeBottle(rotgut);
		another.OnInteract(player);
		Assert.False(Globals.GetInstance().popup.IsActive());
		Assert.Equal("You can't drink any more Rotgut!", LastCombatMessage());
	}

	[Fact]
	public void InAnInfiniteCoolerABottleCostsFiveMaxHealthAndGoesOnToTheNextFloor()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		// Inside the infinite cooler, a bottle sends the player on to the next floor and does not
		// wake them at Home.
		globals.StartInfiniteCooler(false);
		EngineHost.RunFrames(10);
		CharacterAttribute max_hp = player.GetAttribute(CharacterAttributeManager.GetInstance().GetAttributeIndex("MAX_HP"));
		// Read before drinking, so the loss of 5 is measured against the starting value.
		float base_max_hp = max_hp.currentValue;
		BoozeBottle bottle = MakeBottle(MakeBuff("Rotgut", BaseBuff.BuffType.Hangover, 1));

		bottle.OnInteract(player);
		PressButton("Yes!");
		EngineHost.RunFrames(10);
		Assert.Equal(2, globals.level);
		Assert.Equal("Infinite Cooler", Application.loadedLevelName);
		Assert.Equal(base_max_hp - 5f, max_hp.currentValue);
	}

	[Fact]
	public void AFlaskGivesABuzzOfTheLevelUntilThePlayerHasAllItsLevels()
	{
		Player player = StartLevel();
		BaseBuff buzz = MakeBuff("Tipsy", BaseBuff.BuffType.Buzz, 1);
		Globals.GetInstance().gameBuffs.Add(buzz);
		Flask flask = new GameObject("Flask").AddComponent<Flask>();
		EngineHost.RunFrame();

		flask.OnInteract(player);
		Assert.Equal("Drink?", Globals.GetInstance().popup.popupTitle.text);
		PressButton("Yes!");
		Assert.Equal(1, player.GetBuffLevel(buzz));
		Assert.Equal("You drank Tipsy!", LastCombatMessage());
		Assert.Equal("Buzzed", Globals.GetInstance().popup.popupTitle.text);
		PressButton("Close");
		EngineHost.RunFrame();
		// After Close and one frame the flask is destroyed, and == again relies on Unity's null
		// check for destroyed objects.
		Assert.True(flask == null);

		Flask second = new GameObject("Flask").AddComponent<Flask>();
		EngineHost.RunFrame();
		// The player already holds Tipsy at its one level, so a fresh flask reports empty and
		// opens no popup.
		second.OnInteract(player);
		Assert.False(Globals.GetInstance().popup.IsActive());
		Assert.Equal("Flask is empty.", LastCombatMessage());

		// A buzz without a cap (max stacks 0) is always offered.
		buzz.maxStacks = 0;
		second.OnInteract(player);
		Assert.True(Globals.GetInstance().popup.IsActive());
		Assert.Equal("Drink?", Globals.GetInstance().popup.popupTitle.text);
	}

	[Fact]
	public void TheBarMixesTheCocktailThePlayerOrderedAndForgetsTheOrder()
	{
		Player player = StartLevel();
		BarNode bar = new GameObject("Bar").AddComponent<BarNode>();
		Topic topic = bar.gameObject.AddComponent<Topic>();
		bar.baseCocktailBuff = MakeBuff("Cocktail", BaseBuff.BuffType.Buzz, 0);
		bar.strongAttack = MakeBuff("Strong Attack", BaseBuff.BuffType.Buzz, 0);
		bar.normalAttack = MakeBuff("Attack", BaseBuff.BuffType.Buzz, 0);
		bar.weakAttack = MakeBuff("Weak Attack", BaseBuff.BuffType.Buzz, 0);
		bar.strongDefense = MakeBuff("Strong Defense", BaseBuff.BuffType.Buzz, 0);
		bar.normalDefense = MakeBuff("Defense", BaseBuff.BuffType.Buzz, 0);
		bar.weakDefense = MakeBuff("Weak Defense", BaseBuff.BuffType.Buzz, 0);
		bar.tinkerBuff = MakeBuff("Tinker", BaseBuff.BuffType.Buzz, 0);
		bar.sneakBuff = MakeBuff("Sneak", BaseBuff.BuffType.Buzz, 0);
		// The cocktail_ keys are the order the bar reads: attack, split and tinker. The asserts
		// below show that this mix gives a normal attack and a weak defense.
		player.AddKey("cocktail_attack");
		player.AddKey("cocktail_split");
		player.AddKey("cocktail_tinker");

		Globals.GetInstance().GetDungeon().conversationTopicHandler.SetTopic(topic, null, player);
		EngineHost.RunFrames(3);

		// The base cocktail buff is given along with the buffs for the ordered keys.
		Assert.Equal(1, player.GetBuffLevel(bar.baseCocktailBuff));
		Assert.Equal(1, player.GetBuffLevel(bar.normalAttack));
		Assert.Equal(1, player.GetBuffLevel(bar.weakDefense));
		Assert.Equal(1, player.GetBuffLevel(bar.tinkerBuff));
		Assert.Equal(0, player.GetBuffLevel(bar.strongAttack));
		Assert.Equal("Gained effect: Tinker", LastCombatMessage());
		// Every order key is cleared after mixing, so the second visit below starts from a fresh
		// order.
		Assert.False(player.HasKey("cocktail_attack"));
		Assert.False(player.HasKey("cocktail_split"));
		Assert.False(player.HasKey("cocktail_tinker"));

		// A defense drink with a side of the day's buzz, the same all day.
		BaseBuff daily = MakeBuff("House Special", BaseBuff.BuffType.Buzz, 0);
		Globals.GetInstance().gameBuffs.Add(daily);
		// Checked before ordering, so the secondary buzz given below is known to be this one.
		Assert.Same(daily, BarNode.GetDailyBuzz(player));
		player.AddKey("cocktail_defense");
		player.AddKey("cocktail_secondary");
		player.AddKey("cocktail_sneak");
		Globals.GetInstance().GetDungeon().conversationTopicHandler.SetTopic(topic, null, player);
		EngineHost.RunFrames(3);
		// Weak Defense goes from 1 to 2: this defense order gives a weak defense again, and it
		// stacks on the level from the first visit.
		Assert.Equal(2, player.GetBuffLevel(bar.weakDefense));
		Assert.Equal(1, player.GetBuffLevel(daily));
		Assert.Equal(1, player.GetBuffLevel(bar.sneakBuff));
		Assert.Equal(0, player.GetBuffLevel(bar.normalDefense));
	}

	[Fact]
	public void TheToiletPurgesOneHangoverLevelAndThenRefillsForAnHour()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		Toilet toilet = new GameObject("Toilet").AddComponent<Toilet>();
		toilet.saveablePath = string.Empty;
		EngineHost.RunFrame();

		toilet.OnInteract(player);
		Assert.False(globals.popup.IsActive());
		Assert.Equal("You have no Hangovers to purge.", LastCombatMessage());

		BaseBuff hangover = MakeBuff("Headache", BaseBuff.BuffType.Hangover, 3);
		player.AddBuff(hangover);
		// Two levels, so the first purge leaves the buff at 1 and the second removes it. The
		// message changes from "Purged one level of" to "Purged".
		player.AddBuff(hangover);
		toilet.OnInteract(player);
		Assert.Equal(new List<string> { "Purge a Hangover", "Cancel" }, ButtonLabels());
		PressButton("Purge a Hangover");
		Assert.Equal(1, player.GetBuffLevel(hangover));
		Assert.Equal("Purged one level of Headache.", LastCombatMessage());

		toilet.OnInteract(player);
		Assert.False(globals.popup.IsActive());
		Assert.Equal("The Excremator Throne tank is refilling...", LastCombatMessage());

		// 3601 puts world time just past an hour after the first purge, so the tank has refilled.
		globals.worldTime += 3601;
		toilet.OnInteract(player);
		PressButton("Purge a Hangover");
		Assert.Equal(0, player.GetBuffLevel(hangover));
		Assert.Equal("Purged Headache.", LastCombatMessage());
		// Only the two purges count. The interact with no hangover and the one while refilling
		// leave useCount unchanged.
		Assert.Equal(2, toilet.useCount);
	}

	// A bottle with a cutscene of no actions, which ends as soon as it plays.
	private BoozeBottle MakeBottle(BaseBuff buff)
	{
		GameObject cutscene_object = new GameObject("Drink Cutscene");
		// The object stays inactive, so the Cutscene component does not start on its own. It only
		// serves as the bottle's drink cutscene.
		cutscene_object.SetActive(false);
		Cutscene cutscene = cutscene_object.AddComponent<Cutscene>();
		BoozeBottle bottle = new GameObject("Bottle").AddComponent<BoozeBottle>();
		bottle.buff = buff;
		bottle.drinkCutscene = cutscene;
		// One frame lets the bottle run its startup before the test interacts with it.
		EngineHost.RunFrame();
		return bottle;
	}
}
