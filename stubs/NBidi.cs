// Stand-in for the NBidi library (NBidi): logical to visual order by reversing right-to-left runs.
namespace NBidi {
	public static class NBidi {
		static bool IsRtl(char c) {
			return c >= '\u0590' && c <= '\u08FF' || c >= '\uFB1D' && c <= '\uFEFC';
		}

		// Reverses each run of Hebrew/Arabic letters, with the spaces between them; the rest stays.
		public static string LogicalToVisual(string text) {
			if (text == null) return null;
			char[] c = text.ToCharArray();
			for (int i = 0; i < c.Length; ) {
				if (!IsRtl(c[i])) {
					i++;
					continue;
				}
				int end = i + 1;
				for (int j = end; j < c.Length && (c[j] == ' ' || IsRtl(c[j])); j++) {
					if (IsRtl(c[j])) end = j + 1;
				}
				System.Array.Reverse(c, i, end - i);
				i = end;
			}
			return new string(c);
		}
	}
}
