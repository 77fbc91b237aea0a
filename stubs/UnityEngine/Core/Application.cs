// Stand-in for the Unity engine (not Unity): the application, its level loading and its folders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static bool isPlaying = true;
		public static bool isEditor = false;
		public static string loadedLevelName = "";
		public static int loadedLevel;
		// Levels have no build list here: each name gets an index the first time it loads.
		internal static Dictionary<string, int> _levelIndices = new Dictionary<string, int>();

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(AppContext.BaseDirectory, "persistent");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		// Loads at the end of the frame, as Unity does.
		public static void LoadLevel(string name)
		{
			EngineHost._pendingLevel = name;
		}

		public static bool CanStreamedLevelBeLoaded(string levelName)
		{
			return EngineHost.levelExists != null && EngineHost.levelExists(levelName);
		}

		public static void Quit()
		{
			EngineHost.SendToAll("OnApplicationQuit", null, false);
			PlayerPrefs.Save();
		}

		internal static string SceneName()
		{
			return string.IsNullOrEmpty(loadedLevelName) ? "Untitled" : loadedLevelName;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static Scene GetActiveScene()
		{
			return new Scene(Application.SceneName());
		}

		// Objects are kept across loads by a flag on the object, so moving one only sets or clears it.
		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			go._dontDestroyOnLoad = scene.name == "DontDestroyOnLoad";
		}
	}

	public struct Scene
	{
		private string _name;
		private int _load;

		internal Scene(string name)
		{
			_name = name;
			_load = EngineHost._sceneLoads;
		}

		// As in Unity, scenes compare by handle: each load of a level is a new scene.
		public static bool operator ==(Scene a, Scene b)
		{
			return a._name == b._name && (a._name == "DontDestroyOnLoad" || a._load == b._load);
		}

		public static bool operator !=(Scene a, Scene b)
		{
			return !(a == b);
		}

		public string name
		{
			get { return _name; }
		}
	}
}
