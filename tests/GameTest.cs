/*
 * Base for the game tests: each instance gets its own temp data folder, and Load restarts the host
 * there and opens the Main scene. The helpers find objects by name, click them, read analytics
 * events and stir with touches. Dispose resets the host, deletes the folder and then fails the
 * test if any error was logged. Host, Slimer.Instance and the analytics log are static, so the
 * assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the stand-in scene in a fresh data folder and drives the game as a player would.
public abstract class GameTest : IDisposable {
	protected readonly string dir = Path.Combine(Path.GetTempPath(), "slime-test-" + Guid.NewGuid().ToString("N"));
	protected static readonly Vector2 centre = new Vector2(360, 640);

	protected void Load(string remoteSettings = null) {
		Host.Init(dir);
		// a new start reads the create data afresh (long locks change it)
		typeof(CreateData).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		if (remoteSettings != null) {
			File.WriteAllText(Path.Combine(dir, "RemoteSettings.json"), remoteSettings);
		}
		SceneManager.LoadScene("Main");
		Host.Run(0.5f);
	}

	public virtual void Dispose() {
		List<string> errors = Debug.Errors.ToList();
		Host.Init();
		Directory.Delete(dir, true);
		Assert.Empty(errors);
	}

	protected static Slimer slimer { get { return Slimer.Instance; } }
	protected static T Get<T>() where T : Component { return Slimer.Instance.GetComponent<T>(); }

	protected static GameObject Find(string name) {
		// Inactive objects are searched too, an active one wins when names repeat, and a missing
		// name throws from First.
		return Host.RootObjects.SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject)
			.Where(o => o.name == name).OrderBy(o => o.activeInHierarchy ? 0 : 1).First();
	}

	protected static bool Active(string name) { return Find(name).activeInHierarchy; }
	protected static string TextOf(string name) { return Find(name).GetComponent<Text>().text; }

	protected static void Click(string name) {
		ExecuteEvents.Execute(Find(name), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Host.Frame();
	}

	protected static List<IDictionary<string, object>> Events(string name) {
		return UnityEngine.Analytics.Analytics.Events.Where(e => e.Key == name).Select(e => e.Value).ToList();
	}

	// Classic, no colour, no decoration, no label.
	protected static void CreatePlain() {
		Click("CreateProtoButton-Classic");
		Stir(13);
		Click("CreateProtoColorButton-None");
		Host.Run(1);
		Click("CreateDecoButton-None");
		Host.Run(1);
		Click("CreateLabelSkipButton");
		Click("CreateDoneButton");
	}

	// Holds a finger on the slime and circles it for that long.
	protected static void Stir(float seconds) {
		Host.Touch(centre);
		// Each frame advances 1/30 s along a 60-unit circle at 6 rad/s, about one turn per 1.05 s,
		// so Stir(13) takes about 390 frames.
		for (float t = 0; t < seconds; t += 1 / 30f) {
			Host.Move(centre + new Vector2(Mathf.Cos(t * 6), Mathf.Sin(t * 6)) * 60);
			Host.Frame();
		}
		Host.Release();
		Host.Frame();
	}
}
