/*
 * Drives the title sequence component on a hand-built title object whose children each carry one
 * Animation. The clips are expected to be shown and played one child at a time, and the main menu
 * to load after the last. The global key title_sequence_played_through should be set only when the
 * sequence runs to its end, not when it is skipped with Escape.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The title sequence: its clips play in turn, then the main menu loads.
/// </summary>
public class TitleScreenTests : GameTest
{
	[Fact]
	public void ClipsPlayInTurnThenTheMenuLoadsAndTheSequenceIsMarkedSeen()
	{
		GameObject title = new GameObject("Title Screen");
		Animation logo = AddClip(title, "Logo", 0.5f);
		Animation credits = AddClip(title, "Credits", 0.5f);
		title.AddComponent<TitleScreen>();

		EngineHost.RunFrame();
		Assert.True(logo.gameObject.activeSelf);
		Assert.True(logo.isPlaying);
		Assert.False(credits.gameObject.activeSelf);

		EngineHost.RunFrames(35);
		Assert.False(logo.gameObject.activeSelf);
		Assert.True(credits.gameObject.activeSelf);
		Assert.NotEqual("Main Menu", Application.loadedLevelName);

		EngineHost.RunFrames(35);
		Assert.Equal("Main Menu", Application.loadedLevelName);
		Assert.True(Globals.GetInstance().HasKey("title_sequence_played_through"));
	}

	[Fact]
	public void EscapeSkipsAfterOneSecondWithoutMarkingTheSequenceSeen()
	{
		GameObject title = new GameObject("Title Screen");
		AddClip(title, "Logo", 5f);
		title.AddComponent<TitleScreen>();
		// Waits 65 frames first, since the test's name has Escape skip only once a second has
		// passed.
		EngineHost.RunFrames(65);

		Press(KeyCode.Escape);
		Assert.Equal("Main Menu", Application.loadedLevelName);
		Assert.False(Globals.GetInstance().HasKey("title_sequence_played_through"));
	}

	private Animation AddClip(GameObject title, string clip_name, float length)
	{
		GameObject child = new GameObject(clip_name);
		child.transform.SetParent(title.transform, false);
		AnimationClip clip = MakeAnimationClip(clip_name, length);
		Animation animation = child.AddComponent<Animation>();
		animation.clip = clip;
		animation.animations = new AnimationClip[] { clip };
		return animation;
	}
}
