// Stand-in for UnityEngine (Unity engine, run headless): PlayerPrefs kept in a JSON file under Application.persistentDataPath.
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		internal static JObject values;

		// Stand-in only: the file that holds the values.
		public static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static JObject Values
		{
			get
			{
				if (values == null)
				{
					try { values = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject(); }
					catch (Newtonsoft.Json.JsonException e) { Debug.LogWarning("PlayerPrefs: unreadable " + FilePath + ": " + e.Message); values = new JObject(); }
				}
				return values;
			}
		}

		public static bool HasKey(string key) => Values.ContainsKey(key);

		public static int GetInt(string key, int defaultValue = 0)
		{
			var v = Values[key];
			return v != null && v.Type == JTokenType.Integer ? (int)v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			var v = Values[key];
			return v != null && (v.Type == JTokenType.Float || v.Type == JTokenType.Integer) ? (float)v : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			var v = Values[key];
			return v != null && v.Type == JTokenType.String ? (string)v : defaultValue;
		}

		public static void SetInt(string key, int value) => Set(key, new JValue(value));
		public static void SetFloat(string key, float value) => Set(key, new JValue((double)value));
		public static void SetString(string key, string value) => Set(key, new JValue(value ?? ""));

		/// <summary>
		/// Every change is written to the file at once in this stub; Unity keeps changes in memory
		/// until Save or a normal quit.
		/// </summary>
		static void Set(string key, JValue value)
		{
			Values[key] = value;
			Save();
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
				Save();
		}

		public static void DeleteAll()
		{
			Values.RemoveAll();
			Save();
		}

		public static void Save()
		{
			lock (typeof(PlayerPrefs))
				File.WriteAllText(FilePath, Values.ToString());
		}
	}
}
