/*
 * Wraps the Unity Ads library behind IAdNetwork. The constructor initializes it, and each AdType
 * maps to a placement name. That name is used both for the readiness check and for Show, which
 * passes the library's result to the caller's callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Advertisements;

internal class AdsUnity : IAdNetwork {
	private const string GAME_ID = "YOUR_UNITY_ADS_GAME_ID";

	private readonly Dictionary<AdType, string> placements = new Dictionary<AdType, string> {
		{ AdType.Interstitial, "video" },
		{ AdType.Rewarded, "rewardedVideo" }
	};

	public AdsUnity() {
		Advertisement.Initialize(GAME_ID);
	}

	public string GetName() {
		return "Unity";
	}

	public bool IsReady(AdType type) {
		// Both AdType values have an entry, so the lookup never misses for them.
		return Advertisement.IsReady(placements[type]);
	}

	public void Show(AdType type, Action<ShowResult> callback) {
		Advertisement.Show(placements[type], new ShowOptions { resultCallback = callback });
	}
}
