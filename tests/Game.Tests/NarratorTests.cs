using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class NarratorTests : GameTest
{
	/// <summary>
	/// On the first floor the narrator introduces it. A drink cuts the line off: the "interrupt"
	/// line plays, then the drink's line once that one is over, each with its captions.
	/// </summary>
	[Fact]
	public void NarratorIntroducesTheFirstFloorAndCutsInWhenThePlayerDrinks()
	{
		Player player = StartLevel();
		Narrator narrator = MakeNarrator(MakeVoiceLine("intro", 1f, "Welcome."), MakeVoiceLine("room_start", 1f, "Again."),
			MakeVoiceLine("interrupt", 0.5f, "Hey!"), MakeVoiceLine("booze_drank", 1f, "Cheers."));
		AudioSource voice = narrator.GetComponent<AudioSource>();
		EngineHost.RunFrame();
		Assert.Equal("intro", narrator.playingState);
		Assert.True(voice.isPlaying);
		Assert.Equal("Welcome.", Globals.GetInstance().captions.captionsDisplay.text);
		Assert.Empty(narrator.stateQueue);

		EngineHost.RunFrames(30);
		player.AddBuff(MakeBuff("Hangover", BaseBuff.BuffType.Hangover));
		EngineHost.RunFrame();
		Assert.Equal("interrupt", narrator.playingState);
		Assert.Equal("Hey!", Globals.GetInstance().captions.captionsDisplay.text);
		EngineHost.RunFrames(20);
		Assert.Equal("interrupt", narrator.playingState);
		EngineHost.RunFrames(15);
		Assert.Equal("booze_drank", narrator.playingState);
		Assert.Equal("Cheers.", voice.clip.name);
	}

	/// <summary>
	/// Near death the narrator warns at most once in 30 seconds; the death is announced once, by
	/// the kind of attack and, on an early floor, with the early death line.
	/// </summary>
	[Fact]
	public void NarratorWarnsNearDeathAndAnnouncesTheDeathOnce()
	{
		Player player = StartLevel();
		Narrator narrator = MakeNarrator(MakeVoiceLine("almost_dead", 1f, "Careful."), MakeVoiceLine("death_gun", 1f, "Shot."),
			MakeVoiceLine("death_general", 1f, "Dead."), MakeVoiceLine("death_early", 1f, "So soon."));
		EngineHost.RunFrames(2);
		ContextTagQuery gun = new ContextTagQuery();
		gun.Add(new List<string> { "attacker_gun" });

		// The player is near death after a hit, and is told so on the next one.
		player.ModifyHealth(-(player.currentHP - 2), null, null, gun);
		Assert.Empty(narrator.stateQueue);
		player.ModifyHealth(-1f, null, null, gun);
		Assert.Equal(new List<string> { "almost_dead" }, narrator.stateQueue);
		player.ModifyHealth(1f);
		player.ModifyHealth(-1f, null, null, gun);
		Assert.Equal(new List<string> { "almost_dead" }, narrator.stateQueue);

		player.ModifyHealth(-5f, null, null, gun);
		Assert.True(player.currentHP <= 0);
		Assert.Equal(new List<string> { "death_gun", "death_early" }, narrator.stateQueue);
		player.ModifyHealth(-5f, null, null, gun);
		Assert.Equal(new List<string> { "death_gun", "death_early" }, narrator.stateQueue);
	}

	/// <summary>
	/// Putting an item in the courier box, and taking it out, cuts in with the matching line.
	/// </summary>
	[Fact]
	public void NarratorRemarksOnItemsMovedToAndFromTheCourierBox()
	{
		Player player = StartLevel();
		Container box = Globals.GetInstance().courierBox;
		Narrator narrator = MakeNarrator(MakeVoiceLine("item_stashed", 1f, "Safe."), MakeVoiceLine("item_unstashed", 1f, "Back."));
		BaseItem pick = player.GetInventory().AddItem(((GameObject)Resources.Load("Items/Lockpick")).GetComponent<BaseItem>());
		EngineHost.RunFrames(2);
		Assert.Equal("", narrator.playingState);

		box.AddItem(pick, true);
		// The containers tell of moves after the updates, so the line starts the frame after.
		EngineHost.RunFrames(2);
		Assert.Equal("item_stashed", narrator.playingState);
		player.GetInventory().AddItem(pick, true);
		EngineHost.RunFrames(2);
		Assert.Equal("item_unstashed", narrator.playingState);
		Assert.Equal("Back.", Globals.GetInstance().captions.captionsDisplay.text);
	}

	private static Narrator MakeNarrator(params VoiceClip[] lines)
	{
		GameObject obj = new GameObject("Narrator");
		obj.SetActive(false);
		obj.AddComponent<AudioSource>();
		Narrator narrator = obj.AddComponent<Narrator>();
		narrator.voiceSet = obj.AddComponent<VoiceSet>();
		narrator.voiceSet.clips = new List<VoiceClip>(lines);
		obj.SetActive(true);
		return narrator;
	}
}
