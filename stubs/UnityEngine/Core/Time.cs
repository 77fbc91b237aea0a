// Stand-in for the Unity engine (not Unity): frame time, advanced by EngineHost.RunFrame.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		internal static Stopwatch _clock = Stopwatch.StartNew();
		public static float deltaTime;
		public static float time;
		public static float timeScale = 1f;
		public static float unscaledDeltaTime;
		public static float unscaledTime;
		public static int frameCount;

		public static float realtimeSinceStartup
		{
			get { return (float)_clock.Elapsed.TotalSeconds; }
		}
	}
}
