// Stand-in for the Unity engine's player loop (UnityEngine): Host, the frame driver the host program and tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public static class Host {
		internal class Pending {
			internal double due;
			internal int frame;
			internal MonoBehaviour owner;
			internal string method;
			internal Action action;
		}
		internal static List<Pending> invokes = new List<Pending>();

		// Raised by Init so that stand-ins with static state clear it.
		public static event Action Resetting;
		// Raised each frame before Start and Update (input plug-ins read Input here).
		public static event Action BeforeUpdate;

		public static IEnumerable<GameObject> RootObjects => Engine.objects.Where(g => g.transform.parentT == null).ToArray();

		// Destroys every object at once; clock, input, logs, events and PlayerPrefs (from that folder, else the default) start afresh.
		public static void Init(string persistentDataPath = null) {
			foreach (GameObject g in RootObjects) Engine.DestroyNow(g);
			Engine.pendingDestroy.Clear();
			invokes.Clear();
			Time.Reset();
			Input.Reset();
			Debug.Clear();
			Analytics.Analytics.Events.Clear();
			Resources.cache.Clear();
			Application.targetFrameRate = -1;
			Application.SetDataPath(persistentDataPath);
			PlayerPrefs.Load();
			Resetting?.Invoke();
		}

		// One frame: time, input, Start, Update, coroutines, LateUpdate, due invokes, end-of-frame coroutines, destroys.
		public static void Frame(float dt = 1 / 30f) {
			Time.Advance(dt);
			Input.BeginFrame();
			Safe(BeforeUpdate);
			foreach (Behaviour b in Engine.behaviours.ToArray()) {
				if (b.startCalled || !b.awoken || !b.isActiveAndEnabled) continue;
				b.startCalled = true;
				if (Engine.Call(b, "Start") is IEnumerator e && b is MonoBehaviour m) m.StartCoroutine(e);
			}
			Each("Update");
			Routines(false);
			Each("LateUpdate");
			foreach (Pending p in invokes.ToArray()) {
				if (p.frame >= Time.frameCount || p.due > Time.now + 1e-6) continue;
				invokes.Remove(p);
				if (p.action != null) Safe(p.action);
				else if (p.owner) Engine.Call(p.owner, p.method);
			}
			Routines(true);
			foreach (var d in Engine.pendingDestroy.ToArray()) {
				if (d.due > Time.now + 1e-6) continue;
				Engine.pendingDestroy.Remove(d);
				Engine.DestroyNow(d.obj);
			}
		}

		// Frames until that much game time has passed.
		public static void Run(float seconds, float dt = 1 / 30f) {
			for (double end = Time.now + seconds - 1e-6; Time.now < end;) Frame(dt);
		}

		// Runs the action in a later frame, once the delay has passed.
		public static void Invoke(float delaySeconds, Action action) =>
			invokes.Add(new Pending { due = Time.now + delaySeconds, frame = Time.frameCount, action = action });

		// One touch (finger 0): Began on the next frame, then Moved or Stationary, Ended the frame after Release.
		public static void Touch(Vector2 screen) => Input.Touch(screen);
		public static void Move(Vector2 screen) => Input.Move(screen);
		public static void Release() => Input.Release();
		public static void PressKey(KeyCode key) => Input.Press(key);

		// The app goes to (or comes back from) the background.
		public static void Pause(bool paused) {
			foreach (Behaviour b in Engine.behaviours.ToArray()) if (b.awoken && b.gameObject.activeInHierarchy) Engine.Call(b, "OnApplicationPause", paused);
			PlayerPrefs.Save();
		}

		static void Each(string method) {
			foreach (Behaviour b in Engine.behaviours.ToArray()) if (b.startCalled && b.isActiveAndEnabled) Engine.Call(b, method);
		}

		static void Routines(bool endOfFrame) {
			foreach (Behaviour b in Engine.behaviours.ToArray()) if (b is MonoBehaviour m && m.routines.Count > 0) m.RunRoutines(endOfFrame);
		}

		static void Safe(Action a) {
			foreach (Action h in a?.GetInvocationList() ?? new Delegate[0]) {
				try {
					h();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}
	}
}
