/*
 * Adds SetAlpha to Image, changing only alpha and keeping the RGB values.
 */
using UnityEngine.UI;

public static class ImageExtensions {
	public static void SetAlpha(this Image image, float alpha) {
		var c = image.color;
		c.a = alpha;
		image.color = c;
	}
}
