using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using AudienceNetwork;
using Xunit;

public class AdTests : GameTest {
	// A player whose first run was that many hours ago starts the app.
	void LoadPlayed(double hours, string remoteSettings = null) {
		Host.Init(dir);
		GameUtils.SetPrefsDate("firstRunTime", DateTime.UtcNow.AddHours(-hours));
		Load(remoteSettings);
	}

	static int Pref(string key) { return PlayerPrefs.GetInt(key); }
	static bool SlimeShown { get { return Get<MeshRenderer>().enabled; } }

	[Fact]
	public void CreateAdHidesTheSlimeAndAFailureHoldsRewardedAds() {
		LoadPlayed(9);
		// Below display level 5 the quest flow hides the ready network.
		Assert.False(AdManager.Instance.IsAvailable(AdFlow.Quest));
		Click("NoAdsButton");
		Assert.Equal("Ads", TextOf("AdsLabel"));
		Advertisement.NextResult = ShowResult.Failed;
		Click("CreateButton");
		var show = Events("AdShow").Single();
		Assert.Equal("Create", show["flow"]);
		Assert.Equal("Unity", show["network"]);
		Assert.False(SlimeShown);
		Assert.False(Active("CreateProtoPanel"));
		Host.Run(1);
		Assert.True(SlimeShown);
		Assert.Equal("Failed", Events("AdDone").Single()["result"]);
		Assert.True(Active("CreateProtoPanel"));
		// Cancelling puts the wrapped counter back to the due point.
		Click("CreateCancelButton");
		Click("CreateCancelConfirmButton");
		Host.Run(0.5f);
		Assert.Equal(2, Pref("AdCreateCounter"));
		// No game flow shows a rewarded ad, so the pause is read through AdManager.IsAvailable.
		Assert.False(AdManager.Instance.IsAvailable(AdFlow.Guess));
		Host.Run(88, 1);
		Assert.False(AdManager.Instance.IsAvailable(AdFlow.Guess));
		Host.Run(2, 1);
		Assert.True(AdManager.Instance.IsAvailable(AdFlow.Guess));
	}

	[Fact]
	public void CountersFirstRunSessionsAndGap() {
		Load();
		Assert.Equal(1, Pref("AdCreateCounter"));
		Assert.Equal(2, Pref("AdChangeCounter"));
		Assert.Empty(Debug.Errors);
		// 9 h of play later the counters stay and no initial delay holds the first ad.
		GameUtils.SetPrefsDate("firstRunTime", DateTime.UtcNow.AddHours(-9));
		Load();
		var quest = Get<QuestManager>();
		Click("QuestButton");
		quest.OnPlayRetry();
		Assert.Empty(Events("AdShow"));
		quest.OnPlayRetry();
		Assert.Equal("Change", Events("AdShow").Single()["flow"]);
		Assert.Equal(0, Pref("AdChangeCounter"));
		// Within the gap after an ad nothing shows and no counter moves.
		Host.Run(1);
		quest.OnPlayRetry();
		Assert.Single(Events("AdShow"));
		Assert.Equal(0, Pref("AdChangeCounter"));
		Assert.Empty(Debug.Errors);
		Load();
		Click("CreateButton");
		Assert.Empty(Events("AdShow"));
		CreatePlain();
		Assert.Single(Events("CreateDone"));
		Click("CreateButton");
		Assert.Equal("Create", Events("AdShow").Single()["flow"]);
		Assert.Equal(0, Pref("AdCreateCounter"));
		Host.Run(1);
		// A short stay away keeps the counters; over 4 h resets them, after 8 h of play to the due point.
		Host.Pause(true);
		Host.Pause(false);
		Assert.Equal(0, Pref("AdCreateCounter"));
		Host.Pause(true);
		GameUtils.SetPrefsDate("lastSessionTime", DateTime.UtcNow.AddHours(-5));
		Host.Pause(false);
		Assert.Equal(2, Pref("AdCreateCounter"));
		Assert.Equal(4, Pref("AdChangeCounter"));
	}

	// Start must compute lastAdTime after InitAds has set the delays, or the first ad waits the whole gap.
	[Fact]
	public void InterstitialAllowedRightAfterStartAfter8HoursOfPlay() {
		LoadPlayed(9);
		Assert.True(AdManager.Instance.IsAvailable(AdFlow.Create));
		Assert.True(AdManager.Instance.IsAvailable(AdFlow.Change));
	}

	[Fact]
	public void FacebookInterstitialShowsClosesAndReloads() {
		LoadPlayed(9, "{\"AdSecondaryProb\":100}");
		Assert.Single(Debug.Logs, l => l == "--- Interstitial ad loaded.");
		InterstitialAd.FailNextLoad = true;
		Click("CreateButton");
		Assert.Equal("Facebook", Events("AdShow").Single()["network"]);
		var done = Events("AdDone").Single();
		Assert.Equal("Facebook", done["network"]);
		Assert.Equal("Finished", done["result"]);
		Assert.True(SlimeShown);
		Host.Frame();
		Assert.Contains("--- Interstitial ad failed to load with error: No fill", Debug.Logs);
		Assert.Equal(2, Debug.Logs.Count(l => l == "--- Loading Facebook ad"));
		Host.Run(9.5f);
		Assert.Equal(2, Debug.Logs.Count(l => l == "--- Loading Facebook ad"));
		Host.Run(1);
		Assert.Equal(3, Debug.Logs.Count(l => l == "--- Loading Facebook ad"));
		Assert.Equal(2, Debug.Logs.Count(l => l == "--- Interstitial ad loaded."));
	}
}
