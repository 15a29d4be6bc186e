// Stand-in for the Unity engine (UnityEngine) WWW: reads file URLs ("file:" in any case) at once.
using System;
using System.IO;
using System.Text;

namespace UnityEngine {
	public class WWW : CustomYieldInstruction, IDisposable {
		public string url, error;
		public byte[] bytes = new byte[0];
		Texture2D decoded;

		public WWW(string url) {
			this.url = url;
			string path = null;
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = url.Substring(7);
			else if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) path = url.Substring(5);
			if (path == null) {
				// Any other scheme fails here; Unity's WWW downloads http and https URLs.
				error = "Cannot resolve destination host";
				return;
			}
			try {
				bytes = File.ReadAllBytes(path);
			} catch (Exception e) {
				error = e.Message;
			}
		}

		public bool isDone { get { return true; } }
		public float progress { get { return 1; } }
		public int bytesDownloaded { get { return bytes.Length; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public override bool keepWaiting { get { return false; } }

		public Texture2D texture {
			get {
				if (decoded == null && bytes.Length > 0) {
					Texture2D t = new Texture2D(2, 2);
					if (t.LoadImage(bytes)) decoded = t;
				}
				return decoded;
			}
		}

		public void Dispose() {
		}
	}
}
