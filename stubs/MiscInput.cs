// Stand-in for the Unity engine (UnityEngine): Input with keys and one touch given by the host (Host.Touch/Move/Release/PressKey).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	/// <summary>
	/// Touch keeps its values in public fields here, while Unity's Touch exposes them as
	/// properties; fingerId is never set, so it stays 0.
	/// </summary>
	public struct Touch {
		public int fingerId;
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
	}

	public enum KeyCode {
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
	}

	public static class Input {
		static HashSet<KeyCode> pending = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static Touch touch;
		static bool touching, begin, end;
		static Vector2? next;
		static Vector3 mouse;

		// A pressed key is down (and held) for one frame, up the frame after.
		public static bool GetKey(KeyCode key) => down.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);

		/// <summary>
		/// At most one touch exists in this stub, so touchCount is 0 or 1, unlike Unity, which
		/// reports every finger on the screen.
		/// </summary>
		public static int touchCount => touching ? 1 : 0;
		public static Touch[] touches => touching ? new[] { touch } : new Touch[0];
		public static Touch GetTouch(int index) => index == 0 && touching ? touch : throw new ArgumentException("Index out of bounds.");
		// The mouse follows the touch, as on a phone.
		public static Vector3 mousePosition => mouse;
		public static bool GetMouseButton(int button) => button == 0 && touching && touch.phase != TouchPhase.Ended;
		public static bool GetMouseButtonDown(int button) => button == 0 && touching && touch.phase == TouchPhase.Began;
		public static bool GetMouseButtonUp(int button) => button == 0 && touching && touch.phase == TouchPhase.Ended;

		internal static void Press(KeyCode key) => pending.Add(key);
		internal static void Touch(Vector2 p) {
			begin = true;
			next = p;
		}
		internal static void Move(Vector2 p) => next = p;
		internal static void Release() => end = true;

		internal static void BeginFrame() {
			up = down;
			down = pending;
			pending = new HashSet<KeyCode>();
			if (touching && touch.phase == TouchPhase.Ended) touching = false;
			bool began = !touching && begin;
			if (began) {
				touching = true;
				begin = false;
				touch = new Touch { position = next.Value, phase = TouchPhase.Began };
			} else if (touching) {
				Vector2 p = begin ? touch.position : next ?? touch.position;
				touch.deltaPosition = p - touch.position;
				touch.position = p;
				touch.phase = end ? TouchPhase.Ended : touch.deltaPosition != Vector2.zero ? TouchPhase.Moved : TouchPhase.Stationary;
			}
			end &= began;
			if (!begin) next = null;
			if (touching) mouse = touch.position;
		}

		internal static void Reset() {
			pending.Clear();
			down.Clear();
			up.Clear();
			touching = begin = end = false;
			next = null;
		}
	}
}
