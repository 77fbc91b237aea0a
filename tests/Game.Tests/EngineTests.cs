using UnityEngine;
using Xunit;

public class EngineTests : GameTest
{
	[Fact]
	public void LevelLoadKeepsGlobalsDropsTheSceneAndCallsBackOnceLoaded()
	{
		Globals globals = Globals.GetInstance();
		GameObject title = new GameObject("Title Screen");
		string loaded = null;
		globals.LoadLevel("Main Menu", () => loaded = Application.loadedLevelName);
		Assert.Null(loaded);
		Assert.True(title != null);

		EngineHost.RunFrame();
		Assert.Equal("Main Menu", loaded);
		Assert.True(title == null);
		Assert.Same(globals, Globals.GetInstance());

		// Destroyed at the end of the frame; the next call makes a new one.
		Object.Destroy(globals.gameObject);
		Assert.True(globals != null);
		EngineHost.RunFrame();
		Assert.True(globals == null);
		Assert.False(Globals.globalsInitialized);
		Assert.NotSame(globals, Globals.GetInstance());
		Assert.True(Globals.globalsInitialized);
	}

	[Fact]
	public void AudioListenerFollowsItsTargetInWorldSpace()
	{
		Globals globals = Globals.GetInstance();
		globals.transform.position = new Vector3(10f, 0f, 0f);
		globals.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		globals.transform.localScale = new Vector3(2f, 2f, 2f);
		GameObject head = new GameObject("Head");
		head.transform.position = new Vector3(1f, 2f, 3f);
		head.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
		GameObject eyes = new GameObject("Eyes");
		eyes.transform.SetParent(head.transform, false);
		eyes.transform.localPosition = new Vector3(1f, 0f, 0f);
		globals.listenerTarget = eyes;

		EngineHost.RunFrame();

		Transform listener = globals.GetAudioListener().transform;
		Assert.True(Vector3.Distance(new Vector3(1f, 3f, 3f), eyes.transform.position) < 0.0001f);
		Assert.True(Vector3.Distance(eyes.transform.position, listener.position) < 0.0001f);
		Assert.True(Quaternion.Angle(eyes.transform.rotation, listener.rotation) < 0.01f);
		Assert.True(Vector3.Distance(new Vector3(-1.5f, 1.5f, -4.5f), listener.localPosition) < 0.0001f);
	}

	[Fact]
	public void InvokedFadeWaitsForGameTimeThenTheTrapIsGone()
	{
		GameObject trap = new GameObject("Rad Trap");
		FloorTrigger trigger = trap.AddComponent<FloorTrigger>();
		trap.AddComponent<BoxCollider>();
		DisappearingRadTrap rad = trap.AddComponent<DisappearingRadTrap>();
		rad.projector = trap.AddComponent<Projector>();
		rad.light = trap.AddComponent<Light>();
		rad.source = trap.AddComponent<AudioSource>();
		rad.lifeTime = 2f;
		rad.fadeTime = 1f;

		Time.timeScale = 0f;
		EngineHost.RunFrames(5, 1f);
		Assert.True(trigger.enabled);

		Time.timeScale = 1f;
		EngineHost.RunFrames(2, 1f);
		Assert.False(trigger.enabled);
		Assert.True(trap != null);
		EngineHost.RunFrames(2, 1f);
		Assert.True(trap == null);
	}
}
