// The start: loads the stand-in scene, runs frames and does what a player's taps would, one command a line from standard input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program {
	/// <summary>
	/// Runs one second of frames after loading so the scene's Start methods and first-frame
	/// coroutines finish before any command. Input is read line by line until end of stream.
	/// </summary>
	static void Main() {
		Host.Init();
		SceneManager.LoadScene("Main");
		Host.Run(1f);
		string line;
		while ((line = Console.ReadLine()) != null) {
			// Splits into at most three parts: the command, its first argument, and the rest with
			// spaces kept. For example, "touch 10 20" gives ["touch", "10", "20"].
			string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) {
				continue;
			}
			Console.WriteLine("> " + line.Trim());
			try {
				Run(w);
			} catch (Exception e) {
				// MethodInfo.Invoke wraps a thrown exception in TargetInvocationException, so the
				// inner message is printed when there is one.
				Console.WriteLine("! " + (e.InnerException ?? e).Message);
			}
		}
	}

	/// <summary>
	/// Every command that reaches the break runs one more frame afterwards. "wait", an unknown
	/// command and a refused click return without that frame.
	/// </summary>
	static void Run(string[] w) {
		switch (w[0]) {
		case "call":
			string[] cm = w[1].Split('.');
			// Matches the type's simple name only, over every object including inactive ones, and
			// takes the first component found.
			Component c = All().SelectMany(o => o.GetComponents<Component>()).First(x => x.GetType().Name == cm[0]);
			// Picks the first public method with that name whose parameter count matches: one when
			// an argument was given, none otherwise.
			MethodInfo m = c.GetType().GetMethods().First(x => x.Name == cm[1] && x.GetParameters().Length == (w.Length > 2 ? 1 : 0));
			m.Invoke(c, w.Length > 2 ? new[] { Arg(w[2], m.GetParameters()[0].ParameterType) } : null);
			break;
		case "click":
			GameObject b = Find(w[1]);
			if (!b.activeInHierarchy || !b.GetComponent<Button>().IsInteractable()) {
				Console.WriteLine("! " + w[1] + " is not shown or not interactable");
				return;
			}
			// Sends only a pointer click, the event a Button's onClick answers, with no down or up
			// events.
			ExecuteEvents.Execute(b, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
			break;
		case "touch":
			Host.Touch(Point(w));
			break;
		case "move":
			Host.Move(Point(w));
			break;
		case "release":
			Host.Release();
			break;
		case "pick":
			Tastybits.NativeGallery.NativeGalleryController.PickedFile = w[1];
			break;
		case "key":
			Host.PressKey(Enum.Parse<KeyCode>(w[1]));
			break;
		case "pause":
		case "resume":
			Host.Pause(w[0] == "pause");
			break;
		case "wait":
			// Frames at 30 a second of the wall clock too: the ads time their gaps with DateTime.UtcNow.
			int frames = (int)Math.Round(float.Parse(w[1], CultureInfo.InvariantCulture) * 30);
			Stopwatch clock = Stopwatch.StartNew();
			for (int f = 1; f <= frames; f++) {
				Host.Frame();
				// Sleeps until frame f is due at f*1000/30 ms after the start, so 1 frame is due
				// at 33 ms and 30 frames at 1000 ms. A frame that runs late gets no sleep.
				Thread.Sleep(Math.Max(0, f * 1000 / 30 - (int)clock.ElapsedMilliseconds));
			}
			return;
		case "show":
			// Given a name, prints only that object's subtree; otherwise prints every root.
			foreach (GameObject o in w.Length > 1 ? new[] { Find(w[1]) } : Host.RootObjects) {
				Show(o.transform, "");
			}
			break;
		default:
			Console.WriteLine("! commands: call Component.Method [arg], click Name, touch X Y, move X Y, release, pick FILE, key NAME, pause, resume, wait SECONDS, show [Name]");
			return;
		}
		Host.Frame();
	}

	static IEnumerable<GameObject> All() {
		return Host.RootObjects.SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject);
	}

	static GameObject Find(string name) {
		// Active objects come before inactive ones with the same name; OrderBy is stable, so scene
		// order holds within each group. When no object matches, First throws and Main prints the
		// error.
		return All().Where(o => o.name == name).OrderBy(o => o.activeInHierarchy ? 0 : 1).First();
	}

	static Vector2 Point(string[] w) {
		// Joins the two arguments and splits again into numbers, so "touch 10 20" reads X=10 and
		// Y=20. A single number leaves xy[1] missing, which throws.
		string[] xy = (w[1] + " " + (w.Length > 2 ? w[2] : "")).Split(' ', StringSplitOptions.RemoveEmptyEntries);
		return new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// A Component parameter is found by object name and then by type; a GameObject by name alone.
	/// Anything else is converted from the text with the invariant culture, so "0.5" becomes a
	/// float.
	/// </summary>
	static object Arg(string s, Type t) {
		if (typeof(Component).IsAssignableFrom(t)) {
			return Find(s).GetComponent(t);
		}
		if (t == typeof(GameObject)) {
			return Find(s);
		}
		return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
	}

	static void Show(Transform t, string indent) {
		// An inactive object is skipped together with its whole subtree.
		if (!t.gameObject.activeInHierarchy) {
			return;
		}
		string info = "";
		Text text = t.GetComponent<Text>();
		if (text != null && text.text != "") {
			info += " \"" + text.text + "\"";
		}
		Slider slider = t.GetComponent<Slider>();
		if (slider != null) {
			info += " value=" + slider.value.ToString("0.00", CultureInfo.InvariantCulture);
		}
		Button button = t.GetComponent<Button>();
		// Only buttons that can't be clicked are marked, so a plain name means interactable.
		if (button != null && !button.interactable) {
			info += " (not interactable)";
		}
		Console.WriteLine(indent + t.name + info);
		foreach (Transform child in t) {
			Show(child, indent + "  ");
		}
	}
}
