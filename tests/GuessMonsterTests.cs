/*
 * Covers the colour guessing game, the timing of free guesses and the monster face. After a guess
 * the test cannot know which colour the reveal favours. It counts strongly saturated texels near
 * each option's hue and requires the shown panel and the GuessDone event to match whichever count
 * is larger.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GuessMonsterTests : GameTest {
	static Color ColorOf(string option) {
		return GameUtils.FindDeepChild(Find(option).transform, "Color").GetComponent<Image>().color;
	}

	// Texels of the slime's texture whose hue is that colour's.
	static int Painted(Color c) {
		float h = GameUtils.GetColorHue(c);
		var tx = (Texture2D)slimer.GetComponent<Renderer>().material.mainTexture;
		// Saturation over 0.3 keeps greys and whites out, and the hue must lie within 0.03 of the
		// option's.
		return tx.GetPixels().Count(p => GameUtils.GetColorHSV(p)[1] > 0.3f && Mathf.Abs(GameUtils.GetColorHue(p) - h) < 0.03f);
	}

	[Fact]
	public void GuessRevealsTheHiddenColour() {
		Load();
		UnityEngine.Random.InitState(1);
		Click("GuessButton");
		Assert.True(Active("GuessColorStartPanel"));
		Assert.False(Active("FunPanel"));
		Color chosen = ColorOf("GuessOption0"), other = ColorOf("GuessOption1");
		Click("GuessOption0");
		Assert.Equal(chosen, Find("GuessedColor").GetComponent<Image>().color);
		Stir(15);
		Assert.False(Active("GuessCorrectPanel") || Active("GuessWrongPanel"));
		Stir(2);
		Host.Run(5);
		int paintedChosen = Painted(chosen), paintedOther = Painted(other);
		bool correct = paintedChosen > paintedOther;
		// Over 10000 matching texels shows the reveal painted a large area, not a few stray
		// pixels.
		Assert.True(Math.Max(paintedChosen, paintedOther) > 10000);
		Assert.Equal(correct, Active("GuessCorrectPanel"));
		Assert.Equal(!correct, Active("GuessWrongPanel"));
		Click(correct ? "GuessCorrectDoneButton" : "GuessWrongDoneButton");
		Assert.Equal(correct ? "correct" : "wrong", Events("GuessDone").Single()["guessStatus"]);
		Assert.False(Active("GuessPanel"));
		Assert.True(Active("FunPanel"));
	}

	[Fact]
	public void GuessTimingRule() {
		Load();
		var game = Get<GuessingGame>();
		Assert.Equal(1, game.GetAvailableGuessCount());
		Assert.Equal(0, game.GetSecondsToNextGuess());
		for (int i = 0; i < 2; i++) {
			Click("GuessButton");
			Click("GuessOption1");
			Click("GuessCancelButton");
			Assert.Equal(0, game.GetAvailableGuessCount());
			// Each cancelled guess still spends the one available guess, and the wait then reads
			// 1198 to 1200 s, about 20 minutes.
			Assert.InRange(game.GetSecondsToNextGuess(), 1198, 1200);
		}
		// Credits add up: the first leaves the count at 0, the second makes it 1, and a third
		// keeps it at 1.
		game.CreditGuess();
		Assert.Equal(0, game.GetAvailableGuessCount());
		game.CreditGuess();
		Assert.Equal(1, game.GetAvailableGuessCount());
		Assert.Equal(0, game.GetSecondsToNextGuess());
		game.CreditGuess();
		Assert.Equal(1, game.GetAvailableGuessCount());
	}

	[Fact]
	public void MonsterFaceOpensMouthOnStretchAndCloses() {
		Load();
		slimer.OnChangeSlime("Glitter");
		Click("MonsterButton");
		Assert.Equal("__monster", slimer.slimeName);
		Assert.Equal(3, slimer.children.Count);
		Assert.All(slimer.children, c => Assert.Equal(slimer.SlimeChildren.transform, c.go.transform.parent));
		var mouth = slimer.children[2].go.GetComponent<Animator>();
		Host.Touch(centre);
		Host.Frame();
		Host.Move(centre + new Vector2(100, 0));
		Host.Frame();
		Assert.Empty(mouth.triggers);
		// A 100-unit stretch triggers nothing; 160 units plays the stretch sound and fires Open
		// once.
		Host.Move(centre + new Vector2(160, 0));
		Host.Frame();
		Assert.True(Get<MonsterSlime>().audioStretch.isPlaying);
		Assert.Equal(new[] { "Open" }, mouth.triggers);
		Host.Release();
		Host.Frame();
		Click("MonsterCloseButton");
		Assert.False(Active("MonsterPanel"));
		Assert.Equal("Glitter", slimer.slimeName);
		Assert.Empty(slimer.children);
		Assert.True(Active("FunPanel"));
	}
}
