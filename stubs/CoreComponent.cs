// Stand-in for the Unity engine (UnityEngine): Component, Behaviour and MonoBehaviour (lifecycle, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject gameObj;

		public GameObject gameObject => gameObj;
		public Transform transform => gameObj.transform;
		public override string name { get => gameObj != null ? gameObj.name : base.name; set => gameObj.name = value; }
		public string tag { get => gameObj.tag; set => gameObj.tag = value; }
		public bool CompareTag(string tag) => gameObj.tag == tag;
		public T GetComponent<T>() => gameObj.GetComponent<T>();
		public Component GetComponent(Type type) => gameObj.GetComponent(type);
		public T[] GetComponents<T>() => gameObj.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObj.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObj.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObj.GetComponentInParent<T>();
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
			gameObj.SendMessage(methodName, value, options);
	}

	// Lifecycle (Awake, OnEnable, Start, Update, ...) runs for every Behaviour that declares the methods.
	public class Behaviour : Component {
		bool on = true;
		internal bool awoken, isOn, startCalled;

		public bool enabled {
			get => on;
			set {
				if (on == value) return;
				on = value;
				if (gameObj != null && Engine.suspend == 0) Sync();
			}
		}
		public bool isActiveAndEnabled => on && !wasDestroyed && gameObj != null && gameObj.activeInHierarchy;

		// Awake the first time the object is active, then OnEnable/OnDisable as activity and enabled change.
		internal void Sync() {
			if (wasDestroyed) return;
			if (!awoken && gameObj.activeInHierarchy) {
				awoken = true;
				Engine.Call(this, "Awake");
			}
			bool now = awoken && isActiveAndEnabled;
			if (now != isOn) {
				isOn = now;
				Engine.Call(this, now ? "OnEnable" : "OnDisable");
			}
			if (!gameObj.activeInHierarchy) (this as MonoBehaviour)?.StopAllCoroutines();
		}
		internal void Off() {
			if (isOn) Engine.Call(this, "OnDisable");
			isOn = false;
		}
	}

	public class MonoBehaviour : Behaviour {
		internal List<Coroutine> routines = new List<Coroutine>();

		// Runs the routine to its first yield at once; the host resumes it after Update.
		public Coroutine StartCoroutine(IEnumerator routine) {
			if (!gameObj.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(routine);
			routines.Add(c);
			c.Step();
			return c;
		}
		public void StopCoroutine(Coroutine routine) {
			if (routine != null) routine.done = true;
		}
		public void StopCoroutine(IEnumerator routine) => routines.ForEach(c => c.done |= c.root == routine);
		public void StopAllCoroutines() {
			routines.ForEach(c => c.done = true);
			routines.Clear();
		}
		internal void RunRoutines(bool endOfFrame) {
			foreach (Coroutine c in routines.ToArray()) if (c.Ready(endOfFrame)) c.Step();
			routines.RemoveAll(c => c.done);
		}

		public void Invoke(string methodName, float time) =>
			Host.invokes.Add(new Host.Pending { due = Time.now + time, frame = Time.frameCount, owner = this, method = methodName });
		public void CancelInvoke() => Host.invokes.RemoveAll(p => p.owner == this);
		public void CancelInvoke(string methodName) => Host.invokes.RemoveAll(p => p.owner == this && p.method == methodName);
		public static void print(object message) => Debug.Log(message);
	}

	public class YieldInstruction {
	}

	public sealed class Coroutine : YieldInstruction {
		internal readonly IEnumerator root;
		internal bool done;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object wait;
		double until;
		int frame;

		internal Coroutine(IEnumerator routine) => stack.Push(root = routine);

		internal bool Ready(bool endOfFrame) {
			if (done) return false;
			if (wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || Time.frameCount <= frame) return false;
			if (wait is WaitForSeconds) return Time.now + 1e-6 >= until;
			if (wait is CustomYieldInstruction y) return !y.keepWaiting;
			if (wait is AsyncOperation a) return a.isDone;
			return !(wait is Coroutine c) || c.done;
		}

		// Advances to the next yield; a yielded IEnumerator runs nested at once, as Unity starts it.
		internal void Step() {
			frame = Time.frameCount;
			while (!done) {
				IEnumerator e = stack.Peek();
				bool more;
				try {
					more = e.MoveNext();
				} catch (Exception x) {
					Debug.LogException(x);
					done = true;
					return;
				}
				if (done) return;
				if (!more) {
					stack.Pop();
					done = stack.Count == 0;
					continue;
				}
				wait = e.Current;
				if (wait is IEnumerator n && !(wait is CustomYieldInstruction)) {
					stack.Push(n);
					continue;
				}
				if (wait is WaitForSeconds w) until = Time.now + w.seconds;
				return;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {
	}

	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() {}
	}

	public sealed class WaitUntil : CustomYieldInstruction {
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
		public override bool keepWaiting => !predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction {
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
		public override bool keepWaiting => predicate();
	}

	public class AsyncOperation : YieldInstruction {
		/// <summary>
		/// A plain AsyncOperation counts as finished at once, so progress is only ever 0 or 1;
		/// Unity's reflects the real operation, with progress in between.
		/// </summary>
		public virtual bool isDone => true;
		public float progress => isDone ? 1 : 0;
	}
}
