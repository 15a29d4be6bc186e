// Stand-in for the Unity engine (UnityEngine): Resources from the app's Resources folder, TextAsset, RemoteSettings, Analytics.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine {
	public class TextAsset : Object {
		readonly byte[] data;

		public TextAsset() : this("") {
		}
		public TextAsset(string text) => data = Encoding.UTF8.GetBytes(text);
		internal TextAsset(byte[] bytes) => data = bytes;

		public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
		public byte[] bytes => data;
		public override string ToString() => text;
	}

	// Load(path) reads <app folder>/Resources/path.<ext> by extension; the same instance each time.
	public static class Resources {
		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type systemTypeInstance) {
			// Only these extensions are tried, and each file becomes a material, audio clip,
			// texture or TextAsset, while Unity loads any imported asset type by its path.
			foreach (string ext in new[] { ".json", ".txt", ".bytes", ".png", ".jpg", ".jpeg", ".wav" }) {
				string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
				if (!File.Exists(file)) continue;
				bool mat = ext == ".json" && (systemTypeInstance == typeof(Material) || systemTypeInstance == typeof(Object) && path.StartsWith("Materials/"));
				if (!cache.TryGetValue(file + mat, out Object o) || !o) cache[file + mat] = o = Read(file, ext, mat, Path.GetFileName(path));
				if (systemTypeInstance.IsInstanceOfType(o)) return o;
			}
			return null;
		}

		static Object Read(string file, string ext, bool material, string name) {
			byte[] data = File.ReadAllBytes(file);
			Object o = new TextAsset(data);
			if (material) {
				o = Material.FromJson(File.ReadAllText(file), name);
			} else if (ext == ".wav") {
				o = AudioClip.FromWav(data, name);
			} else if (ext == ".png" || ext.StartsWith(".jp")) {
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(data);
				o = t;
			}
			o.name = name;
			return o;
		}

		/// <summary>
		/// Nothing is unloaded here, unlike Unity, which frees assets that nothing references any
		/// more.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
	}

	// Values from <persistentDataPath>/RemoteSettings.json (a flat JSON object, read on each call), else the default.
	public static class RemoteSettings {
		static T Get<T>(string key, T defaultValue, Func<JsonElement, T> read) {
			try {
				using (JsonDocument d = JsonDocument.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "RemoteSettings.json")))) {
					return d.RootElement.TryGetProperty(key, out JsonElement v) ? read(v) : defaultValue;
				}
			} catch (Exception) {
				return defaultValue;
			}
		}
		public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue, v => v.GetSingle());
		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue, v => v.GetInt32());
		public static bool GetBool(string key, bool defaultValue = false) => Get(key, defaultValue, v => v.GetBoolean());
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue, v => v.GetString());
	}
}

namespace UnityEngine.Analytics {
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, InvalidData }

	// Records each event and prints it.
	public static class Analytics {
		public static List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();

		/// <summary>
		/// Always answers Ok and accepts any event data, unlike Unity Analytics, which can report
		/// the service as off or uninitialized, or the data as invalid.
		/// </summary>
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData = null) {
			Events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
			var pairs = (eventData ?? new Dictionary<string, object>()).Select(kv => kv.Key + "=" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
			Console.WriteLine("[Analytics] " + customEventName + " {" + string.Join(", ", pairs) + "}");
			return AnalyticsResult.Ok;
		}
	}
}
