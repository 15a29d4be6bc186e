using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using AudienceNetwork;

internal class AdsFacebook: IAdNetwork {

#if UNITY_EDITOR || UNITY_IOS || UNITY_ANDROID
    private const string INTERSTITIAL_PLACEMENT_ID = "YOUR_FACEBOOK_INTERSTITIAL_PLACEMENT_ID";

    private Dictionary<AdType, FacebookAdData> adData;
    private InterstitialAd interstitialAd;
    private readonly GameObject gameObject;

    public AdsFacebook(GameObject gameObj) {
        this.gameObject = gameObj;
        this.adData = new Dictionary<AdType, FacebookAdData>();

        this.LoadInterstitial();
    }

    void LoadInterstitial() {
        Debug.Log("--- Loading Facebook ad");
        FacebookAdData data = new FacebookAdData();
        this.adData[AdType.Interstitial] = data;

        this.interstitialAd = new InterstitialAd(INTERSTITIAL_PLACEMENT_ID);
        this.interstitialAd.Register(this.gameObject);

        this.interstitialAd.InterstitialAdDidLoad = // Ad successfully loaded.
            (delegate () {
                Debug.Log("--- Interstitial ad loaded.");
                data.isReady = true;
                data.result = ShowResult.Finished;
            });

        this.interstitialAd.InterstitialAdDidFailWithError = (delegate(string error) {
                Debug.Log("--- Interstitial ad failed to load with error: " + error);
                // Wait to give container a chance to do some retries
                data.result = ShowResult.Failed;
                this.gameObject.GetComponent<AdManager>().StartCoroutine(DelayedFinalizeAndReload(AdType.Interstitial));
            });

        this.interstitialAd.InterstitialAdWillLogImpression = delegate () {
            Debug.Log("--- Interstitial ad logged impression.");
        };

        this.interstitialAd.InterstitialAdDidClick = delegate () {
            Debug.Log("--- Interstitial ad clicked.");
        };

        // Ad dismissed. Now is a good time to resume your game.
        this.interstitialAd.InterstitialAdDidClose = delegate () {
            Debug.Log("--- Interstitial ad did close.");
            data.didClose = true;
            this.FinalizeAdAndReload(AdType.Interstitial);
        };

        this.interstitialAd.interstitialAdActivityDestroyed = delegate () {
            if (!data.didClose) {
                Debug.Log("--- Interstitial activity destroyed without being closed first.");
                this.FinalizeAdAndReload(AdType.Interstitial);
            }
        };

        // Initiate the request to load the ad.
        this.interstitialAd.LoadAd();
    }

    private IEnumerator DelayedFinalizeAndReload(AdType type) {
        yield return new WaitForSeconds(10f);
        this.FinalizeAdAndReload(type);
    }

    private void FinalizeAdAndReload(AdType type) {
        if (this.adData[type].callback != null) {
            this.adData[type].callback(this.adData[type].result);
            this.adData[type].callback = null;
        }

        if (type == AdType.Interstitial) {
            if (this.interstitialAd != null) {
                this.interstitialAd.Dispose();
            }
            this.LoadInterstitial();
        }
    }

    public string GetName() {
        return "Facebook";
    }

    public bool IsReady(AdType type) {
        if (this.adData.ContainsKey(type) && this.adData[type] != null && this.adData[type].isReady) {
            if (type == AdType.Interstitial) {
                if (this.interstitialAd == null) {
                    this.FinalizeAdAndReload(AdType.Interstitial);
                    return false;
                } else if (!this.interstitialAd.IsValid()) {
                    Debug.LogWarning("--- Facebook ad is invalid");
                }
            }
            return true;
        }
        return false;
    }

    public void Show(AdType type, Action<ShowResult> callback) {
        if (!this.IsReady(type)) {
            Debug.LogError("Ad not ready: " + type);
            callback(ShowResult.Failed);
            return;
        }

        this.adData[type].callback = callback;
        this.adData[type].isReady = false;

        if (type == AdType.Interstitial) {
            this.interstitialAd.Show();
        } else {
            Debug.LogError("Not supported: " + type);
            callback(ShowResult.Failed);
            return;
        }
    }
#endif

}
