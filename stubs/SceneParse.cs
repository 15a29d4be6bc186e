// Stand-in for the Unity engine (UnityEngine): the parser of the stand-in scene files (objects, components, inspector values).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine {
	internal class SceneLoader {
		readonly List<GameObject> objs = new List<GameObject>();
		readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		// One object a line, children indented deeper; values are set once all objects exist, then Awake runs in file order.
		internal void Build(string[] lines) {
			var sets = new List<(Component c, string kv, int line)>();
			var stack = new List<(int indent, GameObject g)>();
			var roots = new List<GameObject>();
			Engine.suspend++;
			try {
				for (int n = 0; n < lines.Length; n++) {
					string s = lines[n].Trim();
					if (s.Length == 0 || s[0] == '#') continue;
					int indent = lines[n].Length - lines[n].TrimStart().Length;
					List<string> parts = Split(s, '|');
					GameObject g = new GameObject(parts[0]);
					stack.RemoveAll(e => e.indent >= indent);
					if (stack.Count > 0) g.transform.SetParent(stack[stack.Count - 1].g.transform, false);
					else roots.Add(g);
					stack.Add((indent, g));
					objs.Add(g);
					foreach (string p in parts.Skip(1)) {
						List<string> toks = Split(p, ' ');
						Type t = FindType(toks[0]);
						if (p == "inactive") g.active = false;
						else if (p.StartsWith("tag=")) g.tag = p.Substring(4);
						else if (t == null) Debug.LogError("Scene line " + (n + 1) + ": unknown component " + toks[0]);
						else {
							Component c = g.AddComponent(t);
							foreach (string kv in toks.Skip(1)) sets.Add((c, kv, n + 1));
						}
					}
				}
				foreach (var st in sets) {
					try {
						Component c = st.c is Transform ? st.c.gameObject.transform : st.c;
						int e = st.kv.IndexOf('=');
						Assign(c, st.kv.Substring(0, e), st.kv.Substring(e + 1), c.gameObject);
					} catch (Exception e) {
						Debug.LogError("Scene line " + st.line + ": " + st.kv + ": " + (e.InnerException ?? e).Message);
					}
				}
			} finally {
				Engine.suspend--;
			}
			// Unity fixes no Awake order between objects, so code that works with the file order
			// kept here may see another order in Unity.
			roots.ForEach(Engine.Refresh);
		}

		// A component type by simple name, from the stand-in and every assembly built on it.
		Type FindType(string name) {
			if (types.Count == 0) {
				try {
					Assembly.Load("Game");
				} catch (Exception) {
				}
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
					if (a != typeof(Object).Assembly && !a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine")) continue;
					Type[] ts;
					try {
						ts = a.GetTypes();
					} catch (ReflectionTypeLoadException e) {
						ts = e.Types.Where(x => x != null).ToArray();
					}
					foreach (Type t in ts) if (typeof(Component).IsAssignableFrom(t)) types.TryAdd(t.Name, t);
				}
			}
			return types.TryGetValue(name, out Type res) ? res : null;
		}

		// Sets a field or property (any visibility, base classes too) from its scene text.
		void Assign(object o, string key, string value, GameObject self) {
			// Unity's serializer restores only serialized fields, never properties, but here any
			// field or property the scene names is set, so property setters run while a scene
			// loads.
			MemberInfo m = Engine.Member(o.GetType(), key) ?? throw new MissingMemberException(o.GetType().Name + "." + key);
			FieldInfo f = m as FieldInfo;
			PropertyInfo p = m as PropertyInfo;
			Type t = f?.FieldType ?? p.PropertyType;
			object cur = value.StartsWith("{") || typeof(UnityEventBase).IsAssignableFrom(t) ? f?.GetValue(o) ?? p?.GetValue(o) : null;
			object v = Value(value, t, self, cur);
			if (f != null) f.SetValue(o, v);
			else p.SetValue(o, v);
		}

		object Value(string s, Type t, GameObject self, object cur) {
			s = s.Trim();
			if (typeof(UnityEventBase).IsAssignableFrom(t)) {
				UnityEventBase ev = (UnityEventBase)(cur ?? Engine.New(t));
				foreach (string call in s.StartsWith("[") ? Split(Inner(s), ';') : new List<string> { s }) ev.persistentCalls.Add(Call(call, self));
				return ev;
			}
			if (s.StartsWith("[")) {
				List<object> items = Split(Inner(s), ';').Select(x => Value(x, Engine.Elem(t), self, null)).ToList();
				IList list = t.IsArray ? Array.CreateInstance(Engine.Elem(t), items.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Count; i++) {
					if (t.IsArray) list[i] = items[i];
					else list.Add(items[i]);
				}
				return list;
			}
			if (s.StartsWith("{")) {
				object o = cur ?? Engine.New(t);
				foreach (string kv in Split(Inner(s), ',')) Assign(o, kv.Substring(0, kv.IndexOf('=')).Trim(), kv.Substring(kv.IndexOf('=') + 1), self);
				return o;
			}
			if (s.StartsWith("@")) return Engine.ConvertTo(Ref(s, self), t);
			if (s.StartsWith("(")) {
				float[] f = Split(Inner(s), ',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
				float[] v = f.Concat(new float[4]).ToArray();
				if (t == typeof(Vector2)) return new Vector2(v[0], v[1]);
				if (t == typeof(Vector3)) return new Vector3(v[0], v[1], v[2]);
				if (t == typeof(Vector4)) return new Vector4(v[0], v[1], v[2], v[3]);
				if (t == typeof(Quaternion)) return Quaternion.Euler(v[0], v[1], v[2]);
				if (t == typeof(Rect)) return new Rect(v[0], v[1], v[2], v[3]);
				if (t == typeof(Color)) return new Color(v[0], v[1], v[2], f.Length > 3 ? f[3] : 1);
			}
			if (s.StartsWith("#") && ColorUtility.TryParseHtmlString(s, out Color color)) return color;
			string str = s.StartsWith("\"") ? Inner(s).Replace("\\n", "\n").Replace("\\\"", "\"") : s;
			if (t == typeof(string) || t == typeof(object) && s.StartsWith("\"")) return str;
			if (t == typeof(object)) return s == "true" || s == "false" ? s == "true" : int.TryParse(s, out int i) ? i : float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float x) ? x : (object)s;
			if (!typeof(Object).IsAssignableFrom(t)) return Engine.ConvertTo(str, t);
			Object res = Resources.Load(str, t);
			if (res == null) Debug.LogWarning("Scene: no resource " + str + " (" + t.Name + ")");
			return res;
		}

		// @Name (first object of that name in file order), @self, @"Name with spaces", then :Type for one of its components.
		Object Ref(string s, GameObject self) {
			string r = s.Substring(1), type = null;
			int end = r.StartsWith("\"") ? r.IndexOf('"', 1) + 1 : 0, colon = r.IndexOf(':', end);
			if (colon >= 0) {
				type = r.Substring(colon + 1);
				r = r.Substring(0, colon);
			}
			if (end > 0) r = Inner(r);
			GameObject g = r == "self" ? self : objs.Find(o => o.name == r) ?? throw new Exception("no object named " + r);
			if (type == null || type == "GameObject") return g;
			return g.comps.Find(c => Is(c.GetType(), type)) ?? throw new Exception(r + " has no " + type);
		}

		static bool Is(Type t, string name) => t != null && (t.Name == name || t.FullName == name || Is(t.BaseType, name));

		// @Target:Type.Method or @Target:Type.Method(argument)
		PersistentCall Call(string s, GameObject self) {
			int p = s.IndexOf('('), dot = (p < 0 ? s : s.Substring(0, p)).LastIndexOf('.');
			string arg = p < 0 ? "" : s.Substring(p + 1, s.LastIndexOf(')') - p - 1).Trim();
			PersistentCall c = new PersistentCall { target = Ref(s.Substring(0, dot).Trim(), self), methodName = s.Substring(dot + 1, (p < 0 ? s.Length : p) - dot - 1) };
			c.hasArgument = arg.Length > 0;
			if (c.hasArgument) c.argument = arg.StartsWith("@") ? Ref(arg, self) : Value(arg, typeof(object), self, null);
			return c;
		}

		static string Inner(string s) => s.Substring(1, s.Length - 2);

		// Splits at sep outside quotes and brackets; parts trimmed, empty ones dropped.
		static List<string> Split(string s, char sep) {
			List<string> res = new List<string>();
			int depth = 0, start = 0;
			bool quoted = false;
			for (int i = 0; i < s.Length; i++) {
				char ch = s[i];
				if (quoted) {
					if (ch == '\\') i++;
					else quoted = ch != '"';
				} else if (ch == '"') {
					quoted = true;
				} else if ("([{".IndexOf(ch) >= 0) {
					depth++;
				} else if (")]}".IndexOf(ch) >= 0) {
					depth--;
				} else if (ch == sep && depth == 0) {
					res.Add(s.Substring(start, i - start).Trim());
					start = i + 1;
				}
			}
			res.Add(s.Substring(start).Trim());
			res.RemoveAll(x => x.Length == 0);
			return res;
		}
	}
}
