/*
 * Decides when to show an interstitial or rewarded ad for each game flow, and plays it through the
 * first ad network that is ready. Awake registers the singleton, the two networks and the
 * flow-to-type map. Start runs InitAds, which sets the pacing values and may reset the per-flow
 * counters kept in PlayerPrefs. GetNetworkIfAvailable combines the time gap since the last ad,
 * network readiness, the Create and Change counters and a block on rewarded ads after a failure.
 * IsAvailable runs that check without writing counters, while ShowIfAvailable advances the
 * counters, shows the ad and passes the result through HandleAdResult to the caller's actions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager: MonoBehaviour {

    /// <summary>
    /// When true, the NoAds, time-gap and counter checks are skipped, but a ready network is still
    /// needed for an ad to show.
    /// </summary>
    private static readonly bool DEBUG_ADS_FORCE_SHOW = false;

    private const string AD_CHANGE_COUNTER_KEYNAME = "AdChangeCounter";
    private const string AD_CREATE_COUNTER_KEYNAME = "AdCreateCounter";

    /// <summary>
    /// These cycle lengths and pacing values are only assigned in InitAds, so they stay zero until
    /// Start runs.
    /// </summary>
    private int AD_CREATE_COUNTER_MAX; // Show ad every X times
    private int AD_CHANGE_COUNTER_MAX;

    private int AD_CREATES_BEFORE_FIRST_AD;
    private int AD_CHANGES_BEFORE_FIRST_AD;

    private float AD_DELAY_MINUTES; // Time in minutes

    private float AD_INITIAL_DELAY_MINUTES; // Time in minutes

    private Dictionary<AdFlow, AdType> FlowToType;

    private static AdManager instance = null;
    public static AdManager Instance { get { return instance; } }

    private List<IAdNetwork> networks;

    /// <summary>
    /// A Time.time value in seconds; until it passes, rewarded flows get no network.
    /// </summary>
    private float nextAllowedAwardTime = 0;

    private DateTime lastAdTime;

    private void Awake() {
        if (AdManager.instance != null) {
            Debug.LogError("Multiple AdManager objects found in: " + this.name);
            return;
        }
        AdManager.instance = this;

        // Order matters: the fallback loop tries index 0 first, and index 1 is the network that
        // the AdSecondaryProb setting can prefer.
        this.networks = new List<IAdNetwork> {
            new AdsUnity()
            , new AdsFacebook(this.gameObject)
        };

        this.FlowToType = new Dictionary<AdFlow, AdType> { {AdFlow.Change, AdType.Interstitial}
            , {AdFlow.Create, AdType.Interstitial}
            , {AdFlow.Quest, AdType.Interstitial}
            , {AdFlow.BuySlime, AdType.Rewarded}
            , {AdFlow.Guess, AdType.Rewarded}
        };
    }

    void Start() {
        if (DEBUG_ADS_FORCE_SHOW) {
            DebugPanel.ShowDevAlert("DEBUG_ADS_FORCE_SHOW");
        }

        this.InitAds();

        // Backdates the last ad so the first interstitial waits only the initial delay. With 20/60
        // and 1.30 minutes, lastAdTime is about 0.97 minutes ago, so IsAdAllowed passes after 20
        // more seconds; with the initial delay at 0 it passes at once. This must come after
        // InitAds, which sets both values.
        this.lastAdTime = DateTime.UtcNow.AddMinutes(this.AD_INITIAL_DELAY_MINUTES - this.AD_DELAY_MINUTES);
        if (Application.isEditor) {
            this.lastAdTime = this.lastAdTime.AddMinutes(-5);
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Resuming reruns InitAds, which can reset the counters after a long break, but lastAdTime
        // keeps its value.
        if (pauseStatus) {
            // Do nothing
        } else {
            // Resumed from pausing background mode
            this.InitAds();
        }
    }

    private void InitAds() {
        double runHours = (DateTime.UtcNow - Slimer.Instance.firstRunTime).TotalHours;

        this.AD_CREATE_COUNTER_MAX = 3;
        this.AD_CHANGE_COUNTER_MAX = 5;

        this.AD_CREATES_BEFORE_FIRST_AD = 2;
        this.AD_CHANGES_BEFORE_FIRST_AD = 3;

        // Advertisement delay in minutes
        this.AD_DELAY_MINUTES = 1.30f;

        this.AD_INITIAL_DELAY_MINUTES = 20f/60;

        // A first run more than 8 hours ago gives an ad on the first Create or Change, with no
        // initial delay.
        if (runHours > 8) {
            this.AD_CREATES_BEFORE_FIRST_AD = 1;
            this.AD_CHANGES_BEFORE_FIRST_AD = 1;
            this.AD_INITIAL_DELAY_MINUTES = 0;
        }

        var sessionDelay = ((DateTime.UtcNow).Subtract(GameUtils.GetPrefsDate("lastSessionTime", DateTime.UtcNow))).TotalHours;
        // Reseeds both counters when the key is missing or lastSessionTime (now by default) is
        // over four hours old. The ad turn is MAX-1: Create starts at 3-2=1 and shows on its
        // second call, and Change starts at 5-3=2 and shows on its third; after 8 run hours they
        // start at 2 and 4 and show on the first call.
        if (!PlayerPrefs.HasKey(AD_CREATE_COUNTER_KEYNAME) || sessionDelay > 4) {
            // Skip ads for X sessions
            PlayerPrefs.SetInt(AD_CREATE_COUNTER_KEYNAME, this.AD_CREATE_COUNTER_MAX - this.AD_CREATES_BEFORE_FIRST_AD);

            PlayerPrefs.SetInt(AD_CHANGE_COUNTER_KEYNAME, this.AD_CHANGE_COUNTER_MAX - this.AD_CHANGES_BEFORE_FIRST_AD);
        }
    }

    private bool RequestAdChange(bool modifyCounters, IAdNetwork readyNet) {
        if (DEBUG_ADS_FORCE_SHOW) {
            return true;
        }

        int currentCount = PlayerPrefs.GetInt(AD_CHANGE_COUNTER_KEYNAME, 0);
        bool result = (currentCount == (AD_CHANGE_COUNTER_MAX-1));

        if (modifyCounters) {
            // On the ad turn with no ready network, the counter stays at MAX-1 so the next action
            // tries again; otherwise it advances and wraps, so 4 becomes (4+1)%5=0 after an ad.
            if (result == false || readyNet != null) {
                PlayerPrefs.SetInt(AD_CHANGE_COUNTER_KEYNAME, (currentCount + 1) % AD_CHANGE_COUNTER_MAX);
            }
        }

        return result;
    }

    private bool RequestAdCreate(bool modifyCounters, IAdNetwork readyNet) {
        if (DEBUG_ADS_FORCE_SHOW) {
            return true;
        }

        int currentCount = PlayerPrefs.GetInt(AD_CREATE_COUNTER_KEYNAME, 0);
        bool result = (currentCount == (AD_CREATE_COUNTER_MAX-1));

        if (modifyCounters) {
            if (result == false || readyNet != null) {
                PlayerPrefs.SetInt(AD_CREATE_COUNTER_KEYNAME, (currentCount + 1) % AD_CREATE_COUNTER_MAX);
            }
        }

        return result;
    }

    /// <summary>
    /// Quests share the Create counter. Below display level 5 the network is cleared, so the
    /// counter only advances off the ad turn and no network is returned.
    /// </summary>
    private bool RequestAdQuest(bool modifyCounters, ref IAdNetwork readyNet) {
        if (QuestManager.Instance.GetCurrentDisplayLevel() < 5) {
            readyNet = null;
        }

        return this.RequestAdCreate(modifyCounters, readyNet);
    }

    public void Cancel(AdFlow flow) {
        if (flow == AdFlow.Create) {
            // Retry this ad on user's next action
            int currentCount = (PlayerPrefs.GetInt(AD_CREATE_COUNTER_KEYNAME, 0) - 1 + AD_CREATE_COUNTER_MAX) % AD_CREATE_COUNTER_MAX;
            PlayerPrefs.SetInt(AD_CREATE_COUNTER_KEYNAME, currentCount);
        }
    }

    private bool IsAdAllowed(AdType type) {
        // NoAds blocks rewarded ads too. Rewarded ads ignore the time gap, and in the editor the
        // gap is 0.1 minutes, which is 6 seconds.
        if (IAPManager.Instance.NoAds) {
            return false;
        }

        if (type == AdType.Rewarded) {
            return true;
        }

        if (Application.isEditor) {
            return (DateTime.UtcNow - this.lastAdTime).TotalMinutes >= 0.1f;
        } else {
            return (DateTime.UtcNow - this.lastAdTime).TotalMinutes >= this.AD_DELAY_MINUTES;
        }
    }

    private IAdNetwork GetNetworkIfAvailable(AdFlow flow, bool performChanges) {
        AdType type = this.FlowToType[flow];
        if (!DEBUG_ADS_FORCE_SHOW && !this.IsAdAllowed(type)) {
            return null;
        }

        IAdNetwork readyNet = null;

        // A percentage that defaults to 0: with 25, the second network is tried first about a
        // quarter of the time when it is ready.
        float secondaryProb = RemoteSettings.GetFloat("AdSecondaryProb", 0);
        if (secondaryProb > 0 && UnityEngine.Random.Range(0f, 100f) <= secondaryProb && this.networks[1].IsReady(type)) {
            // Request advertisement from FB first if available
            readyNet = this.networks[1];
        }

        // If FB not ready - go to Unity
        if (readyNet == null) {
            foreach (IAdNetwork network in this.networks) {
                if (network.IsReady(type)) {
                    readyNet = network;
                    break;
                }
            }
        }

        // Only Create, Change and Quest use counters; with performChanges false they read without
        // writing, so IsAvailable spends no turn.
        if (flow == AdFlow.Create) {
            if (!this.RequestAdCreate(performChanges, readyNet)) {
                return null;
            }
        }

        if (flow == AdFlow.Change) {
            if (!this.RequestAdChange(performChanges, readyNet)) {
                return null;
            }
        }

        if (flow == AdFlow.Quest) {
            if (!this.RequestAdQuest(performChanges, ref readyNet)) {
                return null;
            }
        }

        // In case no ads are available for awards, delay next call
        if (type == AdType.Rewarded && Time.time < nextAllowedAwardTime) {
            return null;
        }

        // Reached only when every other check passed but no network was ready.
        if (performChanges && readyNet == null) {
            Slimer.AnalyticsEvent("AdNotReady", new Dictionary<string, object>{
                { "placement", this.FlowToType[flow].ToString() },
                { "flow", flow.ToString()}
            });
        }

        return readyNet;
    }

    public bool IsAvailable(AdFlow flow) {
        return this.GetNetworkIfAvailable(flow, false) != null;
    }

    public bool ShowIfAvailable(AdFlow flow, Action actionOk, Action actionError = null) {
        AdType type = this.FlowToType[flow];
        IAdNetwork net = this.GetNetworkIfAvailable(flow, true);
        if (net == null) {
            return false;
        }

        // HandleAdResult turns the graphics back on, and a network can call it before Show
        // returns, as AdsFacebook does when it cannot show.
        Slimer.Instance.DisableSlimeGraphics();

        net.Show(type, res => this.HandleAdResult(flow, res, net, actionOk, actionError));

        Debug.Log("Showing ad: " + type + ", using network: " + net.GetName());
        Slimer.AnalyticsEvent("AdShow", new Dictionary<string, object>{
            { "placement", this.FlowToType[flow].ToString() },
            { "flow", flow.ToString()},
            { "network", net.GetName()}
        });

        lastAdTime = DateTime.UtcNow;

        return true;
    }

    private void HandleAdResult(AdFlow flow, ShowResult result, IAdNetwork net, Action actionOk, Action actionError) {
        Slimer.Instance.EnableSlimeGraphics();

        string netName = net == null ? "None": net.GetName();

        Slimer.AnalyticsEvent("AdDone", new Dictionary<string, object>{
            { "result", result.ToString() },
            { "placement", this.FlowToType[flow].ToString() },
            { "flow", flow.ToString()},
            { "network", netName}
        });

        if (result == ShowResult.Failed) {
            // Only rewarded flows read this 90-second delay, so interstitial pacing is not
            // affected by failures.
            nextAllowedAwardTime = Time.time + 90;

            if (actionError == null) {
                // With no error action, the success action runs on failure as well; Skipped and
                // Finished both count as success.
                actionError = actionOk;
            }

            actionError();
        } else {
            actionOk();
        }
    }
}
