// The start: `dotnet run --project host [-- --save DIR] [COMMANDS_FILE]` from the project root.
// It does the Unity player's part for the game's scripts and reads the host's commands from the
// file given, or else from standard input (a terminal, a pipe or a file).
using System;
using System.IO;

public static class Program
{
	public static void Main(string[] args)
	{
		string saveFolder = null;
		TextReader input = Console.In;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--save")
				saveFolder = args[++i];
			else
				input = File.OpenText(args[i]);
		}
		GameHost host = new GameHost(Directory.GetCurrentDirectory(), saveFolder, true);
		host.Start();
		host.RunCommands(input);
	}
}
