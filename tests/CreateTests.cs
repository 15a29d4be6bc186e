/*
 * Drives the slime creation flow as a player would and checks both the screen and the recorded
 * analytics. It covers building and saving a slime, cancelling mid-stir, timed and quest locks on
 * elements, the green screen photo blend and the notifications scheduled on pause. Lock timers are
 * moved by setting slimer.firstRunTime through FirstRunIn instead of waiting, and a frame or click
 * then lets the game react.
 */
using System;
using System.IO;
using System.Linq;
using DeadMosquito.AndroidGoodies;
using Tastybits.NativeGallery;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CreateTests : GameTest {
	[Fact]
	public void CreatesSavesAndSelectsASlime() {
		Load();
		Click("CreateButton");
		Click("CreateProtoButton-Classic");
		Stir(13);
		Click("CreateProtoColorButton-Blue");
		Stir(13);
		Click("CreateDecoButton-Beads");
		Click("CreateDecoColorButton-Rainbow");
		Click("CreateChildColorDoneButton");
		Stir(12);
		Assert.True(Active("CreateLabelPanel"));
		// Setting the text fires only onValueChanged, so onEndEdit is invoked by hand with the
		// same name.
		Find("LabelInput").GetComponent<InputField>().text = "Bob";
		Find("LabelInput").GetComponent<InputField>().onEndEdit.Invoke("Bob");
		Click("CreateLabelOkButton");
		Assert.Equal("Bob", TextOf("LabelText"));
		Click("CreateDoneButton");
		var done = Events("CreateDone").Single();
		Assert.Equal("Classic", done["proto"]);
		Assert.Equal("Beads", done["child"]);
		Assert.Equal("Bob", done["label"]);
		Assert.Equal(slimer.slimeName, PlayerPrefs.GetString("SelectedSlime"));
		Assert.True(slimer.children.Count > 0);
		Assert.True(Active("FunPanel"));
	}

	static GameObject Child(string parent, string name) {
		return Find(parent).transform.Find(name).gameObject;
	}

	/// <summary>
	/// Places the first run that many seconds from now: negative values put it in the past and
	/// shorten every remaining lock, positive ones lengthen them.
	/// </summary>
	static void FirstRunIn(double seconds) {
		slimer.firstRunTime = DateTime.UtcNow.AddSeconds(seconds);
	}

	static string Days() {
		return TextOf("DaysText") + " " + TextOf("DaysTextSuffix");
	}

	[Fact]
	public void CancelMidStirGoesBackAndRollsBackTheAdCounter() {
		Load();
		slimer.OnChangeSlime("Glitter");
		Click("CreateButton");
		// Read after entering create mode; the cancel below must leave the counter one lower than
		// this.
		int counter = PlayerPrefs.GetInt("AdCreateCounter");
		Click("CreateProtoButton-Classic");
		Host.Touch(centre);
		Host.Run(4);
		Assert.Equal(1f, slimer.physicsSpeed);
		Click("CreateCancelButton");
		Assert.True(Active("CreateCancelPanel"));
		Click("CreateCancelConfirmButton");
		// the stir stops and puts back the base's physics
		Assert.Equal(0.5f, slimer.physicsSpeed);
		Assert.Equal(0.03f, slimer.relativeMovementConstraint);
		Assert.Equal(1f, slimer.refractionLevel);
		Assert.Equal(1f, slimer.audioSlimeMove.pitch);
		Assert.Equal(Vector3.zero, slimer.transform.position);
		Host.Release();
		Host.Run(0.5f);
		var cancel = Events("CreateCancel").Single();
		Assert.Equal("ProtoStir", cancel["state"]);
		Assert.Equal("Classic", cancel["proto"]);
		Assert.Equal(counter - 1, PlayerPrefs.GetInt("AdCreateCounter"));
		Assert.True(Active("FunPanel"));
		Assert.False(Active("CreatePanel"));
		Assert.False(Active("Bowl"));
		Assert.Equal(AppState.Fun, slimer.GetAppState());
		Assert.Equal("Glitter", slimer.slimeName);
		// Back in the fun state the selected Glitter slime's own speed of 0.45 applies, not the
		// 0.5 put back right at the cancel.
		Assert.Equal(0.45f, slimer.physicsSpeed);
	}

	[Fact]
	public void TimedLockCountsDownThenUnlocksOnce() {
		Load();
		Click("CreateButton");
		// A first run 29 min 59.5 s ago leaves Glitter's 60-minute lock with 30 min 0.5 s, which
		// the timer shows truncated as 00:30:00.
		FirstRunIn(-30 * 60 + 0.5);
		Host.Frame();
		Assert.False(Active("CreateProtoButton-Crunchy"));
		Assert.True(Child("CreateProtoButton-Glitter", "UnavailableBadge").activeInHierarchy);
		Assert.False(Child("CreateProtoButton-Glitter", "NewBadge").activeInHierarchy);
		Click("CreateProtoButton-Glitter");
		Assert.True(Active("ElementUnavailablePanel"));
		Assert.Equal("00:30:00", TextOf("ProtoNewTimer"));
		Assert.Single(Events("ElementLock"));
		Assert.True(Active("CreateProtoPanel"));

		// With the first run 61 minutes back the 60-minute lock has passed, so Glitter shows its
		// new badge and Crunchy, next in line, appears still locked.
		FirstRunIn(-61 * 60);
		Host.Frame();
		Assert.False(Active("ElementUnavailablePanel"));
		Assert.True(Child("CreateProtoButton-Glitter", "NewBadge").activeInHierarchy);
		Assert.True(Child("CreateProtoButton-Crunchy", "UnavailableBadge").activeInHierarchy);
		Click("CreateProtoButton-Glitter");
		var unlock = Events("ElementUnlock").Single();
		Assert.Equal("Glitter", unlock["name"]);
		Assert.Equal(60, unlock["lockMinutes"]);
		Assert.Equal("proto", unlock["type"]);
		Assert.Equal(1, PlayerPrefs.GetInt("NewProtoIsUsed60"));
		Assert.False(Active("CreateProtoPanel"));

		Click("CreateCancelButton");
		Click("CreateCancelConfirmButton");
		Host.Run(0.5f);
		Click("CreateButton");
		Assert.False(Child("CreateProtoButton-Glitter", "NewBadge").activeInHierarchy);
		Click("CreateProtoButton-Glitter");
		Assert.Single(Events("ElementUnlock"));
		Assert.False(Active("CreateProtoPanel"));
	}

	[Fact]
	public void LockTimesShowHoursMinutesSecondsAndWholeDays() {
		Load();
		Click("CreateButton");
		// A first run 23 h 2 min 5.5 s in the future plus Glitter's one hour gives 24 h 2 min 5.5
		// s, shown as 24:02:05 with the hours not folded into days.
		FirstRunIn(23 * 3600 + 125.5);
		Click("CreateProtoButton-Glitter");
		Assert.Equal("24:02:05", TextOf("ProtoNewTimer"));
		// Crunchy waits behind Glitter: its button is hidden, so its handler is called as the button would.
		var crunchy = Find("CreateProtoButton-Crunchy").GetComponent<CreateElementButton>();
		// Moving the first run from 0.5 s to 1.5 s ahead turns 1 day into 2 days, so part days
		// round up; with the first run 1439 minutes back the count reads 1 day again.
		FirstRunIn(0.5);
		Get<SlimeCreator>().OnCreateProto(crunchy);
		Host.Frame();
		Assert.True(Active("ElementDisabledPanel"));
		Assert.Equal(2, Events("ElementLock").Count);
		Assert.Equal("1 day", Days());
		FirstRunIn(1.5);
		Host.Frame();
		Assert.Equal("2 days", Days());
		FirstRunIn(-1439 * 60);
		Host.Frame();
		Assert.Equal("1 day", Days());
	}

	[Fact]
	public void LongLocksLeaveTheFirstOfEachListFree() {
		// With LongLock, Glitter still reads 01:00:00 at 0.5 s ahead, but Crunchy reads 2 days
		// where the default reads 1 day; Classic stays free, so CreatePlain completes.
		Load("{\"LongLock\": true}");
		Click("CreateButton");
		FirstRunIn(0.5);
		Click("CreateProtoButton-Glitter");
		Assert.Equal("01:00:00", TextOf("ProtoNewTimer"));
		Click("ElementUnavailableCloseButton");
		Assert.False(Active("ElementUnavailablePanel"));
		Get<SlimeCreator>().OnCreateProto(Find("CreateProtoButton-Crunchy").GetComponent<CreateElementButton>());
		Host.Frame();
		Assert.Equal("2 days", Days());
		Click("ElementDisabledCloseButton");
		Assert.False(Active("ElementDisabledPanel"));
		CreatePlain();
		Assert.Equal(2, Events("ElementLock").Count);
		Assert.Equal("Classic", Events("CreateDone").Single()["proto"]);
	}

	[Fact]
	public void QuestLockedElementLeadsToTheQuest() {
		Load();
		Click("CreateButton");
		Assert.True(Child("CreateProtoButton-Cloud", "LockedByQuest").activeSelf);
		Click("CreateProtoButton-Cloud");
		Assert.True(Active("QuestLockPanel"));
		Assert.True(Child("QuestLockPanel", "ProtoText").activeSelf);
		Assert.False(Child("QuestLockPanel", "DecoText").activeSelf);
		Assert.StartsWith("To unlock, complete level 2\n", Child("QuestLockPanel", "Description").GetComponent<Text>().text);
		Assert.True(Active("CreateProtoPanel"));
		Click("GotoQuestButton");
		Host.Run(1);
		var start = Events("QuestStartLevel").Single();
		Assert.Equal("DIY", start["startFrom"]);
		Assert.Equal("0", start["levelIndex"]);
		Assert.True(Active("QuestPanel"));
		Assert.False(Active("QuestLockPanel"));
		Assert.False(Active("CreatePanel"));
		// the quest's end shows the home screen
		Click("QuestCancelButton");
		Click("QuestCancelConfirmButton");
		Host.Run(0.5f);
		Assert.True(Active("FunPanel"));
		Assert.Equal(AppState.Fun, slimer.GetAppState());
		Assert.Equal(Slimer.DEFAULT_SLIME_NAME, slimer.slimeName);
	}

	[Fact]
	public void GreenScreenBlendsThePickedPhoto() {
		Load();
		Click("CreateButton");
		Click("CreateProtoButton-__greenscreen");
		Stir(13);
		Assert.True(Active("GreenScreenOnboardPanel"));
		var photo = new Texture2D(8, 8);
		var c = new Color(0.2f, 0.6f, 1f);
		// A uniform 8×8 photo in one colour is saved as PNG at the path NativeGalleryController
		// returns as the picked file.
		photo.SetPixels(Enumerable.Repeat(c, 64).ToArray());
		NativeGalleryController.PickedFile = Path.Combine(dir, "photo.png");
		File.WriteAllBytes(NativeGalleryController.PickedFile, photo.EncodeToPNG());
		// ToArray copies the slime's pixels before the load, so the expected values stay fixed
		// whatever later writes reach the reusable buffer.
		Color[] slime = slimer.reusablePixels.ToArray();
		Click("GreenScreenLoadButton");
		Host.Frame();
		Assert.False(Active("GreenScreenOnboardPanel"));
		Assert.True(Active("CreateChildrenPanel"));
		Color[] tex = ((Texture2D)Get<MeshRenderer>().material.mainTexture).GetPixels();
		foreach (int t in new[] { 0, 1000, tex.Length - 1 }) {
			// Each checked texel must be the even mix of slime and photo, e.g. a slime texel (0.4,
			// 0.4, 0.4) should become (0.3, 0.5, 0.7), within 0.02 summed over the channels.
			Color e = (slime[t] + c) / 2;
			Assert.True(Mathf.Abs(e.r - tex[t].r) + Mathf.Abs(e.g - tex[t].g) + Mathf.Abs(e.b - tex[t].b) < 0.02f);
		}

	}

	[Fact]
	public void GreenScreenWithNoPhotoCancelsTheCreation() {
		Load();
		Click("CreateButton");
		Click("CreateProtoButton-__greenscreen");
		Stir(13);
		// Without a photo being picked, loading ends the creation with a cancel from the
		// GreenSelect state and a return to the fun panel.
		Click("GreenScreenLoadButton");
		Host.Run(0.5f);
		Assert.False(Active("CreateChildrenPanel"));
		Assert.Equal("GreenSelect", Assert.Single(Events("CreateCancel"))["state"]);
		Assert.True(Active("FunPanel"));
	}

	[Fact]
	public void PauseSchedulesUnlockNotifications() {
		Load();
		Host.Pause(true);
		var n = AGLocalNotifications.Scheduled;
		// With the first run just now, pausing schedules a single notification about one local day
		// ahead and stores its id in notifyIds.
		Assert.Equal(new[] { 2440 }, n.Keys);
		Assert.True(Math.Abs((n[2440].Key - DateTime.Now.AddDays(1)).TotalMinutes) < 1);
		Assert.EndsWith(": 🎁 New DIY slime and decoration unlocked!", n[2440].Value);
		Assert.Equal("2440", PlayerPrefs.GetString("notifyIds"));
		Assert.Equal(1440, Events("LocalNotif").Single()["lockminutes"]);
		Assert.True((DateTime.UtcNow - GameUtils.GetPrefsDate("lastSessionTime", DateTime.MinValue)).TotalMinutes < 1);
		Host.Pause(false);
		Assert.Empty(n);
		Assert.Equal("", PlayerPrefs.GetString("notifyIds"));
		// Glitter's 60 minutes now end 4.5 hours away
		FirstRunIn(3.5 * 3600);
		Host.Pause(true);
		// Keys are sorted before comparing because dictionary key order is not guaranteed; the
		// stored ids are comma-joined in ascending order.
		Assert.Equal(new[] { 1060, 2440 }, n.Keys.OrderBy(k => k));
		Assert.Equal("1060,2440", PlayerPrefs.GetString("notifyIds"));
	}
}
