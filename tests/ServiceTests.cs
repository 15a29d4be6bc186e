/*
 * Exercises the store, GDPR check and audio services against the harness's test doubles. The
 * purchase test relies on the stubbed store declining payment unless PayNextPurchase is called,
 * and on the receipt check then failing. The GDPR test reroutes the ad service address through
 * UnityWebRequest.UrlMap to a local HttpListener, and Check pumps frames until the callback fires.
 * The audio test fills every AudioSource on the manager, then checks the warnings and the calls
 * that animation events make by name.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class ServiceTests : GameTest {
	[Fact]
	public void PurchasesAreAnsweredUnpaidOrRefusedByTheReceiptCheck() {
		Load();
		Assert.Single(Events("IAP_OnInitialized"));
		Assert.False(Find("RestoreButton").GetComponent<Button>().interactable);
		Click("NoAdsButton");
		var failed = Events("IAP_PurchaseFailed");
		Assert.Equal(IAPManager.PRODUCT_NO_ADS, failed.Single()["productID"]);
		Assert.Equal("PaymentDeclined", failed.Single()["error"]);
		Click("Buy10Button");
		Assert.Equal("PaymentDeclined", Events("IAP_PurchaseFailed").Last()["error"]);
		// Only the next purchase is paid; its receipt then fails signature checking, so the coins
		// are neither verified nor recorded under their "IAP-" key.
		UnityPurchasing.PayNextPurchase();
		Click("Buy50Button");
		Assert.Equal(IAPManager.PRODUCT_50_COINS, Events("IAP_ProcessPurchase").Single()["productID"]);
		Assert.Single(Events("IAP_ReceiptValidationError"));
		Assert.Empty(Events("IAP_PurchaseVerified"));
		Assert.False(PlayerPrefs.HasKey("IAP-" + IAPManager.PRODUCT_50_COINS));
		Assert.Equal("AnalyzePurchaseReceipt: Receipt signature could not be verified", Debug.Errors.Single());
		// Clearing the logged error keeps it out of later checks on Debug.Errors.
		Debug.Errors.Clear();
		Click("ClearAllButton");
		Assert.Equal("Ads", TextOf("AdsLabel"));
		Assert.Equal("0", TextOf("CoinsLabel"));
		Assert.True(Find("NoAdsButton").GetComponent<Button>().interactable);
		// Three purchases were attempted, No Ads, 10 coins and 50 coins, and each logged an
		// initiate event whatever its outcome.
		Assert.Equal(3, Events("IAP_InitiatePurchase").Count);
	}

	[Fact]
	public void GdprCheckAsksTheAdServiceAndReportsItsAnswer() {
		Load();
		// Listening on port 0 lets the OS pick a free port, which is then released and reused for
		// the HttpListener.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		var server = new HttpListener();
		server.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.Start();
		UnityWebRequest.UrlMap["https://adservice.google.com"] = "http://127.0.0.1:" + port;
		string query = null;
		// Answers the first request with the service's JSON, then HTTP 500.
		Task.Run(() => {
			try {
				// status starts at 200 and is 500 for every later request, so the second Check
				// sees a server error.
				for (int status = 200; ; status = 500) {
					var c = server.GetContext();
					query = c.Request.Url.PathAndQuery;
					c.Response.StatusCode = status;
					byte[] body = Encoding.UTF8.GetBytes("{\"is_request_in_eea_or_unknown\":true}");
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			} catch (Exception) {
				// closed at the end of the test
			}
		});
		try {
			// A 200 answer with the flag set yields (true, null).
			Assert.Equal(Tuple.Create(true, (string)null), Check("pub-42"));
			// The request carries the publisher ID in pubs, along with fixed version and platform
			// parameters.
			Assert.Equal("/getconfig/pubvendors?es=2&plat=android&v=1.0.5&pubs=pub-42", query);
			var error = Check("pub-42");
			Assert.False(error.Item1);
			// A 500 answer reports false with an error message that includes the status code.
			Assert.Contains("500", error.Item2);
		} finally {
			// The URL mapping and the listener are undone even when an assertion fails, so other
			// tests reach the normal address.
			UnityWebRequest.UrlMap.Remove("https://adservice.google.com");
			server.Close();
		}
	}

	// Runs frames until the callback answers (at most 10 s).
	static Tuple<bool, string> Check(string publisherId) {
		// Stays null until the callback runs, which is what ends the wait loop.
		Tuple<bool, string> answer = null;
		GDPRValidation.GSPRStatusCheck(slimer, publisherId, (eea, error) => answer = Tuple.Create(eea, error));
		// Each round sleeps 10 ms for the background server, then runs a frame so the web request
		// can finish; on timeout null is returned and the caller's assertion fails.
		for (int i = 0; i < 1000 && answer == null; i++) {
			Thread.Sleep(10);
			Host.Frame();
		}
		return answer;
	}

	[Fact]
	public void AudioPlaysOnEightSourcesAndAnimationEventsReachTheMouth() {
		Load();
		var audio = AudioManager.Instance;
		var sources = audio.GetComponents<AudioSource>();
		// Eight clicks occupy every AudioSource on the manager, so the next clip finds none free.
		for (int i = 0; i < 8; i++) {
			audio.PlayBtnClick();
		}
		Assert.All(sources, s => Assert.True(s.isPlaying));
		Assert.Empty(Debug.Warnings);
		audio.PlayElementSelect();
		audio.Play("Nope");
		// A busy pool and an unknown clip name each log a warning instead of throwing.
		Assert.Equal(new[] { "No available sources to play audio clip: ElemSelect", "Missing audio clip name: Nope" }, Debug.Warnings);
		// After 0.6 s of simulated time every click sound has ended, so one new clip plays on
		// exactly one source.
		Host.Run(0.6f);
		Assert.DoesNotContain(sources, s => s.isPlaying);
		audio.Play("Reward");
		Assert.Single(sources, s => s.isPlaying);
		Click("MonsterButton");
		Host.Frame();
		GameObject mouth = Find("MonsterMouth(Clone)");
		Assert.False(mouth.GetComponent<AudioSource>().isPlaying);
		// SendMessage calls the mouth's PlayAudio and Disable by name, the way animation events
		// do.
		mouth.SendMessage("PlayAudio", 0);
		Assert.True(mouth.GetComponent<AudioSource>().isPlaying);
		mouth.SendMessage("Disable");
		Assert.False(mouth.activeSelf);
		// The mouth calls add no warnings beyond the earlier two.
		Assert.Equal(2, Debug.Warnings.Count);
		// the buttons click
		Click("MonsterCloseButton");
		Host.Run(0.6f);
		Click("CreateButton");
		// The close click has ended after 0.6 s, so only the Create click is playing.
		Assert.Single(sources, s => s.isPlaying);
	}
}
