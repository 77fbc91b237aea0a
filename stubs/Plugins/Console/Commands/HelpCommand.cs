// Stand-in for Wenzil.Console (the developer console), not the real library: the help answer for one command or for all.
using System.Text;

namespace Wenzil.Console.Commands
{
	public static class HelpCommand
	{
		/// <summary>
		/// With a name: that command's description and usage. With none: every command with its
		/// description, one a line.
		/// </summary>
		public static string Execute(params string[] args)
		{
			if (args.Length > 0)
			{
				ConsoleCommand command = ConsoleCommandsDatabase.GetCommand(args[0]);
				if (command == null)
				{
					return ConsoleCommandsDatabase.NotFound(args[0]);
				}
				return command.name + ": " + command.description + "\nUsage: " + command.usage;
			}

			StringBuilder list = new StringBuilder();
			foreach (ConsoleCommand command in ConsoleCommandsDatabase.GetCommands())
			{
				if (list.Length > 0)
				{
					list.Append("\n");
				}
				list.Append(command.name + ": " + command.description);
			}
			return list.ToString();
		}
	}
}
