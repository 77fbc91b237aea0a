/*
 * Checks that fades run over time. A SpaceLight fades in only while the player is inside its
 * space, and the camera's black colour tweens to the space's override. The loading screen fades
 * its panel, the music and the sound even when time is scaled to zero.
 */
using UnityEngine;
using Xunit;

public class TweenTests : GameTest
{
	[Fact]
	public void SpaceLightsAndTheCameraBlackFadeAsThePlayerEntersAndLeavesASpace()
	{
		StartLevel();
		Collider player = Globals.GetInstance().GetPlayer().GetComponent<Collider>();
		MainCamera camera = Globals.GetInstance().GetMainCamera();
		// The default black, expected back once the player leaves the cellar.
		Color black = camera.blackColor;
		GameObject lamp = new GameObject("Cellar Lamp");
		lamp.SetActive(false);
		Light light = lamp.AddComponent<Light>();
		light.intensity = 2f;
		lamp.AddComponent<SpaceLight>().space = "Cellar";
		lamp.SetActive(true);
		SpaceOverride cellar = new GameObject("Cellar").AddComponent<SpaceOverride>();
		cellar.space = "Cellar";
		cellar.blackColorOverride = Color.red;

		// Outside its space the lamp fades out.
		EngineHost.RunFrames(65);
		Assert.Equal(0f, light.intensity);

		// The trigger callbacks are called directly with the player's collider instead of moving
		// the player.
		cellar.OnTriggerEnter(player);
		EngineHost.RunFrames(30);
		Assert.InRange(light.intensity, 1f, 1.9f);
		Assert.InRange(camera.blackColor.r, 0.5f, 0.95f);
		EngineHost.RunFrames(35);
		Assert.Equal(2f, light.intensity);
		Assert.Equal(Color.red, camera.blackColor);

		cellar.OnTriggerExit(player);
		EngineHost.RunFrames(65);
		Assert.Equal(0f, light.intensity);
		Assert.Equal(black, camera.blackColor);
	}

	[Fact]
	public void LoadingScreenFadesInRealTimeWhileTheWorldIsPaused()
	{
		Globals globals = Globals.GetInstance();
		EngineHost.RunFrame();
		// Time scale 0 pauses the world; the loading screen must still fade.
		globals.AddTimeScale("photo_mode", 0);
		EngineHost.RunFrame();
		LoadingScreen loading = globals.loadingScreen;

		loading.Show();
		Assert.True(loading.panel.gameObject.activeSelf);
		EngineHost.RunFrames(65);
		Assert.Equal(0f, globals.musicFade);

		loading.Hide();
		EngineHost.RunFrames(8);
		Assert.InRange(loading.panel.alpha, 0.3f, 0.8f);
		EngineHost.RunFrames(10);
		Assert.False(loading.panel.gameObject.activeSelf);
		EngineHost.RunFrames(50);
		Assert.Equal(1f, globals.musicFade);
		Assert.Equal(1f, globals.soundFade);
	}
}
