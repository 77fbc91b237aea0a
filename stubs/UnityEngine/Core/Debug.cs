// Stand-in for the Unity engine (not Unity): the log, on standard output and standard error.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Out.WriteLine(message == null ? "Null" : message);
		}

		public static void LogWarning(object message)
		{
			Console.Error.WriteLine("Warning: " + (message == null ? "Null" : message));
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + (message == null ? "Null" : message));
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine("Exception: " + exception);
		}
	}
}
