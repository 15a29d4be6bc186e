// Stand-in for the Unity engine (UnityEngine): GameObject, its components, activation, Find and SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object {
		internal List<Component> comps = new List<Component>();
		internal bool active = true, keep;

		public GameObject() : this("New Game Object") {
		}
		public GameObject(string name) {
			this.name = name;
			Attach(transform = new Transform());
			Engine.objects.Add(this);
		}
		public GameObject(string name, params Type[] components) : this(name) {
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get; private set; }
		public GameObject gameObject => this;
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf => active;
		public bool activeInHierarchy => !wasDestroyed && active && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);

		public void SetActive(bool value) {
			if (active == value) return;
			active = value;
			Engine.Refresh(this);
		}
		public bool CompareTag(string tag) => this.tag == tag;

		public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
		public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			List<T> res = new List<T>();
			Collect(res, includeInactive);
			return res.ToArray();
		}
		void Collect<T>(List<T> res, bool includeInactive) {
			if (!includeInactive && !activeInHierarchy) return;
			res.AddRange(comps.OfType<T>());
			foreach (Transform t in transform.children) t.gameObject.Collect(res, includeInactive);
		}
		public T GetComponentInParent<T>() {
			for (Transform t = transform; t != null; t = t.parentT) {
				T c = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent<T>() : default(T);
				if (c != null) return c;
			}
			return default(T);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) {
			if (typeof(Transform).IsAssignableFrom(type)) return type == typeof(RectTransform) && !(transform is RectTransform) ? MakeRect() : transform;
			foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true)) {
				foreach (Type t in r.types) if (t != null && GetComponent(t) == null) AddComponent(t);
			}
			Component c = Attach((Component)Activator.CreateInstance(type, true));
			if (c is Behaviour b && Engine.suspend == 0) b.Sync();
			return c;
		}
		internal Component Attach(Component c) {
			c.gameObj = this;
			comps.Add(c);
			if (c is Behaviour b) Engine.behaviours.Add(b);
			return c;
		}
		// A RectTransform takes the Transform's place: same slot, parent, children and local values.
		internal RectTransform MakeRect() {
			Transform o = transform;
			RectTransform r = new RectTransform { lp = o.lp, lr = o.lr, ls = o.ls, parentT = o.parentT, children = o.children, gameObj = this };
			if (o.parentT != null) o.parentT.children[o.parentT.children.IndexOf(o)] = r;
			foreach (Transform c in r.children) c.parentT = r;
			comps[0] = transform = r;
			o.wasDestroyed = true;
			return r;
		}

		// Calls the method on every MonoBehaviour of an active object (any visibility), the argument converted.
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			bool found = false;
			foreach (Component c in activeInHierarchy ? comps.ToArray() : new Component[0]) {
				MethodInfo m = c is MonoBehaviour ? Engine.Method(c.GetType(), methodName, -1) : null;
				if (m == null) continue;
				found = true;
				ParameterInfo[] ps = m.GetParameters();
				try {
					Engine.Invoke(m, c, ps.Length == 0 ? new object[0] : new[] { Engine.ConvertTo(value, ps[0].ParameterType) });
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
			if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

		/// <summary>
		/// Unity's GameObject.Find treats a name containing '/' as a path through the hierarchy.
		/// This stub compares the whole string with each object's own name, so a path finds nothing
		/// unless an object is literally named that way.
		/// </summary>
		public static GameObject Find(string name) => Engine.objects.Find(g => g.name == name && g.activeInHierarchy);
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		/// <summary>
		/// Unity throws when the tag is not defined in its tag list. This stub has no tag list, so
		/// an unknown tag gives null, the same as a known tag that no active object carries.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => Engine.objects.Find(g => g.tag == tag && g.activeInHierarchy);
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.FindAll(g => g.tag == tag && g.activeInHierarchy).ToArray();
	}
}
