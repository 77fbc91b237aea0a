// Stand-in for the Unity engine: the frame loop's hooks (not Unity's API) that move animations, particles, audio and input on.
namespace UnityEngine
{
	public static partial class EngineHost
	{
		// RunFrame calls this at the end of each frame, after LateUpdate: animations and particles move on
		// by the frame's time, audio by the real time, and key presses stop being new.
		internal static void EndFrameComponents()
		{
			Animation.AdvanceAll(Time.deltaTime);
			ParticleSystem.AdvanceAll(Time.deltaTime);
			AudioSource.AdvanceAll(Time.unscaledDeltaTime);
			Input.EndFrame();
		}

		// Reset calls this: no input is held and nothing plays.
		internal static void ResetComponents()
		{
			Input.Reset();
			Animation.ResetAll();
			ParticleSystem.ResetAll();
			AudioSource.ResetAll();
			UnityEngine.EventSystems.EventSystem.current = null;
		}
	}
}
