// Stand-in for the Unity engine: PlayerPrefs kept in one JSON file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Preferences are cached in a dictionary that is loaded lazily from one JSON file, whose path
	/// PLAYERPREFS_FILE can override. Unlike Unity, which writes only on Save or on quit, every set
	/// and delete rewrites the file at once.
	/// </summary>
	public class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values;
		static readonly object gate = new object();

		internal static string FilePath
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
				return !string.IsNullOrEmpty(env) ? env : Path.Combine(Application.persistentDataPath, "playerprefs.json");
			}
		}

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, JsonElement>();
					string path = FilePath;
					if (File.Exists(path))
					{
						try { values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? values; }
						catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message); }
					}
				}
				return values;
			}
		}

		static void Set(string key, object value)
		{
			lock (gate)
			{
				Values[key] = JsonSerializer.SerializeToElement(value);
				Save();
			}
		}

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");

		public static int GetInt(string key, int defaultValue = 0)
		{
			lock (gate)
			{
				if (!Values.TryGetValue(key, out JsonElement e)) return defaultValue;
				if (e.ValueKind == JsonValueKind.Number) return e.TryGetInt32(out int i) ? i : (int)e.GetDouble();
				return defaultValue;
			}
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			lock (gate)
			{
				if (!Values.TryGetValue(key, out JsonElement e)) return defaultValue;
				return e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
			}
		}

		public static string GetString(string key, string defaultValue = "")
		{
			lock (gate)
			{
				if (!Values.TryGetValue(key, out JsonElement e)) return defaultValue;
				return e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
			}
		}

		public static bool HasKey(string key)
		{
			lock (gate) return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (gate)
			{
				if (Values.Remove(key)) Save();
			}
		}

		public static void DeleteAll()
		{
			lock (gate)
			{
				Values.Clear();
				Save();
			}
		}

		public static void Save()
		{
			lock (gate)
			{
				if (values == null) return;
				string path = FilePath;
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
				File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
			}
		}

		internal static void Unload()
		{
			lock (gate) values = null;
		}
	}
}
