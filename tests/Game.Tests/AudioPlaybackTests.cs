/*
 * Tests that the radio, the jukebox and the global sounds play audio over simulated frames, which
 * the tests count at 60 a second. The radio and jukebox tests watch which clip an AudioSource
 * holds as each one ends. The jukebox test also checks that a save and load keeps the current
 * track. The pause test checks that a zero time scale holds a world sound while a global sound
 * plays on.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AudioPlaybackTests : GameTest
{
	[Fact]
	public void RadioMovesToTheNextSongWhenOneEnds()
	{
		Radio radio = Globals.GetInstance().radio;
		EngineHost.RunFrame();
		AudioClip first = MakeAudioClip("First", 1f);
		AudioClip second = MakeAudioClip("Second", 2f);
		radio.songList.songs = new List<AudioClip> { first, second };
		radio.playNews = false;
		radio.NextSong();
		AudioSource source = radio.GetComponent<AudioSource>();
		AudioClip playing = source.clip;
		// The test accepts whichever clip NextSong starts and expects the other one next.
		AudioClip other = playing == first ? second : first;
		Assert.True(source.isPlaying);

		// This stops six frames short of the clip's end, which is 54 frames for the 1-second clip;
		// the 12 frames after it cross the end.
		EngineHost.RunFrames((int)(playing.length * 60) - 6);
		Assert.Same(playing, source.clip);
		EngineHost.RunFrames(12);
		Assert.Same(other, source.clip);
		Assert.Same(other, radio.clip);
		Assert.True(source.isPlaying);
	}

	/// <summary>The jukebox plays its cassettes' tracks in order, each to its end, and a save holds its place.</summary>
	[Fact]
	public void JukeboxPlaysEachTrackInTurn()
	{
		StartLevel();
		Jukebox jukebox = MakeJukebox();
		foreach (string side in new[] { "A", "B" })
		{
			CassetteItem cassette = MakeItem<CassetteItem>("Cassette " + side);
			cassette.pooled = false;
			cassette.contents = new List<VoiceClip> { MakeVoiceLine("", 1f, side + "1"), MakeVoiceLine("", 1f, side + "2") };
			Globals.GetInstance().items.Add(cassette);
			jukebox.playlistContainer.AddItem(cassette);
		}

		List<string> played = new List<string>();
		// The 300 frames are five seconds. The four 1-second tracks take four of them, so the
		// fifth change shows the playlist wrapping back to A1.
		for (int i = 0; i < 300; i++)
		{
			EngineHost.RunFrame();
			// A name is recorded only when it differs from the last one, so each play of a track
			// appears once.
			if (jukebox.source.clip != null && (played.Count == 0 || played[played.Count - 1] != jukebox.source.clip.name))
			{
				played.Add(jukebox.source.clip.name);
			}
		}
		Assert.Equal(new List<string> { "A1", "A2", "B1", "B2", "A1" }, played);

		// Saved during the second track and loaded, then saved and loaded again, it goes on with that track.
		EngineHost.RunFrames(60);
		Assert.Equal("A2", jukebox.source.clip.name);
		// Two rounds check that a jukebox restored from a save also saves its place again.
		for (int load = 0; load < 2; load++)
		{
			SaveableData data = jukebox.CreateSaveableData();
			data.SerializeData(jukebox);
			jukebox = MakeJukebox();
			data.DeserializeData(jukebox);
			EngineHost.RunFrame();
		}
		Assert.Equal("A2", jukebox.source.clip.name);
	}

	private static Jukebox MakeJukebox()
	{
		GameObject box = new GameObject("Jukebox");
		// Components are added while the object is inactive, so the jukebox's Unity start-up
		// callbacks run only after source and playlistContainer are set.
		box.SetActive(false);
		Jukebox jukebox = box.AddComponent<Jukebox>();
		jukebox.source = box.AddComponent<AudioSource>();
		jukebox.playlistContainer = box.AddComponent<Container>();
		box.SetActive(true);
		return jukebox;
	}

	[Fact]
	public void WorldSoundsHoldThroughAPauseWhileGlobalSoundsPlayOn()
	{
		Globals globals = Globals.GetInstance();
		EngineHost.RunFrame();
		AudioSource world = new GameObject("World Sound").AddComponent<AudioSource>();
		world.clip = MakeAudioClip("Footstep", 1f);
		world.Play();
		EngineHost.RunFrames(30);

		globals.AddTimeScale("photo_mode", 0);
		// The 72 frames outlast this 1-second global clip, so it finishes while the zero time
		// scale holds the world sound.
		AudioSource notice = globals.PlayGlobalSound(MakeAudioClip("Notice", 1f), "notification");
		EngineHost.RunFrames(72);
		Assert.False(notice.isPlaying);
		// The world sound is still near the 0.5 seconds it reached in its first 30 frames.
		Assert.InRange(world.time, 0.49f, 0.52f);

		globals.RemoveTimeScale("photo_mode");
		EngineHost.RunFrames(2);
		Assert.True(world.isPlaying);
		Assert.InRange(world.time, 0.52f, 0.55f);
		// Forty more frames carry the 1-second footstep past its end, so it stops and its time
		// returns to 0.
		EngineHost.RunFrames(40);
		Assert.False(world.isPlaying);
		Assert.Equal(0f, world.time);
	}
}
