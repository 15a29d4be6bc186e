// Stand-in for Unity Ads (UnityEngine.Advertisements): ad service stand-in, ready once initialised, answers Finished unless a test sets NextResult.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements {
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions {
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement {
		public static bool isInitialized;
		public static bool isSupported = true;
		public static ShowResult NextResult = ShowResult.Finished;
		public static List<string> Shown = new List<string>();

		static Advertisement() {
			Host.Resetting += () => {
				isInitialized = false;
				NextResult = ShowResult.Finished;
				Shown.Clear();
			};
		}

		public static void Initialize(string gameId, bool testMode = false) {
			isInitialized = true;
		}

		public static bool IsReady() {
			return isInitialized;
		}

		/// <summary>
		/// The placement id is ignored, and readiness only means Initialize was called, whereas
		/// Unity Ads tracks readiness per placement.
		/// </summary>
		public static bool IsReady(string placementId) {
			return isInitialized;
		}

		public static void Show() {
			Show(null, null);
		}

		public static void Show(string placementId) {
			Show(placementId, null);
		}

		// Answers half a second later; a show before Initialize fails.
		public static void Show(string placementId, ShowOptions options) {
			ShowResult result = isInitialized ? NextResult : ShowResult.Failed;
			NextResult = ShowResult.Finished;
			if (isInitialized) Shown.Add(placementId);
			Host.Invoke(0.5f, () => {
				if (options != null && options.resultCallback != null) options.resultCallback(result);
			});
		}
	}
}
