/*
 * Tests playback timing. A ViewEffect kick must not be cut off by a weaker one, and a character's
 * scripted animation must end by itself, each time it is played.
 */
using UnityEngine;
using Xunit;

public class AnimationPlaybackTests : GameTest
{
	[Fact]
	public void AStrongViewKickIsNotCutOffUntilItHasPlayedOut()
	{
		GameObject view = new GameObject("View");
		view.SetActive(false);
		Animation animation = view.AddComponent<Animation>();
		animation.animations = new AnimationClip[] { MakeAnimationClip("Hurt", 0.5f), MakeAnimationClip("Jump", 0.25f) };
		ViewEffect effect = view.AddComponent<ViewEffect>();
		view.SetActive(true);

		effect.Kick("Hurt", 3);
		EngineHost.RunFrames(6);
		// This kick of strength 2 arrives while the strength-3 Hurt kick still plays, so it is
		// ignored.
		effect.Kick("Jump", 2);
		Assert.True(animation.IsPlaying("Hurt"));
		Assert.False(animation.IsPlaying("Jump"));

		EngineHost.RunFrames(30);
		Assert.False(animation.isPlaying);
		effect.Kick("Jump", 2);
		Assert.True(animation.IsPlaying("Jump"));
		// Once nothing is playing, the same kick starts Jump from time 0.
		Assert.Equal(0f, animation["Jump"].time);
	}

	[Fact]
	public void AScriptedAnimationHandsBackToMovementEachTimeItHasPlayed()
	{
		Player player = StartLevel();
		AnimationClip wave = MakeAnimationClip("Wave", 0.5f);

		// Runs twice so that a second play must also end.
		for (int time = 0; time < 2; time++)
		{
			player.PlayScriptedAnimation(wave);
			EngineHost.RunFrames(20);
			Assert.True(player.IsPlayingScriptedAnimation());
			Assert.True(player.characterModel.GetComponent<Animation>().IsPlaying("scripted_Wave"));
			EngineHost.RunFrames(20);
			Assert.False(player.IsPlayingScriptedAnimation());
		}
	}
}
