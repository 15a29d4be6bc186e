// Stand-in for the Unity engine (UnityEngine): textures with real pixels (bottom row first), render textures, Graphics.Blit.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine {
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14, RGBAHalf = 17, RGBAFloat = 20 }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11 }
	public enum RenderTextureReadWrite { Default, Linear, sRGB }

	public class Texture : Object {
		internal Color[] px = new Color[0];
		internal int w, h;
		public int width => w;
		public int height => h;
		public TextureWrapMode wrapMode;
		public FilterMode filterMode = FilterMode.Bilinear;
		public int anisoLevel = 1;
		internal void Alloc(int nw, int nh) { w = nw; h = nh; px = new Color[nw * nh]; }
		int Wrap(int i, int n) => wrapMode == TextureWrapMode.Repeat ? (i % n + n) % n : Math.Clamp(i, 0, n - 1);
		internal Color Px(int x, int y) => px[Wrap(y, h) * w + Wrap(x, w)];
		internal Color Bilinear(float u, float v) {
			float fx = u * w - 0.5f, fy = v * h - 0.5f;
			int x = (int)Math.Floor(fx), y = (int)Math.Floor(fy);
			float tx = fx - x;
			return Color.LerpUnclamped(Color.LerpUnclamped(Px(x, y), Px(x + 1, y), tx), Color.LerpUnclamped(Px(x, y + 1), Px(x + 1, y + 1), tx), fy - y);
		}
		protected internal override Object CloneObject() {
			Texture t = (Texture)base.CloneObject();
			t.px = (Color[])px.Clone();
			return t;
		}
	}

	public class Texture2D : Texture {
		public TextureFormat format { get; private set; }
		/// <summary>
		/// Always true in this stub; in Unity it is false for textures imported without read/write
		/// access.
		/// </summary>
		public bool isReadable => true;
		/// <summary>
		/// The mipChain argument is ignored here and no mipmaps exist, whereas Unity builds a mip
		/// chain when it is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true) { Alloc(width, height); format = textureFormat; }
		Color Q(Color c) {
			if (format == TextureFormat.RGBAFloat || format == TextureFormat.RGBAHalf) return c;
			if (format == TextureFormat.RGB24 || format == TextureFormat.RGB565) c.a = 1;
			return (Color32)c;
		}
		public Color GetPixel(int x, int y) => Px(x, y);
		public Color GetPixelBilinear(float u, float v) => Bilinear(u, v);
		public void SetPixel(int x, int y, Color c) {
			if (x >= 0 && y >= 0 && x < w && y < h) px[y * w + x] = Q(c);
		}
		public Color[] GetPixels() => (Color[])px.Clone();
		public Color[] GetPixels(int x, int y, int bw, int bh) {
			Color[] r = new Color[bw * bh];
			for (int i = 0; i < r.Length; i++) r[i] = Px(x + i % bw, y + i / bw);
			return r;
		}
		public void SetPixels(Color[] c) => SetPixels(0, 0, w, h, c);
		public void SetPixels(int x, int y, int bw, int bh, Color[] c) {
			if (x < 0 || y < 0 || x + bw > w || y + bh > h) throw new ArgumentException("Texture rectangle is out of bounds");
			if (c.Length < bw * bh) throw new ArgumentException("SetPixels: size of data to be filled was larger than array");
			for (int i = 0; i < bw * bh; i++) px[(y + i / bw) * w + x + i % bw] = Q(c[i]);
		}
		public Color32[] GetPixels32() => Array.ConvertAll(px, c => (Color32)c);
		public void SetPixels32(Color32[] c) => SetPixels(Array.ConvertAll(c, k => (Color)k));
		/// <summary>
		/// Does nothing in this stub, as SetPixel writes straight into the pixel array; in Unity,
		/// Apply uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
		// Unity 2018: reallocates, the old pixels are lost
		public bool Resize(int width, int height, TextureFormat? format = null, bool hasMipMap = true) {
			this.format = format ?? this.format;
			Alloc(width, height);
			return true;
		}
		public bool Reinitialize(int width, int height, TextureFormat? format = null, bool hasMipMap = true) => Resize(width, height, format);
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) {
			RenderTexture s = RenderTexture.active;
			if (s == null) return;
			for (int y = 0; y < (int)source.height; y++) {
				for (int x = 0; x < (int)source.width; x++) {
					int fx = (int)source.x + x, fy = (int)source.y + y;
					if (fx >= 0 && fy >= 0 && fx < s.w && fy < s.h) SetPixel(destX + x, destY + y, s.px[fy * s.w + fx]);
				}
			}
		}
		public bool LoadImage(byte[] data, bool markNonReadable = false) {
			ImageResult r;
			try {
				r = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			} catch (Exception) {
				return false;
			}
			format = data[0] == 0xFF ? TextureFormat.RGB24 : TextureFormat.ARGB32;
			Alloc(r.Width, r.Height);
			for (int i = 0; i < px.Length; i++) {
				int s = ((h - 1 - i / w) * w + i % w) * 4;
				px[i] = new Color32(r.Data[s], r.Data[s + 1], r.Data[s + 2], r.Data[s + 3]);
			}
			return true;
		}
		byte[] Encode(int quality) {
			byte[] b = new byte[w * h * 4];
			for (int i = 0; i < px.Length; i++) {
				Color32 c = px[(h - 1 - i / w) * w + i % w];
				b[i * 4] = c.r; b[i * 4 + 1] = c.g; b[i * 4 + 2] = c.b; b[i * 4 + 3] = c.a;
			}
			MemoryStream ms = new MemoryStream();
			var cc = StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha;
			if (quality == 0) new ImageWriter().WritePng(b, w, h, cc, ms); else new ImageWriter().WriteJpg(b, w, h, cc, ms, quality);
			return ms.ToArray();
		}
		public byte[] EncodeToPNG() => Encode(0);
		public byte[] EncodeToJPG(int quality = 75) => Encode(Mathf.Clamp(quality, 1, 100));
	}

	public class RenderTexture : Texture {
		static RenderTexture() { Host.Resetting += () => active = null; }
		public static RenderTexture active;
		public int depth;
		public RenderTextureFormat format;
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default) {
			Alloc(width, height);
			this.depth = depth;
			this.format = format;
			wrapMode = TextureWrapMode.Clamp;
		}
		/// <summary>
		/// Always allocates a new texture, and ReleaseTemporary does nothing; Unity reuses pooled
		/// temporary textures.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = 0) => new RenderTexture(width, height, depthBuffer, format);
		public static void ReleaseTemporary(RenderTexture temp) { }
		public bool Create() => true;
		public void Release() { }
	}

	public static class Graphics {
		public static void Blit(Texture source, RenderTexture dest) {
			// A null destination is skipped here, whereas Unity blits to the screen.
			if (dest == null) return;
			for (int i = 0; i < dest.px.Length; i++) dest.px[i] = source.Bilinear((i % dest.w + 0.5f) / dest.w, (i / dest.w + 0.5f) / dest.h);
		}
	}
}

namespace UnityEngine.Rendering {
	public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
}
