/*
 * Bilinearly resamples a readable Texture2D, either resizing it in place or cutting the centred
 * part of the target aspect into a new RGBA32 texture. Both public methods pass Resample a source
 * rectangle and an output size, then write its row-major colours back with SetPixels and Apply.
 */
using UnityEngine;

// Bilinear resampling of readable textures.
public static class TextureScaler {
	// resizes tex in place
	public static void scale(Texture2D tex, int width, int height, bool mipmap = false) {
		var pixels = Resample(tex, 0f, 0f, tex.width, tex.height, width, height);
		tex.Resize(width, height, tex.format, mipmap);
		tex.SetPixels(pixels);
		tex.Apply(mipmap);
	}

	// a new texture of the centre of src cut to the target aspect, scaled to width x height
	public static Texture2D CropAndScale(Texture2D src, int width, int height) {
		float cropW = src.width, cropH = src.height;
		// Compares the aspects by cross-multiplying: a 400x200 source into 100x100 gives 40000 >
		// 20000, so the source is wider, cropW = 200*100/100 = 200 and the x offset is (400-200)/2
		// = 100.
		if (src.width * height > src.height * width) {
			cropW = src.height * (float)width / height;
		} else {
			cropH = src.width * (float)height / width;
		}
		var pixels = Resample(src, (src.width - cropW) / 2, (src.height - cropH) / 2, cropW, cropH, width, height);
		var res = new Texture2D(width, height, TextureFormat.RGBA32, false);
		res.SetPixels(pixels);
		res.Apply();
		return res;
	}

	private static Color[] Resample(Texture2D tex, float x0, float y0, float cropW, float cropH, int width, int height) {
		var src = tex.GetPixels();
		int sw = tex.width, sh = tex.height;
		var res = new Color[width * height];
		for (int y = 0; y < height; y++) {
			// Maps the centre of the output pixel into the crop; the clamp keeps edge samples
			// inside the texture.
			float fy = Mathf.Clamp(y0 + (y + 0.5f) * cropH / height - 0.5f, 0f, sh - 1);
			int y1 = (int)fy;
			int y2 = Mathf.Min(y1 + 1, sh - 1);
			for (int x = 0; x < width; x++) {
				float fx = Mathf.Clamp(x0 + (x + 0.5f) * cropW / width - 0.5f, 0f, sw - 1);
				int x1 = (int)fx;
				int x2 = Mathf.Min(x1 + 1, sw - 1);
				var bottom = Color.Lerp(src[y1 * sw + x1], src[y1 * sw + x2], fx - x1);
				var top = Color.Lerp(src[y2 * sw + x1], src[y2 * sw + x2], fx - x1);
				res[y * width + x] = Color.Lerp(bottom, top, fy - y1);
			}
		}
		return res;
	}
}
