using UnityEngine;

public static class DebugPanel {
	// set by a debug skip button; none in the player
	public static bool SkipPressed = false;

	public static void ShowDevAlert(string message) {
		Debug.LogWarning("Dev alert: " + message);
	}
}
