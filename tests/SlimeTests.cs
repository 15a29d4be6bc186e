/*
 * Checks how the slime deforms under touch, and the save, select, reload and delete cycle for
 * custom slimes. Deformation gives the largest distance of any current vertex from its rest
 * position, the value both touch assertions compare against.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SlimeTests : GameTest {
	static float Deformation() {
		// Pairs newPos with restPos by index, so restPos needs at least as many entries as newPos.
		return slimer.newPos.Select((p, i) => (p - slimer.restPos[i]).magnitude).Max();
	}

	[Fact]
	public void TouchDeformsTheSlimeAndItSpringsBack() {
		Load();
		Host.Touch(centre);
		// Ten 8-pixel steps, one frame each, drag the finger 80 pixels right of centre.
		for (int i = 1; i <= 10; i++) {
			Host.Move(centre + new Vector2(8 * i, 0));
			Host.Frame();
		}
		Assert.True(slimer.IsFingerActive);
		Assert.True(Deformation() > 0.05f);
		Host.Release();
		// Four simulated seconds after release let the springs settle below 0.01.
		Host.Run(4);
		Assert.False(slimer.IsFingerActive);
		Assert.True(Deformation() < 0.01f);
	}

	[Fact]
	public void SavedSlimesAreRememberedLoadBackAndDelete() {
		Load();
		slimer.ChangeSlime("Cloud");
		slimer.InitSlimeAndSave(true, true, false, "Mine");
		string cloud = slimer.slimeName, cloudUuid = slimer.slimeUUID;
		Color cloudTexel = slimer.texture.GetPixel(10, 10);
		slimer.ChangeSlime("Crunchy");
		slimer.InitSlimeAndSave(true, true, false, "Mine");
		string crunchy = slimer.slimeName;
		slimer.OnChangeSlime(crunchy);
		Assert.Equal(crunchy, PlayerPrefs.GetString("SelectedSlime"));

		// The reload shows that the selected slime and each base's physics speed persist: 0.7 for
		// Crunchy, 0.35 for Cloud.
		Load();
		Assert.Equal(crunchy, slimer.slimeName);
		Assert.Equal(0.7f, slimer.physicsSpeed);
		slimer.ChangeSlime(cloud);
		Assert.Equal(cloudUuid, slimer.slimeUUID);
		Assert.Equal(0.35f, slimer.physicsSpeed);
		Assert.Equal(cloudTexel, slimer.texture.GetPixel(10, 10));
		Assert.True(slimer.GetSlimeUIFromUuid(cloudUuid).IsDeleteable);
		slimer.DeleteSlime(slimer.GetSlimeUIFromUuid(cloudUuid));
		// Deleting removes the JSON stored under the slime's name and its UUID entry.
		Assert.False(File.Exists(Path.Combine(dir, "Slimes", cloud + ".json")));
		Assert.False(slimer.SlimeUuidExists(cloudUuid));
	}
}
