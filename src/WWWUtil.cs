using System;
using System.Collections;
using UnityEngine;

// Waits for a WWW on a temporary object and calls back with ok = no error.
public class WWWUtil : MonoBehaviour {
	public static void Wait(WWW www, Action<WWW, bool> callback) {
		var runner = new GameObject("WWWUtil").AddComponent<WWWUtil>();
		runner.StartCoroutine(runner.WaitCR(www, callback));
	}

	private IEnumerator WaitCR(WWW www, Action<WWW, bool> callback) {
		while (!www.isDone) {
			yield return null;
		}
		Destroy(gameObject);
		callback(www, string.IsNullOrEmpty(www.error));
	}
}
