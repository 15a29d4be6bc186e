// Stand-in for the Unity engine (UnityEngine): Color, Color32, ColorUtility.
using System;

namespace UnityEngine {
	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1, 1, 1);
		public static Color black => new Color(0, 0, 0);
		public static Color clear => new Color(0, 0, 0, 0);
		public static Color red => new Color(1, 0, 0);
		public static Color green => new Color(0, 1, 0);
		public static Color blue => new Color(0, 0, 1);
		public static Color yellow => new Color(1, 0.92156863f, 0.015686275f);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f);
		public static Color grey => gray;
		public static Color cyan => new Color(0, 1, 1);
		public static Color magenta => new Color(1, 0, 1);
		public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;
		public static Color Lerp(Color a, Color b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
		public static Color LerpUnclamped(Color a, Color b, float t) => a + (b - a) * t;
		public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
		public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
		public static Color operator *(Color a, float d) => new Color(a.r * d, a.g * d, a.b * d, a.a * d);
		public static Color operator *(float d, Color a) => a * d;
		public static Color operator /(Color a, float d) => new Color(a.r / d, a.g / d, a.b / d, a.a / d);
		public static bool operator ==(Color a, Color b) => (Vector4)a == (Vector4)b;
		public static bool operator !=(Color a, Color b) => !(a == b);
		public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
		public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);
		public static void RGBToHSV(Color c, out float H, out float S, out float V) {
			if (c.b > c.g && c.b > c.r) {
				HSV(4, c.b, c.r, c.g, out H, out S, out V);
			} else if (c.g > c.r) {
				HSV(2, c.g, c.b, c.r, out H, out S, out V);
			} else {
				HSV(0, c.r, c.g, c.b, out H, out S, out V);
			}
		}
		static void HSV(float offset, float dominant, float c1, float c2, out float H, out float S, out float V) {
			V = dominant;
			H = S = 0;
			if (V != 0) {
				float diff = V - (c1 > c2 ? c2 : c1);
				if (diff != 0) {
					S = diff / V;
					H = offset + (c1 - c2) / diff;
				} else {
					H = offset + (c1 - c2);
				}
				H /= 6;
				if (H < 0) H += 1;
			}
		}
		public static Color HSVToRGB(float H, float S, float V) => HSVToRGB(H, S, V, true);
		public static Color HSVToRGB(float H, float S, float V, bool hdr) {
			if (S == 0) return new Color(V, V, V);
			if (V == 0) return black;
			float h = H * 6f;
			int i = (int)Math.Floor(h);
			float t = h - i, p = V * (1 - S), q = V * (1 - S * t), u = V * (1 - S * (1 - t));
			Color c = i switch {
				0 or 6 => new Color(V, u, p),
				1 => new Color(q, V, p),
				2 => new Color(p, V, u),
				3 => new Color(p, q, V),
				4 => new Color(u, p, V),
				5 or -1 => new Color(V, p, q),
				_ => black
			};
			return hdr ? c : new Color(Mathf.Clamp01(c.r), Mathf.Clamp01(c.g), Mathf.Clamp01(c.b));
		}
		public override bool Equals(object o) => o is Color c && r == c.r && g == c.g && b == c.b && a == c.a;
		public override int GetHashCode() => HashCode.Combine(r, g, b, a);
		public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
	}

	public struct Color32 {
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		static byte B(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
		public static implicit operator Color32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
	}

	public static class ColorUtility {
		public static string ToHtmlStringRGB(Color c) => ToHtmlStringRGBA(c).Substring(0, 6);
		public static string ToHtmlStringRGBA(Color c) {
			Color32 k = c;
			return $"{k.r:X2}{k.g:X2}{k.b:X2}{k.a:X2}";
		}
		public static bool TryParseHtmlString(string s, out Color color) {
			color = default;
			// Only '#' hex forms parse here; Unity also accepts colour names such as red or blue,
			// which fail in this stub.
			if (s == null || !s.StartsWith("#")) return false;
			s = s.Substring(1);
			if (s.Length == 3 || s.Length == 4) s = string.Concat(Array.ConvertAll(s.ToCharArray(), ch => ch + "" + ch));
			if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out uint v)) return false;
			if (s.Length == 6) v = v << 8 | 0xFF;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}
	}
}
