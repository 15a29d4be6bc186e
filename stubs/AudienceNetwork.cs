// Stand-in for Facebook Audience Network (AudienceNetwork): ad service stand-in, loads a frame later, a shown ad logs an impression and closes.
using System;
using UnityEngine;

namespace AudienceNetwork {
	public delegate void FBInterstitialAdBridgeCallback();
	public delegate void FBInterstitialAdBridgeErrorCallback(string error);

	public class InterstitialAd : IDisposable {
		public static bool FailNextLoad;
		public static int Loads, Shows;

		public FBInterstitialAdBridgeCallback InterstitialAdDidLoad, InterstitialAdWillLogImpression, InterstitialAdDidClick,
			InterstitialAdDidClose, interstitialAdActivityDestroyed;
		public FBInterstitialAdBridgeErrorCallback InterstitialAdDidFailWithError;
		public string PlacementId { get; private set; }
		bool loaded, disposed;

		static InterstitialAd() {
			Host.Resetting += () => {
				FailNextLoad = false;
				Loads = Shows = 0;
			};
		}

		public InterstitialAd(string placementId) {
			PlacementId = placementId;
		}

		public void Register(GameObject gameObject) {
		}

		public void LoadAd() {
			Loads++;
			bool fail = FailNextLoad;
			FailNextLoad = false;
			Host.Invoke(0, () => {
				if (disposed) return;
				if (fail) {
					if (InterstitialAdDidFailWithError != null) InterstitialAdDidFailWithError("No fill");
				} else {
					loaded = true;
					if (InterstitialAdDidLoad != null) InterstitialAdDidLoad();
				}
			});
		}

		public bool IsValid() {
			return loaded && !disposed;
		}

		public bool Show() {
			if (!IsValid()) return false;
			Shows++;
			loaded = false;
			Debug.Log("[AudienceNetwork] interstitial shown: " + PlacementId);
			if (InterstitialAdWillLogImpression != null) InterstitialAdWillLogImpression();
			// Closes itself through Host.Invoke with no delay, whereas a real interstitial stays
			// up until the user dismisses it.
			Host.Invoke(0, () => {
				if (!disposed && InterstitialAdDidClose != null) InterstitialAdDidClose();
			});
			return true;
		}

		public void Dispose() {
			disposed = true;
			loaded = false;
		}
	}
}
