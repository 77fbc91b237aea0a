// Stand-in for Wenzil.Console (the developer console), not the real library: the commands registered by name, with their description and usage.
using System;
using System.Collections.Generic;

namespace Wenzil.Console
{
	internal class ConsoleCommand
	{
		public string name;
		public string description;
		public string usage;
		public Func<string[], string> callback;
	}

	public static class ConsoleCommandsDatabase
	{
		// By name, in any case; listed in alphabetical order.
		static SortedDictionary<string, ConsoleCommand> _database = new SortedDictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);

		// A name registered again replaces the earlier command.
		public static void RegisterCommand(string name, string description, string usage, Func<string[], string> callback)
		{
			ConsoleCommand command = new ConsoleCommand();
			command.name = name;
			command.description = description;
			command.usage = usage;
			command.callback = callback;
			_database[name] = command;
		}

		internal static ConsoleCommand GetCommand(string name)
		{
			ConsoleCommand command;
			_database.TryGetValue(name, out command);
			return command;
		}

		internal static IEnumerable<ConsoleCommand> GetCommands()
		{
			return _database.Values;
		}

		internal static string NotFound(string name)
		{
			return "Command " + name.ToUpper() + " not found.";
		}
	}
}
