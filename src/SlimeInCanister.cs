/*
 * Shows a slime's icon and label in its SlimeImage and Label descendants.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlimeInCanister : MonoBehaviour {
	public void Set(Texture icon, string label) {
		GameUtils.FindDeepChild(gameObject, "SlimeImage").GetComponent<RawImage>().texture = icon;
		GameUtils.FindDeepChild(gameObject, "Label").GetComponent<Text>().text = label;
	}
}
