using UnityEngine;
using Xunit;

public class CameraTests : GameTest
{
	[Fact]
	public void PhotoModeTakesTheCameraFromThePlayerAndGivesItBack()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		MainCamera mainCamera = globals.GetMainCamera();
		HUD hud = globals.GetDungeon().hud;

		// The level start hands the camera to the player: it was told so and listens through its eyes.
		Assert.True(player.IsControllingCamera());
		Assert.Same(player.eyes, globals.listenerTarget);

		PhotoMode.EnterPhotoMode();
		EngineHost.RunFrame();
		Assert.True(PhotoMode.IsActive());
		Assert.False(player.IsControllingCamera());
		Assert.Null(globals.listenerTarget);
		Assert.False(hud.gameObject.activeSelf);
		Assert.Equal(0f, Time.timeScale);

		// The free camera moves by real time while the game is stopped.
		Vector3 start = mainCamera.transform.position;
		EngineHost.SetKey(KeyCode.W, true);
		EngineHost.RunFrames(30);
		EngineHost.SetKey(KeyCode.W, false);
		Assert.True((mainCamera.transform.position - start).magnitude > 1f);

		EngineHost.SetKey(KeyCode.Escape, true);
		EngineHost.RunFrames(2);
		Assert.False(PhotoMode.IsActive());
		Assert.True(player.IsControllingCamera());
		Assert.Same(player.eyes, globals.listenerTarget);
	}
}
