using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Base of the tests: each test starts on a fresh engine, with the scene hook of the start
/// program and its own persistent folder, as the game starts in the example.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string _dataPath;

	protected GameTest()
	{
		_dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(_dataPath);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _dataPath);
		// The game keeps its data files (config, saves, mod lists) in its working folder.
		Directory.SetCurrentDirectory(_dataPath);
		EngineHost.Reset();
		EngineHost.levelExists = name => true;
		EngineHost.onSceneLoad = Program.OnSceneLoad;
		Globals.isQuitting = false;
		Globals.globalsInitialized = false;
		Dungeon.isInControlledScene = false;
		UnityEngine.Random.seed = 1;
	}

	public void Dispose()
	{
		EngineHost.Reset();
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		Directory.Delete(_dataPath, true);
	}
}
