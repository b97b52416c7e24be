// Stand-in for UnityEngine.PlayerPrefs: ints, floats and strings kept in
// "<persistentDataPath>/PlayerPrefs.json", read on first use, written on Save() and on Application.Quit.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class PrefsFile
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions
		{
			WriteIndented = true,
			NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
		};

		static Dictionary<string, object> s_Values;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_Values == null) Load();
				return s_Values;
			}
		}

		static void Load()
		{
			s_Values = new Dictionary<string, object>();
			if (!File.Exists(FilePath)) return;
			PrefsFile file = JsonSerializer.Deserialize<PrefsFile>(File.ReadAllText(FilePath), s_Json);
			if (file == null) return;
			if (file.ints != null) foreach (KeyValuePair<string, int> p in file.ints) s_Values[p.Key] = p.Value;
			if (file.floats != null) foreach (KeyValuePair<string, float> p in file.floats) s_Values[p.Key] = p.Value;
			if (file.strings != null) foreach (KeyValuePair<string, string> p in file.strings) s_Values[p.Key] = p.Value;
		}

		/// <summary>Forgets the in-memory copy; the next use reads the file again (EngineHost.Reset).</summary>
		internal static void Drop()
		{
			s_Values = null;
		}

		public static void Save()
		{
			if (s_Values == null) return;
			PrefsFile file = new PrefsFile();
			foreach (KeyValuePair<string, object> p in s_Values)
			{
				if (p.Value is int) file.ints[p.Key] = (int)p.Value;
				else if (p.Value is float) file.floats[p.Key] = (float)p.Value;
				else file.strings[p.Key] = (string)p.Value;
			}
			File.WriteAllText(FilePath, JsonSerializer.Serialize(file, s_Json));
		}

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }

		static T Get<T>(string key, T defaultValue)
		{
			object value;
			if (Values.TryGetValue(key, out value) && value is T) return (T)value;
			return defaultValue;
		}

		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		/// <summary>
		/// This stub has no SetFloat, unlike Unity's PlayerPrefs, which has one, so GetFloat finds
		/// only floats read from the file and otherwise gives the default.
		/// </summary>
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
		}
	}
}
