/*
 * Binds a creator button to an element entry or a colour entry. It keeps the data and renames the
 * GameObject to "prefix-name" when a prefix is given. It writes the label and, for colours, the
 * swatch colour, both looked up among the object's descendants.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateElementButton : MonoBehaviour {
	public CreateElementData createElementData = new CreateElementData();
	public CreateColorData createColorData = new CreateColorData();

	public void SetElementData(CreateElementData data, string prefix) {
		createElementData = data;
		Rename(prefix, data.elementName);
		SetLabel(data.buttonLabel);
	}

	/// <summary>
	/// The prefix defaults to null, which keeps the object's current name.
	/// </summary>
	public void SetColorData(CreateColorData data, string prefix = null) {
		createColorData = data;
		Rename(prefix, data.colorName);
		SetLabel(data.colorName);
		var color = GameUtils.FindDeepChild(gameObject, "Color");
		// A missing "Color" child or a child without an Image is skipped silently.
		if (color != null && color.GetComponent<Image>() != null) {
			color.GetComponent<Image>().color = data.mainColor;
		}
	}

	private void Rename(string prefix, string elementName) {
		if (prefix != null) {
			name = prefix + "-" + elementName;
		}
	}

	private void SetLabel(string text) {
		var label = GameUtils.FindDeepChild(gameObject, "Label");
		if (label != null && label.GetComponent<Text>() != null) {
			label.GetComponent<Text>().text = text;
		}
	}
}
