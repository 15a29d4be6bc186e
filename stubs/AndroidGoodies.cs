// Stand-in for the Android Goodies plug-in (DeadMosquito.AndroidGoodies): device stand-in keeping the scheduled notifications.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeadMosquito.AndroidGoodies {
	public static class AGDeviceInfo {
		public static int SDK_INT = 28;
	}

	public static class AGLocalNotifications {
		// id -> (time, "title: message")
		public static Dictionary<int, KeyValuePair<DateTime, string>> Scheduled = new Dictionary<int, KeyValuePair<DateTime, string>>();

		static AGLocalNotifications() {
			Host.Resetting += () => Scheduled.Clear();
		}

		public static void ShowNotification(int id, DateTime when, string title, string message, Color color,
			bool sound = true, bool vibrate = true, bool lights = true, string smallIconName = null) {
			// Only records the time and text under the id; unlike the plug-in, nothing reaches the
			// device.
			Scheduled[id] = new KeyValuePair<DateTime, string>(when, title + ": " + message);
		}

		public static void CancelNotification(int id) {
			Scheduled.Remove(id);
		}
	}
}
