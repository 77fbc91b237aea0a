// Stand-in for the Unity engine (not Unity): assets loaded by path from the Resources folder beside the running assembly.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal string _text = "";

		public string text
		{
			get { return _text; }
		}
	}

	public static class Resources
	{
		// Each file is loaded once, as Unity keeps one object per asset.
		internal static Dictionary<string, Object> _cache = new Dictionary<string, Object>();

		internal static string root
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
			string file_name = Path.GetFileName(path);
			if (file_name.Length == 0 || !Directory.Exists(dir))
			{
				return null;
			}
			List<string> files = new List<string>();
			foreach (string file in Directory.GetFiles(dir))
			{
				if (Path.GetFileNameWithoutExtension(file) == file_name)
				{
					files.Add(file);
				}
			}
			// A prefab first, as the usual asset of a name.
			files.Sort(ComparePrefabFirst);
			foreach (string file in files)
			{
				Object asset = LoadFile(file, systemTypeInstance);
				if (asset != null)
				{
					return asset;
				}
			}
			return null;
		}

		// Every asset in the folder and its subfolders.
		public static Object[] LoadAll(string path)
		{
			List<Object> result = new List<Object>();
			string dir = Path.Combine(root, path);
			if (Directory.Exists(dir))
			{
				string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					Object asset = LoadFile(file, typeof(Object));
					if (asset != null)
					{
						result.Add(asset);
					}
				}
			}
			return result.ToArray();
		}

		// Every asset of the type in the folder (MoonSharp's script loader reads its scripts so).
		public static Object[] LoadAll(string path, Type type)
		{
			return Array.FindAll(LoadAll(path), type.IsInstanceOfType);
		}

		// Every object of the type, in the scene (active or not) and among the loaded assets.
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> result = new List<T>();
			List<GameObject> objects = new List<GameObject>(EngineHost._objects);
			foreach (Object asset in _cache.Values)
			{
				if (asset is GameObject)
				{
					AddTree(((GameObject)asset)._transform, objects);
				}
				else if (asset is T)
				{
					result.Add((T)asset);
				}
			}
			foreach (GameObject go in objects)
			{
				if (go._destroyed)
				{
					continue;
				}
				if (go is T)
				{
					result.Add((T)(Object)go);
				}
				foreach (Component c in go._components)
				{
					if (c is T)
					{
						result.Add((T)(Object)c);
					}
				}
			}
			return result.ToArray();
		}

		private static void AddTree(Transform t, List<GameObject> objects)
		{
			objects.Add(t._gameObject);
			foreach (Transform child in t._children)
			{
				AddTree(child, objects);
			}
		}

		private static int ComparePrefabFirst(string a, string b)
		{
			bool a_prefab = a.EndsWith(".prefab");
			bool b_prefab = b.EndsWith(".prefab");
			return a_prefab == b_prefab ? string.CompareOrdinal(a, b) : (a_prefab ? -1 : 1);
		}

		internal static Object LoadFile(string file, Type type)
		{
			string extension = Path.GetExtension(file).ToLowerInvariant();
			if (extension == ".prefab")
			{
				GameObject prefab = (GameObject)Cached(file, typeof(GameObject));
				if (type.IsAssignableFrom(typeof(GameObject)))
				{
					return prefab;
				}
				return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : null;
			}
			Type asset_type = DefaultType(extension);
			if (asset_type == null)
			{
				return null;
			}
			if (!type.IsAssignableFrom(asset_type))
			{
				// An image may also be asked for as a Sprite, and an .asset as any kind of asset.
				bool image = asset_type.Name == "Texture2D" && type.Name == "Sprite";
				bool any = extension == ".asset" && !type.IsAbstract && typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject);
				if (!image && !any)
				{
					return null;
				}
				asset_type = type;
			}
			return Cached(file, asset_type);
		}

		private static Type DefaultType(string extension)
		{
			string name;
			switch (extension)
			{
				case ".txt":
				case ".cfg":
				case ".json":
					return typeof(TextAsset);
				case ".png":
				case ".jpg":
				case ".jpeg":
				case ".tga":
					name = "Texture2D";
					break;
				case ".wav":
				case ".ogg":
				case ".mp3":
					name = "AudioClip";
					break;
				case ".mat":
					name = "Material";
					break;
				case ".anim":
					name = "AnimationClip";
					break;
				case ".asset":
				case ".mesh":
				case ".fbx":
				case ".obj":
					name = "Mesh";
					break;
				default:
					return null;
			}
			return typeof(Object).Assembly.GetType("UnityEngine." + name);
		}

		private static Object Cached(string file, Type type)
		{
			string key = file + "|" + type.FullName;
			Object asset;
			if (_cache.TryGetValue(key, out asset))
			{
				return asset;
			}
			if (type == typeof(GameObject))
			{
				asset = PrefabReader.Read(file);
			}
			else
			{
				// Each asset other than a prefab or a TextAsset is made as a blank object, and the
				// file is never read for it. An image, a sound, a material or a mesh therefore
				// carries none of its data in this stub, unlike Unity, which loads the asset's
				// content.
				asset = (Object)Activator.CreateInstance(type, true);
				if (asset is TextAsset)
				{
					((TextAsset)asset)._text = File.ReadAllText(file);
				}
			}
			asset._name = Path.GetFileNameWithoutExtension(file);
			_cache[key] = asset;
			return asset;
		}
	}
}
