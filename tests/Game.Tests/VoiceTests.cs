/*
 * Checks what a character says: Say picks one of the voice set's clips for a topic, plays it with
 * its caption and returns its length scaled by the voice pitch, and returns 0 when the topic has
 * no line or the line has no sound.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class VoiceTests : GameTest
{
	[Fact]
	public void ACharacterSaysALineOfTheTopicWithItsCaptions()
	{
		Player player = Player.CreateNewPlayer();
		EngineHost.RunFrame();
		VoiceSet voice = new GameObject("Voice").AddComponent<VoiceSet>();
		VoiceClip ouch = MakeVoiceLine("hurt", 1f, "Ouch!");
		VoiceClip argh = MakeVoiceLine("hurt", 1f, "Argh!");
		voice.clips = new List<VoiceClip> { ouch, argh, MakeVoiceLine("hello", 2f, "Hi."), MakeVoiceLine("bye", 1f, "") };
		voice.clips[3].clip = null;
		player.voiceSet = voice;
		player.ResetVoice();
		player.voicePitch = 2f;

		// A one-second clip at pitch 2 lasts 0.5 seconds.
		Assert.Equal(0.5f, player.Say("hurt"));
		AudioClip said = player.voiceAudioSource.clip;
		Assert.True(said == ouch.clip || said == argh.clip);
		Assert.True(player.voiceAudioSource.isPlaying);
		Assert.Equal(said == ouch.clip ? "Ouch!" : "Argh!", Globals.GetInstance().captions.captionsDisplay.text);

		// A topic without a line, or whose line has no sound, says nothing.
		Assert.Equal(0f, player.Say("bye"));
		Assert.Equal(0f, player.Say("goodbye"));
		// The failed calls left the earlier clip in place.
		Assert.Same(said, player.voiceAudioSource.clip);

		HashSet<AudioClip> picked = new HashSet<AudioClip>();
		for (int i = 0; i < 20; i++)
		{
			picked.Add(voice.GetClip("hurt").clip);
		}
		Assert.Equal(2, picked.Count);
	}
}
