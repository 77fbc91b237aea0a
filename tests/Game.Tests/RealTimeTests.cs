/*
 * Checks that a Rotator with useRealtime keeps turning while the time scale is zero, and that one
 * without it stays still.
 */
using UnityEngine;
using Xunit;

public class RealTimeTests : GameTest
{
	[Fact]
	public void RealtimeRotatorTurnsWhileTheGameIsPaused()
	{
		Rotator real = new GameObject("Real").AddComponent<Rotator>();
		real.useRealtime = true;
		real.rotation = new Vector3(0f, 90f, 0f);
		Rotator scaled = new GameObject("Scaled").AddComponent<Rotator>();
		scaled.rotation = new Vector3(0f, 90f, 0f);

		Time.timeScale = 0f;
		EngineHost.RunFrames(10, 0.05f);

		// Ten frames of 0.05 s are 0.5 s of real time, and at 90 degrees per second that gives 45.
		Assert.Equal(45f, real.transform.eulerAngles.y, 2);
		Assert.Equal(0f, scaled.transform.eulerAngles.y, 2);
	}
}
