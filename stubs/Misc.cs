// Stand-in for the Unity engine (UnityEngine): Time, Application, Screen, Debug, LayerMask and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
	// Game time, advanced by Host.Frame; realtimeSinceStartup follows it too.
	public static class Time {
		internal static double now, real;
		public static float time => (float)now;
		public static float realtimeSinceStartup => (float)real;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1;

		internal static void Advance(float dt) {
			frameCount++;
			unscaledDeltaTime = dt;
			now += deltaTime = dt * timeScale;
			real += dt;
		}
		internal static void Reset() {
			now = real = deltaTime = unscaledDeltaTime = frameCount = 0;
			timeScale = 1;
		}
	}

	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

	// The game runs as its Android player would.
	public static class Application {
		static string dataPath;
		public static bool isEditor => false;
		public static bool isMobilePlatform => true;
		public static RuntimePlatform platform => RuntimePlatform.Android;
		/// <summary>
		/// Both values are fixed here; Unity reads them from the build's player settings.
		/// </summary>
		public static string identifier => "com.ixtetec.slime";
		public static string version => "1.0";
		public static int targetFrameRate { get; set; } = -1;

		// UNITY_PERSISTENT_DATA_PATH, else <app folder>/persistent; created if missing.
		public static string persistentDataPath {
			get {
				if (dataPath == null) SetDataPath(null);
				return dataPath;
			}
		}
		internal static void SetDataPath(string path) {
			string env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
			path = path ?? (string.IsNullOrEmpty(env) ? Path.Combine(AppContext.BaseDirectory, "persistent") : env);
			Directory.CreateDirectory(dataPath = Path.GetFullPath(path));
		}

		/// <summary>
		/// Unity's player shuts down after this; here it only logs, sends OnApplicationQuit to
		/// awoken behaviours and returns, and OpenURL below only logs instead of opening the
		/// address.
		/// </summary>
		public static void Quit() {
			Debug.Log("[Application] Quit");
			foreach (Behaviour b in Engine.behaviours.ToArray()) if (b.awoken) Engine.Call(b, "OnApplicationQuit");
		}
		public static void OpenURL(string url) => Debug.Log("[Application] OpenURL " + url);
	}

	public static class Screen {
		/// <summary>
		/// Fixed portrait size and density; Unity reports the device's screen.
		/// </summary>
		public static int width => 720;
		public static int height => 1280;
		public static float dpi => 320;
	}

	// Prints to the console and remembers what it printed (exceptions as errors).
	public static class Debug {
		public static List<string> Errors = new List<string>(), Warnings = new List<string>(), Logs = new List<string>();

		static void Put(List<string> list, string prefix, object message) {
			list.Add(message == null ? "Null" : message.ToString());
			Console.WriteLine(prefix + list[list.Count - 1]);
		}
		public static void Log(object message) => Put(Logs, "", message);
		public static void LogWarning(object message) => Put(Warnings, "[Warning] ", message);
		public static void LogError(object message) => Put(Errors, "[Error] ", message);
		public static void LogException(Exception exception) {
			Errors.Add(exception.GetType().Name + ": " + exception.Message);
			Console.WriteLine("[Exception] " + exception);
		}
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		/// <summary>
		/// Unity logs a failed assertion with the Assert log type; here it becomes an error and
		/// lands in Errors.
		/// </summary>
		public static void Assert(bool condition, object message = null) {
			if (!condition) LogError(message ?? "Assertion failed");
		}
		internal static void Clear() {
			Errors.Clear();
			Warnings.Clear();
			Logs.Clear();
		}
	}

	public struct LayerMask {
		/// <summary>
		/// Only Unity's built-in layer names are known; layers named in the project's tag manager
		/// give -1 here, while Unity finds them.
		/// </summary>
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		public int value { get; set; }
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int i) => new LayerMask { value = i };
		public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(names, layerName);
		public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] ?? "" : "";
		public static int GetMask(params string[] layerNames) {
			int m = 0;
			foreach (string n in layerNames) if (NameToLayer(n) >= 0) m |= 1 << NameToLayer(n);
			return m;
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute {}
	public class PropertyAttribute : Attribute {}
	public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) {} }
	public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) {} }
	public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) {} }
	public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute(float height = 8) {} }
	public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute(int minLines = 3, int maxLines = 3) {} }
	public sealed class MultilineAttribute : PropertyAttribute { public MultilineAttribute(int lines = 3) {} }
	public sealed class HideInInspector : Attribute {}
	public sealed class DisallowMultipleComponent : Attribute {}
	public sealed class ExecuteInEditMode : Attribute {}
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) {} }
	public sealed class DefaultExecutionOrder : Attribute { public DefaultExecutionOrder(int order) {} }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		internal readonly Type[] types;
		public RequireComponent(Type type, Type type2 = null, Type type3 = null) => types = new[] { type, type2, type3 };
	}
}
