// Stand-in for the Unity engine (UnityEngine): Object (null semantics, Destroy, Instantiate, Find) and the engine's shared internals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine {
	public class Object {
		static int lastId;
		internal int instanceId = NextId();
		internal bool wasDestroyed;
		string objName = "";

		internal static int NextId() => ++lastId;
		public virtual string name { get => objName; set => objName = value; }
		public int GetInstanceID() => instanceId;
		public override string ToString() => name + " (" + GetType().FullName + ")";
		public override bool Equals(object o) => o is Object ob ? this == ob : o == null && wasDestroyed;
		public override int GetHashCode() => instanceId;

		static bool Dead(Object o) => (object)o == null || o.wasDestroyed;
		public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !Dead(o);

		protected internal virtual Object CloneObject() => (Object)MemberwiseClone();

		public static void Destroy(Object obj, float t = 0) {
			if (obj) Engine.pendingDestroy.Add((obj, Time.now + t));
		}
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
		public static void DontDestroyOnLoad(Object obj) {
			GameObject g = obj as GameObject ?? (obj as Component)?.gameObject;
			if (g) g.transform.root.gameObject.keep = true;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, default);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, default);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
			(T)Cloner.Clone(original, parent, worldPositionStays, null, default);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
			(T)Cloner.Clone(original, null, false, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
			(T)Cloner.Clone(original, parent, false, position, rotation);
		public static Object Instantiate(Object original) => Instantiate<Object>(original);

		// Objects (and components) active in the hierarchy.
		public static T[] FindObjectsOfType<T>() where T : Object {
			List<T> res = new List<T>();
			foreach (GameObject g in Engine.objects.ToArray()) {
				if (!g.activeInHierarchy) continue;
				if (g is T gt) res.Add(gt);
				foreach (Component c in g.comps) if (c is T ct) res.Add(ct);
			}
			return res.ToArray();
		}
		public static T FindObjectOfType<T>() where T : Object {
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}
	}

	// Live objects, lifecycle calls and the reflection shared by scene loading, cloning, JSON and messages.
	internal static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Behaviour> behaviours = new List<Behaviour>();
		internal static List<(Object obj, double due)> pendingDestroy = new List<(Object, double)>();
		internal static int suspend;
		static Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// Awake/OnEnable/OnDisable for the behaviours under g, as their activity now is.
		internal static void Refresh(GameObject g) {
			if (suspend > 0 || g.wasDestroyed) return;
			foreach (Component c in g.comps.ToArray()) if (c is Behaviour b) b.Sync();
			foreach (Transform t in g.transform.children.ToArray()) Refresh(t.gameObject);
		}

		internal static void DestroyNow(Object o) {
			if (!o) return;
			if (o is Transform) {
				Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
			} else if (o is GameObject g) {
				Behaviour[] bs = g.GetComponentsInChildren<Behaviour>(true);
				foreach (Behaviour b in bs) b.Off();
				foreach (Behaviour b in bs) if (b.awoken && !b.wasDestroyed) Call(b, "OnDestroy");
				if (g.wasDestroyed) return;
				g.transform.parentT?.children.Remove(g.transform);
				Kill(g);
			} else if (o is Component c) {
				if (c is Behaviour b) {
					b.Off();
					if (b.awoken) Call(b, "OnDestroy");
				}
				c.gameObject.comps.Remove(c);
				Kill(c);
			} else {
				o.wasDestroyed = true;
			}
		}

		static void Kill(Object o) {
			o.wasDestroyed = true;
			if (o is Behaviour b) {
				behaviours.Remove(b);
				(b as MonoBehaviour)?.StopAllCoroutines();
			} else if (o is GameObject g) {
				objects.Remove(g);
				foreach (Component c in g.comps) Kill(c);
				foreach (Transform t in g.transform.children) Kill(t.gameObject);
			}
		}

		// A method by name, any visibility, base classes too; args < 0: one with at most one parameter.
		internal static MethodInfo Method(Type type, string name, int args) {
			var key = (type, name, args);
			if (methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(All)) {
					int n = m.GetParameters().Length;
					if (m.Name == name && !m.IsGenericMethod && (args < 0 ? n <= 1 : n == args)) found = found ?? m;
				}
			}
			return methods[key] = found;
		}

		// Exceptions from game callbacks are logged and the game goes on, as in Unity.
		internal static object Invoke(MethodInfo m, object target, object[] args) {
			try {
				return m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			} catch (Exception e) {
				Debug.LogException(e);
			}
			return null;
		}

		internal static object Call(object target, string name, params object[] args) {
			MethodInfo m = Method(target.GetType(), name, args.Length);
			return m == null ? null : Invoke(m, target, args);
		}

		internal static object ConvertTo(object v, Type t) {
			if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t.IsInstanceOfType(v)) return v;
			if (v is Component c) {
				if (t == typeof(GameObject)) return c.gameObject;
				v = c.gameObject;
			}
			if (v is GameObject g) return g.GetComponent(t);
			if (t.IsEnum) return v is string s ? Enum.Parse(t, s, true) : Enum.ToObject(t, Convert.ToInt64(v));
			return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
		}

		internal static object New(Type t) {
			bool ctor = t.IsValueType || t.GetConstructor(All & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null;
			return ctor ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static MemberInfo Member(Type type, string name) {
			for (Type t = type; t != null; t = t.BaseType) {
				MemberInfo m = (MemberInfo)t.GetField(name, All) ?? t.GetProperty(name, All);
				if (m != null) return m;
			}
			return null;
		}

		internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		internal static bool IsSeq(Type t) => t.IsArray || IsList(t);
		internal static Type Elem(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
		internal static bool IsDataClass(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");

		// What Unity serialises: plain values, engine structs, objects, events, [Serializable] types, arrays and Lists of those.
		static bool Serializable(Type t) {
			if (IsSeq(t)) t = Elem(t);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
			return !IsSeq(t) && !t.IsGenericTypeDefinition && (t.IsValueType && t.Assembly == typeof(Object).Assembly || IsDataClass(t));
		}

		// Serialised fields down to the engine's own classes: for game types Unity's rule (public or [SerializeField],
		// not [NonSerialized]), for the stand-in's types all their state.
		internal static FieldInfo[] Fields(Type type) {
			if (fields.TryGetValue(type, out FieldInfo[] res)) return res;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType) {
				bool own = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(All)) {
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (own || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && Serializable(f.FieldType)) list.Add(f);
				}
			}
			return fields[type] = list.ToArray();
		}
	}
}
