using System.Linq;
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
}
