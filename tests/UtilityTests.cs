/*
 * Covers the GameUtils helpers: finding objects in the hierarchy by name, listing and reading
 * files, and dates kept in PlayerPrefs. It also covers geometry, easing, Base64 and URI parsing,
 * offscreen rendering and the UnityTimer stopwatch. Each test sets up its scene or prefs through
 * Load or Host.Init and asserts exact results for small, hand-picked inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class UtilityTests : GameTest {
	[Fact]
	public void HierarchyFilesAndPrefsDates() {
		Load();
		Transform canvas = Find("Canvas").transform;
		// FindDeepChild searches all descendants, takes either a Transform or a GameObject, and
		// returns null for an empty or unknown name.
		Transform label = GameUtils.FindDeepChild(canvas, "LabelText");
		Assert.Equal("LabelBackground", label.parent.name);
		Assert.Same(label.gameObject, GameUtils.FindDeepChild(Find("Canvas"), "LabelText"));
		Assert.Null(GameUtils.FindDeepChild(canvas, ""));
		Assert.Null(GameUtils.FindDeepChild(Find("Canvas"), "Nope"));
		// FindDeepChildren returns every match, here one StirSlimePanel under each of three
		// panels, in the order shown.
		Assert.Equal(new[] { "CreatePanel", "QuestPanel", "GuessPanel" },
			GameUtils.FindDeepChildren(canvas, "StirSlimePanel").Select(t => t.parent.name));
		Assert.Equal("CreatePanel", GameUtils.FindParent(label, "CreatePanel").name);
		// FindParent only walks up through ancestors, so a panel the label is not inside gives
		// null.
		Assert.Null(GameUtils.FindParent(label, "QuestPanel"));

		string folder = Path.Combine(dir, "list");
		// A folder that does not exist yields an empty list, not an error.
		Assert.Empty(GameUtils.GetFileList(folder, new[] { "json" }));
		Directory.CreateDirectory(folder);
		foreach (string f in new[] { "b.json", "a.json", "c.txt" }) {
			File.WriteAllText(Path.Combine(folder, f), "");
		}
		Func<int, string> names = sort => string.Join(",", GameUtils.GetFileList(folder, new[] { "json", "txt" }, sort).Select(Path.GetFileName));
		// The files were written b, a, c, yet sort 1 gives a,b,c and sort 0 gives c,b,a, so order
		// follows the names, ascending or descending.
		Assert.Equal("a.json,b.json,c.txt", names(1));
		Assert.Equal("c.txt,b.json,a.json", names(0));
		File.WriteAllText(Path.Combine(folder, "a.json"), "{}");
		Assert.Equal("{}", GameUtils.ReadFromFile(Path.Combine(folder, "a.json")).text);
		Assert.Equal("{}", GameUtils.ReadFromFile("file://" + Path.Combine(folder, "a.json")).text);

		DateTime when = new DateTime(2020, 2, 29, 13, 5, 7, DateTimeKind.Utc);
		// Before any write, the supplied default is returned.
		Assert.Equal(when, GameUtils.GetPrefsDate("someDate", when));
		GameUtils.SetPrefsDate("someDate", when);
		// Reinitialising the host from dir shows the date is stored in persistent prefs and read
		// back exactly, time of day included.
		Host.Init(dir);
		Assert.Equal(when, GameUtils.GetPrefsDate("someDate", DateTime.MinValue));
	}

	[Fact]
	public void MathsAndStrings() {
		Host.Init(dir);
		// Scaling is about the centre: doubling 10x20 to 20x40 keeps the centre at (5,10), so the
		// corner moves to (-5,-10).
		Assert.Equal(new Rect(-5, -10, 20, 40), GameUtils.ScaleRect(new Rect(0, 0, 10, 20), 2));
		// x and y scale separately: halving height 20 to 10 about centre y 10 puts y at 5.
		Assert.Equal(new Rect(0, 5, 10, 10), GameUtils.ScaleRect(new Rect(0, 0, 10, 20), 1, 0.5f));
		// The sigmoid ease maps 0, 0.5 and 1 to themselves.
		Assert.Equal(0, GameUtils.EaseSigmoid(0, 10), 5);
		Assert.Equal(0.5f, GameUtils.EaseSigmoid(0.5f, 10), 5);
		Assert.Equal(1, GameUtils.EaseSigmoid(1, 10), 5);
		Assert.Equal(0.1f, GameUtils.EasePower(0.25f, 2), 5);
		// The no-slash variant writes an underscore where standard Base64 has a slash, and decodes
		// it back.
		Assert.Equal("Pz8_", GameUtils.Base64NoSlashEncode("???"));
		Assert.Equal("???", GameUtils.Base64NoSlashDecode("Pz8_"));
		// The URI-safe form also drops padding: two bytes give three characters, not four.
		Assert.Equal("-_8", GameUtils.Base64UriSafeEncode(new byte[] { 0xfb, 0xff }));
		Assert.Equal(new byte[] { 0xfb, 0xff }, GameUtils.Base64UriSafeDecode("-_8"));
		Assert.Equal("héllo", GameUtils.Base64Decode(GameUtils.Base64Encode("héllo")));
		var query = GameUtils.GetUriQueryParams(new Uri("http://x.org/p?a=1&b=hello+world&n=%C3%A9&c"));
		// Values are URL-decoded, + becomes a space, and a key without = maps to an empty string.
		Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "hello world" }, { "n", "é" }, { "c", "" } }, query);
		Assert.Empty(GameUtils.GetUriQueryParams(new Uri("http://x.org/p")));
		Assert.Equal("/tmp/a.png", GameUtils.FileUrlToPath("file:///tmp/a.png"));
		Assert.Equal("/tmp/a.png", GameUtils.FileUrlToPath("file:/tmp/a.png"));
		Assert.Equal("/tmp/a.png", GameUtils.FileUrlToPath("/tmp/a.png"));
		// Points beyond the radius are pulled onto it: (11,1) is 10 from (1,1), so it lands 5 away
		// at (6,1); closer points are unchanged.
		Assert.Equal(new Vector3(6, 1, 0), GameUtils.V3RadialClamp(new Vector3(11, 1, 0), new Vector3(1, 1, 0), 5));
		Assert.Equal(new Vector3(2, 3, 0), GameUtils.V3RadialClamp(new Vector3(2, 3, 0), new Vector3(1, 1, 0), 5));
		// A per-frame factor at the reference rate is rescaled to the actual frame time: 0.5 at 60
		// fps over 1/30 s matches two frames, 1-(1-0.5)^2 = 0.75.
		Assert.Equal(0.5f, GameUtils.LerpTimeFactor(0.5f, 60, 1 / 60f), 5);
		Assert.Equal(0.75f, GameUtils.LerpTimeFactor(0.5f, 60, 1 / 30f), 5);
		Host.Frame(1 / 30f);
		// The one-argument form takes the last frame's time, here 1/30 s; factors of 0 and 1 stay
		// fixed.
		Assert.Equal(0.75f, GameUtils.LerpTimeFactor(0.5f), 5);
		Assert.Equal(0, GameUtils.LerpTimeFactor(0));
		Assert.Equal(1, GameUtils.LerpTimeFactor(1));
		// Angles wrap into [0, 360): -90 gives 270, 725 gives 5, and 360 gives 0.
		Assert.Equal(270, GameUtils.StandardizeAngle(-90));
		Assert.Equal(5, GameUtils.StandardizeAngle(725));
		Assert.Equal(0, GameUtils.StandardizeAngle(360));
		// CleanObjName strips the "(Clone)" suffix, and also a numbered duplicate suffix together
		// with its space.
		Assert.Equal("MonsterMouth", GameUtils.CleanObjName("MonsterMouth(Clone)"));
		Assert.Equal("Button", GameUtils.CleanObjName("Button (1)"));
	}

	[Fact]
	public void RenderingAndTimer() {
		Load();
		Camera cam = Camera.main;
		int mask = cam.cullingMask;
		Texture2D shot = GameUtils.RenderToTexture(cam, 8, 4, new List<string> { "UI" });
		// Rendering puts back the camera's culling mask and target texture afterwards.
		Assert.Equal(mask, cam.cullingMask);
		Assert.Null(cam.targetTexture);
		Assert.Equal(new Color32(0x1E, 0x1E, 0x28, 0xFF), (Color32)shot.GetPixel(3, 2));
		// Reusing the 8x4 texture for a 4x4 render throws InvalidOperationException.
		Assert.Throws<InvalidOperationException>(() => GameUtils.RenderToTexture(cam, 4, 4, null, shot));
		shot.name = "shot";
		// The readable copy keeps the name and every pixel.
		Texture2D copy = GameUtils.TextureToReadable(shot);
		Assert.Equal("shot", copy.name);
		Assert.Equal(shot.GetPixels32(), copy.GetPixels32());

		UnityTimer timer = UnityTimer.Start();
		Host.Run(1);
		// Duration gives the time since the timer started or was last read, then restarts: 0.5
		// after the next half second, then 0 when read again at once; Last repeats the previous
		// reading.
		Assert.Equal(1, timer.Duration, 3);
		Host.Run(0.5f);
		Assert.Equal(0.5f, timer.Duration, 3);
		Assert.Equal(0.5f, timer.Last, 3);
		Assert.Equal(0, timer.Duration, 3);
		// Total keeps counting across reads: 1 + 0.5 = 1.5.
		Assert.Equal(1.5f, timer.Total, 3);
		Host.Run(0.5f);
		// Reset returns the total, 1.5 + 0.5 = 2, then zeroes it.
		Assert.Equal(2, timer.Reset(), 3);
		Assert.Equal(0, timer.Total, 3);
	}
}
