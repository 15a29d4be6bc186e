// Stand-in for the Unity engine (UnityEngine): Instantiate's deep copy of a hierarchy, references remapped to the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine {
	internal static class Cloner {
		static readonly object Skip = new object();

		internal static Object Clone(Object orig, Transform parent, bool stays, Vector3? pos, Quaternion rot) {
			if (!orig) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = orig as GameObject ?? (orig as Component)?.gameObject;
			if (src == null) {
				Object o = orig.CloneObject();
				o.instanceId = Object.NextId();
				o.wasDestroyed = false;
				o.name = orig.name + "(Clone)";
				return o;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			Engine.suspend++;
			try {
				Copy(src, map).name = src.name + "(Clone)";
				foreach (var kv in map) if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, map);
				Transform t = ((GameObject)map[src]).transform;
				if (parent != null) t.SetParent(parent, false);
				if (pos != null || parent == null || stays) {
					t.position = pos ?? src.transform.position;
					t.rotation = pos != null ? rot : src.transform.rotation;
				}
			} finally {
				Engine.suspend--;
			}
			Engine.Refresh((GameObject)map[src]);
			return map[orig];
		}

		// Same names, tags, activity, local transform and components; the stand-in's own state comes with CopyFields.
		static GameObject Copy(GameObject s, Dictionary<Object, Object> map) {
			GameObject g = new GameObject(s.name) { tag = s.tag, layer = s.layer, active = s.active };
			map[s] = g;
			foreach (Component c in s.comps) {
				if (c is Transform st) {
					Transform t = st is RectTransform ? g.MakeRect() : g.transform;
					if (st is RectTransform sr && t is RectTransform r) {
						r.anchorMin = sr.anchorMin;
						r.anchorMax = sr.anchorMax;
						r.sizeDelta = sr.sizeDelta;
						r.pivot = sr.pivot;
						r.anchoredPosition = sr.anchoredPosition;
					}
					t.lp = st.lp;
					t.lr = st.lr;
					t.ls = st.ls;
					map[c] = t;
				} else {
					map[c] = g.Attach((Component)Activator.CreateInstance(c.GetType(), true));
				}
			}
			foreach (Transform ch in s.transform.children) Copy(ch.gameObject, map).transform.SetParent(g.transform, false);
			return g;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
			if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
			foreach (FieldInfo f in Engine.Fields(from.GetType())) {
				object v = Value(f.GetValue(from), map, 0);
				if (v != Skip) f.SetValue(to, v);
			}
		}

		static Object Map(Object o, Dictionary<Object, Object> map) => (object)o != null && map.TryGetValue(o, out Object m) ? m : o;

		// Objects of the copied hierarchy are remapped; collections, events and [Serializable] classes copied deep.
		static object Value(object v, Dictionary<Object, Object> map, int depth) {
			Type t = v?.GetType();
			if (v == null || v is string || t.IsValueType) return v;
			if (v is Object o) return Map(o, map);
			if (depth > 10) return Skip;
			if (v is UnityEventBase e) {
				UnityEventBase n = (UnityEventBase)Engine.New(t);
				foreach (PersistentCall c in e.persistentCalls) {
					n.persistentCalls.Add(new PersistentCall {
						target = Map(c.target, map), methodName = c.methodName, hasArgument = c.hasArgument,
						argument = c.argument is Object a ? Map(a, map) : c.argument
					});
				}
				return n;
			}
			if (v is IList list && (t.IsArray || t.IsGenericType)) {
				IList n = t.IsArray ? Array.CreateInstance(t.GetElementType(), list.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < list.Count; i++) {
					object x = Value(list[i], map, depth + 1);
					if (t.IsArray) n[i] = x == Skip ? null : x;
					else n.Add(x == Skip ? null : x);
				}
				return n;
			}
			if (v is IDictionary dict) {
				IDictionary n = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry x in dict) n[x.Key] = x.Value;
				return n;
			}
			// Any other class object is handed back as is, so the original and the clone share it,
			// whereas Unity's Instantiate copies only serialized data and does not give both the
			// same object.
			if (!Engine.IsDataClass(t)) return v;
			object res = Engine.New(t);
			CopyFields(v, res, map);
			return res;
		}
	}
}
