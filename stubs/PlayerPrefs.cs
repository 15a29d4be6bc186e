// Stand-in for the Unity engine (UnityEngine): PlayerPrefs kept in <persistentDataPath>/PlayerPrefs.json, written on every change.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {
	public static class PlayerPrefs {
		static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

		static PlayerPrefs() => Load();

		static string Path => System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		// The file holds {"ints": {...}, "floats": {...}, "strings": {...}}.
		internal static void Load() {
			prefs.Clear();
			if (!File.Exists(Path)) return;
			using (JsonDocument d = JsonDocument.Parse(File.ReadAllText(Path))) {
				foreach (JsonProperty kind in d.RootElement.EnumerateObject()) {
					foreach (JsonProperty p in kind.Value.EnumerateObject()) {
						prefs[p.Name] = kind.Name == "ints" ? p.Value.GetInt32() : kind.Name == "floats" ? p.Value.GetSingle() : (object)p.Value.GetString();
					}
				}
			}
		}
		public static void Save() {
			var all = new[] { "ints", "floats", "strings" }.ToDictionary(k => k, k => new Dictionary<string, object>());
			foreach (var kv in prefs) all[kv.Value is int ? "ints" : kv.Value is float ? "floats" : "strings"][kv.Key] = kv.Value;
			File.WriteAllText(Path, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
		}

		static void Set(string key, object value) {
			prefs[key] = value;
			Save();
		}
		static T Get<T>(string key, T defaultValue) => prefs.TryGetValue(key, out object v) && v is T t ? t : defaultValue;

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static bool HasKey(string key) => prefs.ContainsKey(key);
		public static void DeleteKey(string key) {
			prefs.Remove(key);
			Save();
		}
		public static void DeleteAll() {
			prefs.Clear();
			Save();
		}
	}
}
