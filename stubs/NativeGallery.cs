// Stand-in for the Native Gallery plug-in (Tastybits.NativeGallery): device stand-in answering with the picture the host says was picked.
using System;
using System.IO;
using UnityEngine;

namespace Tastybits.NativeGallery {
	public enum ImageOrientation { UNKNOWN, UP, DOWN, LEFT, RIGHT }

	public class NativeGalleryController : MonoBehaviour {
		public static NativeGalleryController instance;
		public static string PickedFile;
		public bool isVideoAllowed;

		static NativeGalleryController() {
			Host.Resetting += () => PickedFile = null;
		}

		void Awake() {
			instance = this;
		}

		// Decodes the picked file now and answers on a later frame; no pick or no picture answers null. A pick serves one open.
		public static void OpenGallery(Action<Texture2D, WWW, ImageOrientation> callback) {
			Texture2D tex = null;
			if (PickedFile != null && File.Exists(PickedFile)) {
				tex = new Texture2D(2, 2);
				if (!tex.LoadImage(File.ReadAllBytes(PickedFile))) tex = null;
			}
			PickedFile = null;
			Host.Invoke(0, () => callback(tex, null, tex == null ? ImageOrientation.UNKNOWN : ImageOrientation.UP));
		}
	}
}
