/*
 * Drives the quest flow end to end through the GameTest harness. Each test loads the game, seeds
 * the stored quest level in PlayerPrefs, clicks UI objects by name and advances simulated time. It
 * then checks the recorded events, the active panels, the saved slime files and the unlock flags.
 * Start and PlayCloudy hold the click sequences that several tests share, and Saved lists the JSON
 * files a finished level leaves in the Slimes folder.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class QuestTests : GameTest {
	/// <summary>
	/// PlayerPrefs key holding the quest level index; it is written before the quest opens, and the
	/// preview shows the index plus one, e.g. 1 shows "Level 2".
	/// </summary>
	const string LEVEL = "QuestCurrentLevel";

	void Start(int level) {
		PlayerPrefs.SetInt(LEVEL, level);
		Click("QuestButton");
		Click("QuestSplash");
		// One simulated second lets the splash close before preview text is read; the first test
		// checks the splash is inactive by then.
		Host.Run(1);
	}

	/// <summary>
	/// Plays level index 1 correctly, Cloud base then Blue colour with a stir after each, which the
	/// first test expects to score right-right-na-na.
	/// </summary>
	void PlayCloudy() {
		Click("PreviewPlayButton");
		Click("QuestProtoButton-Cloud");
		Stir(13);
		Click("QuestProtoColorButton-Blue");
		Stir(12);
	}

	string[] Saved(string prefix) {
		// Saved files start with the zero-padded index of the level played, so "00001_" matches
		// the slime from level index 1.
		return Directory.GetFiles(Path.Combine(dir, "Slimes"), prefix + "*.json");
	}

	[Fact]
	public void RightRunPromotesUnlocksRewardOnceAndReplacesSavedSlime() {
		Load();
		Start(1);
		Assert.Equal("Level 2", TextOf("LevelPreviewNumber"));
		Assert.Equal("Cloudy", TextOf("LevelPreviewName"));
		Assert.False(Active("QuestSplash"));
		PlayCloudy();
		var done = Events("QuestLevelDone").Single();
		Assert.Equal("right", done["result"]);
		Assert.Equal("right-right-na-na", done["breakdown"]);
		Assert.True(Active("QuestSummaryPanel"));
		Assert.False(Active("RetryButton"));
		// A right result moves the stored level from 1 to 2 and clears the quest lock on the Cloud
		// base.
		Assert.Equal(2, PlayerPrefs.GetInt(LEVEL));
		Assert.False(CreateData.Instance.allProtos["Cloud"].IsLockedByQuest);
		// saved under the index of the level played
		string first = Saved("00001_").Single();
		Click("ContinueButton");
		Assert.True(Active("QuestRewardPanel"));
		Assert.Equal("Cloud", Find("RewardButtonIcon").GetComponent<CreateElementButton>().createElementData.elementName);

		// Resetting the level to 1 replays the same level; Single below shows the replay replaces
		// the saved file instead of adding a second one.
		PlayerPrefs.SetInt(LEVEL, 1);
		Click("RewardContinueButton");
		PlayCloudy();
		Assert.Equal("right", Events("QuestLevelDone").Last()["result"]);
		Assert.NotEqual(first, Saved("00001_").Single());
		Click("ContinueButton");
		// The reward is given once, so the replay goes straight on, and the level now advances to
		// index 2, shown as "Level 3".
		Assert.False(Active("QuestRewardPanel"));
		Assert.Equal("Level 3", TextOf("LevelPreviewNumber"));
	}

	[Fact]
	public void WrongRunOffersRetryAndKeepsLevel() {
		Load();
		Start(2);
		Click("PreviewPlayButton");
		Host.Run(2.5f);
		Click("QuestDecoButton-Beads");
		Click("QuestDecoColorButton-Rainbow");
		Click("QuestChildColorDoneButton");
		Stir(12);
		var done = Events("QuestLevelDone").Single();
		Assert.Equal("wrong", done["result"]);
		Assert.Equal("na-na-wrong-right", done["breakdown"]);
		Assert.False(Active("ContinueButton"));
		// A wrong run keeps the stored level, writes no slime for index 3 and leaves the Hearts
		// decoration locked.
		Assert.Equal(2, PlayerPrefs.GetInt(LEVEL));
		// After a wrong run the Slimes folder may not exist, so its existence is checked before
		// listing.
		Assert.False(Directory.Exists(Path.Combine(dir, "Slimes")) && Saved("00003_").Any());
		Assert.True(CreateData.Instance.allDecos["Hearts"].IsLockedByQuest);
		Click("RetryButton");
		// Retry restarts the same level, reported with startFrom "Retry".
		Assert.Equal("Retry", Events("QuestStartLevel").Last()["startFrom"]);
		Assert.Equal("Heart Party", TextOf("LevelPreviewName"));
	}

	[Fact]
	public void LastLevelShowsCompleteAndCancelGoesHome() {
		Load();
		PlayerPrefs.SetInt(LEVEL, 3);
		Click("QuestButton");
		// Index 3 is past the last level, so opening the quest raises QuestComplete and shows the
		// complete panel instead of a preview.
		Assert.Equal("3", Events("QuestComplete").Single()["levelIndex"]);
		Assert.True(Active("QuestCompletePanel"));
		Assert.False(Active("FunPanel"));
		Click("QuestCancelButton");
		Click("QuestCancelConfirmButton");
		Assert.Equal("Complete", Events("QuestCancel").Single()["state"]);
		Assert.False(Active("QuestPanel"));
		Assert.True(Active("FunPanel"));
	}

	[Fact]
	public void StateChangeReportsSecondsSpentInLeftState() {
		Load();
		Start(0);
		Click("PreviewPlayButton");
		Host.Run(2);
		Click("QuestProtoButton-Classic");
		var e = Events("QuestStateChange").Last();
		Assert.Equal("ProtoSelect", e["endState"]);
		// The event reports seconds spent in the state being left: about 2 s of simulated time in
		// ProtoSelect, with slack for frame steps.
		Assert.InRange((float)e["time"], 1.9f, 2.2f);
	}

	[Fact]
	public void CancelDuringColourStirEndsTheStir() {
		Load();
		Start(1);
		Click("PreviewPlayButton");
		Click("QuestProtoButton-Cloud");
		Stir(13);
		Click("QuestProtoColorButton-Blue");
		// Holding a finger during the colour stir applies a movement constraint of 0.06; the
		// cancel must undo it, drop the finger and leave one material.
		Host.Touch(centre);
		Host.Run(2);
		Assert.Equal(0.06f, slimer.relativeMovementConstraint);
		Click("QuestCancelButton");
		Click("QuestCancelConfirmButton");
		// Moving after the cancel checks that the dropped finger no longer drives the slime.
		Host.Move(centre + new Vector2(30, 0));
		Host.Run(0.5f);
		Assert.True(Active("FunPanel"));
		Assert.False(GameUtils.FindDeepChild(Find("QuestPanel"), "StirSlimePanel").activeSelf);
		Assert.NotEqual(0.06f, slimer.relativeMovementConstraint);
		Assert.False(slimer.IsFingerActive);
		Assert.Single(slimer.GetComponent<Renderer>().materials);
		Host.Release();
	}
}
