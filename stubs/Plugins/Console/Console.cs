// Stand-in for Wenzil.Console (the developer console), not the real library: records and prints log lines and runs registered commands by name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Wenzil.Console
{
	public class Console : MonoBehaviour
	{
		// Every line logged since the output was last cleared, oldest first.
		public static List<string> output = new List<string>();

		public ConsoleUI ui = new ConsoleUI();

		public static void Log(string message)
		{
			output.Add(message);
			System.Console.WriteLine(message);
		}

		/// <summary>
		/// Runs the command registered under the name (any case) and returns its answer.
		/// </summary>
		public static string ExecuteCommand(string command, params string[] args)
		{
			ConsoleCommand registered = ConsoleCommandsDatabase.GetCommand(command);
			if (registered == null)
			{
				return ConsoleCommandsDatabase.NotFound(command);
			}
			return registered.callback(args);
		}
	}

	// The console's window; here only its output, which lives in Console.output.
	[Serializable]
	public class ConsoleUI
	{
		public void ClearOutput()
		{
			Console.output.Clear();
		}
	}
}
