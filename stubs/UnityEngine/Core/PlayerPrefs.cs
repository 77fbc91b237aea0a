// Stand-in for the Unity engine (not Unity): player preferences, kept in a JSON file in the persistent data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// Each value is kept as its kind ("i", "f" or "s") and its text.
		internal static Dictionary<string, string[]> _values;

		private static string file
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		private static Dictionary<string, string[]> values
		{
			get
			{
				if (_values == null)
				{
					_values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)) : new Dictionary<string, string[]>();
				}
				return _values;
			}
		}

		private static string Get(string key, string kind)
		{
			string[] value;
			return values.TryGetValue(key, out value) && value[0] == kind ? value[1] : null;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			string value = Get(key, "i");
			return value == null ? defaultValue : int.Parse(value);
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			string value = Get(key, "f");
			return value == null ? defaultValue : float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string value = Get(key, "s");
			return value == null ? defaultValue : value;
		}

		public static void SetInt(string key, int value)
		{
			values[key] = new string[] { "i", value.ToString() };
		}

		public static void SetFloat(string key, float value)
		{
			values[key] = new string[] { "f", value.ToString("R", System.Globalization.CultureInfo.InvariantCulture) };
		}

		public static void SetString(string key, string value)
		{
			values[key] = new string[] { "s", value };
		}

		public static bool HasKey(string key)
		{
			return values.ContainsKey(key);
		}

		public static void Save()
		{
			if (_values != null)
			{
				File.WriteAllText(file, JsonSerializer.Serialize(_values));
			}
		}
	}
}
