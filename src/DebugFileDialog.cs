public static class DebugFileDialog {
	public enum OpenDialogType {
		Image,
		Video
	}

	// the picked file's path, or string.Empty when none (always outside the editor)
	public static string OpenDialog(OpenDialogType type) {
#if UNITY_EDITOR
		return UnityEditor.EditorUtility.OpenFilePanel("Open " + type, "", type == OpenDialogType.Image ? "png,jpg" : "mp4,mov");
#else
		return string.Empty;
#endif
	}
}
