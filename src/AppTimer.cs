using System.Collections.Generic;

// Times the app's sections; each ended section is reported as an analytics event.
public class AppTimer {
	private static AppTimer instance;
	public static AppTimer Instance {
		get {
			if (instance == null) {
				instance = new AppTimer();
			}
			return instance;
		}
	}

	private TimerSection section;
	private UnityTimer timer;

	public void Start(TimerSection newSection) {
		if (timer == null) {
			timer = UnityTimer.Start();
		} else {
			Slimer.AnalyticsEvent("TimerSection", new Dictionary<string, object>() {
				{ "section", section.ToString() },
				{ "seconds", timer.Reset() }
			});
		}
		section = newSection;
	}
}
