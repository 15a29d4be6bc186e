// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent with runtime listeners and persistent (inspector) calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// A call set up in the inspector (the stand-in scene): a method by name on target, given the fixed argument or the event's own.
	[Serializable]
	public class PersistentCall {
		public Object target;
		public string methodName;
		public object argument;
		public bool hasArgument;
	}

	[Serializable]
	public abstract class UnityEventBase {
		public List<PersistentCall> persistentCalls = new List<PersistentCall>();

		public int GetPersistentEventCount() => persistentCalls.Count;

		// Persistent calls first, then the runtime listeners, as Unity; exceptions are logged.
		protected void Call(object[] dynamicArgs, Action listeners) {
			foreach (PersistentCall c in persistentCalls.ToArray()) {
				if (!c.target) continue;
				Type t = c.target.GetType();
				MethodInfo m = Engine.Method(t, c.methodName, c.hasArgument || dynamicArgs != null ? 1 : 0)
					?? Engine.Method(t, c.methodName, -1) ?? Engine.Method(t, "set_" + c.methodName, 1);
				ParameterInfo[] ps = m?.GetParameters();
				try {
					if (m == null) throw new MissingMethodException(t.Name, c.methodName);
					Engine.Invoke(m, c.target, ps.Length == 0 ? new object[0] : new[] { Engine.ConvertTo(c.hasArgument ? c.argument : dynamicArgs?[0], ps[0].ParameterType) });
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
			try {
				listeners();
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase {
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) => listeners.Add(call);
		public void RemoveListener(UnityAction call) => listeners.Remove(call);
		public void RemoveAllListeners() => listeners.Clear();
		public void Invoke() => Call(null, () => {
			foreach (UnityAction l in listeners.ToArray()) l();
		});
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase {
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) => listeners.Add(call);
		public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
		public void RemoveAllListeners() => listeners.Clear();
		public void Invoke(T0 arg0) => Call(new object[] { arg0 }, () => {
			foreach (UnityAction<T0> l in listeners.ToArray()) l(arg0);
		});
	}
}
