// Stand-in for the Lean Touch plug-in (Lean): LeanTouch turns the host's touches into LeanFingers each frame.
using System.Collections.Generic;
using UnityEngine;

namespace Lean {
	public class LeanFinger {
		public int Index, TapCount;
		public float Age;
		public bool Down, Up, Set, Tap;
		public Vector2 ScreenPosition, StartScreenPosition, LastScreenPosition;

		public Vector2 DeltaScreenPosition {
			get { return ScreenPosition - LastScreenPosition; }
		}

		static Vector3 World(Vector2 p, float distance, Camera camera) {
			if (camera == null) camera = Camera.main;
			return camera.ScreenToWorldPoint(new Vector3(p.x, p.y, distance));
		}

		public Vector3 GetWorldPosition(float distance, Camera camera = null) {
			return World(ScreenPosition, distance, camera);
		}

		public Vector3 GetLastWorldPosition(float distance, Camera camera = null) {
			return World(LastScreenPosition, distance, camera);
		}

		public Vector3 GetStartWorldPosition(float distance, Camera camera = null) {
			return World(StartScreenPosition, distance, camera);
		}

		public Vector3 GetDeltaWorldPosition(float distance, Camera camera = null) {
			return GetWorldPosition(distance, camera) - GetLastWorldPosition(distance, camera);
		}
	}

	public class LeanTouch : MonoBehaviour {
		public static List<LeanFinger> Fingers = new List<LeanFinger>();

		static LeanTouch() {
			Host.Resetting += () => Fingers.Clear();
		}

		void OnEnable() {
			Host.BeforeUpdate += Poll;
		}

		void OnDisable() {
			Host.BeforeUpdate -= Poll;
		}

		// Fingers released last frame go; each touch updates or adds its finger; a finger whose touch vanished is released.
		void Poll() {
			// A released finger is dropped here on the next poll, so a later touch with the same
			// id gets a fresh LeanFinger and TapCount never passes 1, unlike Lean Touch, which
			// counts quick repeated taps.
			Fingers.RemoveAll(f => f.Up);
			List<LeanFinger> seen = new List<LeanFinger>();
			for (int i = 0; i < Input.touchCount; i++) {
				Touch t = Input.GetTouch(i);
				LeanFinger f = Fingers.Find(x => x.Index == t.fingerId);
				if (f == null) {
					f = new LeanFinger { Index = t.fingerId, Down = true, Set = true, ScreenPosition = t.position, StartScreenPosition = t.position };
					Fingers.Add(f);
				} else {
					f.Down = false;
					f.Age += Time.deltaTime;
				}
				f.LastScreenPosition = f.Down ? t.position : f.ScreenPosition;
				f.ScreenPosition = t.position;
				seen.Add(f);
				if (t.phase == TouchPhase.Ended) Release(f);
			}
			foreach (LeanFinger f in Fingers) {
				if (!seen.Contains(f)) Release(f);
			}
		}

		static void Release(LeanFinger f) {
			f.Up = true;
			f.Set = false;
			f.Tap = f.Age < 0.25f && (f.ScreenPosition - f.StartScreenPosition).magnitude < 10;
			if (f.Tap) f.TapCount++;
		}
	}
}
