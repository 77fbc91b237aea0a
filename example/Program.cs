// The start: plays the Unity engine's part for the game's code, and no more. It opens the title
// scene, runs the frame loop, builds each level scene's root when the game loads one, and passes
// each typed line to the developer console, printing what the command returns.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static void Main()
	{
		// The game reads Mods/, disabled_mods.cfg and load_order.cfg from its working folder.
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		Start();

		string line;
		while((line = System.Console.ReadLine()) != null)
		{
			line = line.Trim();
			if(line == "quit")
			{
				break;
			}
			if(line.Length == 0)
			{
				continue;
			}
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			try
			{
				System.Console.WriteLine(Wenzil.Console.Console.ExecuteCommand(words[0], words[1..]));
			}
			catch(Exception e)
			{
				// As in Unity, a command that throws is logged and the game goes on.
				Debug.LogException(e);
			}
			// A command may load a level; the frames let it load and start.
			EngineHost.RunFrames(30);
		}
	}

	/// <summary>
	/// Opens the title scene, which holds one object with the TitleScreen, and runs frames until
	/// it has loaded the main menu.
	/// </summary>
	public static void Start()
	{
		SetUp();

		new GameObject("Title Screen").AddComponent<TitleScreen>();
		for(int i = 0; i < 600 && Application.loadedLevelName != "Main Menu"; ++i)
		{
			EngineHost.RunFrame();
		}
		EngineHost.RunFrames(10);
	}

	/// <summary>
	/// What the Unity project holds besides the scripts: every level can be loaded, and its scene
	/// is built here; input is read before the other scripts run (the project's execution order).
	/// </summary>
	public static void SetUp()
	{
		EngineHost.levelExists = name => true;
		EngineHost.onSceneLoad = OnSceneLoad;
		EngineHost.executionOrder["GameInput"] = -100;
	}

	/// <summary>
	/// Every level scene has one root: the Dungeon with the views it references. The main menu
	/// scene is empty.
	/// </summary>
	public static void OnSceneLoad(string levelName)
	{
		if(levelName != "Main Menu")
		{
			GameObject level = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Level"));
			level.name = levelName;
		}
	}
}
