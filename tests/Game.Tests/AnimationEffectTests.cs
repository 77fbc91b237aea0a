/*
 * Tests components that act when the object holding them is switched on, and the handler that
 * plays the sounds animation events name. The first two tests wire an inactive effects object to
 * scene targets, switch it on and off, and check each target. The third writes empty sound files
 * under Resources/Sounds beside the test binaries, checks which audio source plays each one, and
 * removes the files in a finally block.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The effects that animation clips start by switching an object on (the Anim_*OnEnable
/// components), and the animation events that play sounds.
/// </summary>
public class AnimationEffectTests : GameTest
{
	[Fact]
	public void SwitchingOnAnEffectsObjectActsOnTheSceneAndSwitchingItOffPutsTheSpriteBack()
	{
		StartLevel();
		GameObject effects = new GameObject("Effects");
		// Kept inactive while its components are wired, so their on-enable actions run only at the
		// SetActive(true) below, once every target is set.
		effects.SetActive(false);
		GameObject door = new GameObject("Door");
		Anim_ToggleGameobjectOnEnable toggle = effects.AddComponent<Anim_ToggleGameobjectOnEnable>();
		toggle.target = door;
		toggle.state = false;
		Image sign = new GameObject("Sign").AddComponent<Image>();
		Sprite lit = new Sprite();
		Sprite dark = new Sprite();
		sign.sprite = dark;
		Anim_ChangeSpriteOnEnable light_up = effects.AddComponent<Anim_ChangeSpriteOnEnable>();
		light_up.image = sign;
		light_up.sprite = lit;
		AudioSource speaker = new GameObject("Speaker").AddComponent<AudioSource>();
		Anim_PlaySoundOnEnable alarm = effects.AddComponent<Anim_PlaySoundOnEnable>();
		alarm.source = speaker.gameObject;
		alarm.clip = new AudioClip();
		Animation crowd = new GameObject("Crowd").AddComponent<Animation>();
		AnimationClip cheer = MakeAnimationClip("Cheer");
		crowd.AddClip(cheer, "Cheer");
		effects.AddComponent<Anim_PlayAnimOnEnable>().target = crowd;
		effects.GetComponent<Anim_PlayAnimOnEnable>().clip = cheer;
		AudioClip tune = new AudioClip();
		effects.AddComponent<Anim_ChangeMusicOnEnable>().music = tune;
		LevelType gloomy = new GameObject("Gloomy").AddComponent<LevelType>();
		gloomy.skyColor = new Color(0.1f, 0.1f, 0.3f, 1f);
		effects.AddComponent<Anim_SetLevelTypeMoodOnEnable>().levelType = gloomy;

		effects.SetActive(true);
		Assert.False(door.activeSelf);
		Assert.Same(lit, sign.sprite);
		Assert.Same(alarm.clip, speaker.clip);
		Assert.True(speaker.isPlaying);
		Assert.Same(cheer, crowd.clip);
		Assert.Same(tune, Globals.GetInstance().GetDungeon().GetMusic());
		// FindObjectOfType relies on the LevelMusicSource present after StartLevel; the tune must
		// reach its AudioSource as well as the dungeon.
		Assert.Same(tune, Object.FindObjectOfType<LevelMusicSource>().GetComponent<AudioSource>().clip);
		Assert.Equal(gloomy.skyColor, RenderSettings.ambientSkyColor);

		// Switching off undoes only the sprite change; the door stays inactive.
		effects.SetActive(false);
		Assert.Same(dark, sign.sprite);
		Assert.False(door.activeSelf);
	}

	[Fact]
	public void SwitchingOnACharactersEffectsEquipsAndPlaysAScriptedAnimationUntilSwitchedOff()
	{
		Player player = StartLevel();
		BaseArmor hat = new GameObject("Hat").AddComponent<BaseArmor>();
		hat.itemName = "Hat";
		hat.equipSlot = EquipSlot.Head;
		player.GetInventory().AddItem(hat);
		AnimationClip wave = MakeAnimationClip("Wave");
		GameObject effects = new GameObject("Effects");
		effects.SetActive(false);
		Anim_EquipOnEnable put_on = effects.AddComponent<Anim_EquipOnEnable>();
		put_on.target = player;
		put_on.item = hat;
		Anim_PlayScriptedAnimOnEnable waving = effects.AddComponent<Anim_PlayScriptedAnimOnEnable>();
		waving.character = player;
		waving.clip = wave;

		effects.SetActive(true);
		Assert.Equal("Hat", player.GetEquipmentInSlot(EquipSlot.Head).GetItemName());
		Assert.True(player.IsPlayingScriptedAnimation());
		// The model's Animation plays the clip under its name with a scripted_ prefix, not as
		// plain Wave.
		Assert.True(player.characterModel.GetComponent<Animation>().IsPlaying("scripted_Wave"));

		effects.SetActive(false);
		// The check runs 30 frames after the switch-off rather than at once.
		EngineHost.RunFrames(30);
		Assert.False(player.IsPlayingScriptedAnimation());
	}

	[Fact]
	public void AnAnimationEventPlaysItsSoundOnTheSourceForItsPrefixOnlyWhenACameraSeesTheObject()
	{
		StartLevel();
		GameObject rig = new GameObject("Rig");
		AnimationEventHandler handler = rig.AddComponent<AnimationEventHandler>();
		handler.targetAudioSource = rig.AddComponent<AudioSource>();
		AudioSource slide = new GameObject("Slide").AddComponent<AudioSource>();
		// Registers a second source under Slide; the asserts below show Pistol Slide Back goes to
		// it while Pistol Click goes to targetAudioSource.
		handler.AddSource("Slide", slide);
		// Two blank sounds, beside the game's own resources while the test runs.
		string folder = Path.Combine(System.AppContext.BaseDirectory, "Resources", "Sounds");
		// Remembered so the finally block deletes the folder only if this test created it, and
		// leaves an existing Resources/Sounds folder in place.
		bool made_folder = !Directory.Exists(folder);
		Directory.CreateDirectory(folder);
		// The files are empty, because the asserts check only the clip's name and whether the
		// source plays.
		File.WriteAllBytes(Path.Combine(folder, "Pistol Slide Back.wav"), new byte[0]);
		File.WriteAllBytes(Path.Combine(folder, "Pistol Click.wav"), new byte[0]);
		try
		{
			handler.PlaySound("Pistol Slide Back");
			Assert.Equal("Pistol Slide Back", slide.clip.name);
			Assert.True(slide.isPlaying);
			// A sound sent to another source does not also play on the target source.
			Assert.False(handler.targetAudioSource.isPlaying);

			handler.PlaySound("Pistol Click");
			Assert.Equal("Pistol Click", handler.targetAudioSource.clip.name);
			Assert.True(handler.targetAudioSource.isPlaying);

			// No camera draws the object's layer: nothing plays.
			handler.targetAudioSource.Stop();
			rig.layer = LayerMask.NameToLayer("First Person Weapon");
			foreach (Camera camera in Camera.allCameras)
			{
				// Clears the rig layer's bit (1 << layer) in each camera's culling mask and leaves
				// the other layers drawn.
				camera.cullingMask &= ~(1 << rig.layer);
			}
			handler.PlaySound("Pistol Click");
			Assert.False(handler.targetAudioSource.isPlaying);
		}
		finally
		{
			// Runs even when an assert fails, so the sound files never outlive the test.
			File.Delete(Path.Combine(folder, "Pistol Slide Back.wav"));
			File.Delete(Path.Combine(folder, "Pistol Click.wav"));
			if (made_folder)
			{
				Directory.Delete(folder);
			}
		}
	}
}
