// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager loading the stand-in scene files (<name>.scene).
using System;
using System.IO;

namespace UnityEngine.SceneManagement {
	public struct Scene {
		public string name { get; internal set; }
		public int buildIndex { get { return 0; } }
		public bool isLoaded { get { return true; } }
	}

	public static class SceneManager {
		static Scene active = new Scene { name = "" };

		public static Scene GetActiveScene() { return active; }

		public static void LoadScene(int sceneBuildIndex) { LoadScene("Main"); }

		// Destroys the objects of the scene before (not those kept by DontDestroyOnLoad), builds <app folder>/<name>.scene, runs Awake.
		public static void LoadScene(string sceneName) {
			foreach (GameObject g in Host.RootObjects) if (!g.keep) Engine.DestroyNow(g);
			active = new Scene { name = sceneName };
			string file = Path.Combine(AppContext.BaseDirectory, sceneName + ".scene");
			if (!File.Exists(file)) {
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no " + file);
				return;
			}
			new SceneLoader().Build(File.ReadAllLines(file));
		}
	}
}
