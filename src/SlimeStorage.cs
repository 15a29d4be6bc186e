using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Built-in slimes come from Resources/Data/Slimes, saved ones are files under persistentDataPath/Slimes.
/// </summary>
public static class SlimeStorage {
	public static string Folder {
		get {
			return Path.Combine(Application.persistentDataPath, "Slimes");
		}
	}

	static string JsonPath(string name) {
		return Path.Combine(Folder, name + ".json");
	}

	static string PngPath(string name) {
		return Path.Combine(Folder, name + ".png");
	}

	public static bool IsSaved(string name) {
		return File.Exists(JsonPath(name));
	}

	public static SlimeData GetSlimeData(string name) {
		if (IsSaved(name)) {
			return JsonUtility.FromJson<SlimeData>(File.ReadAllText(JsonPath(name)));
		}
		TextAsset asset = Resources.Load<TextAsset>("Data/Slimes/" + name);
		return asset == null ? null : JsonUtility.FromJson<SlimeData>(asset.text);
	}

	/// The saved PNG of a saved slime, else its Resources texture.
	public static Texture2D LoadTexture(SlimeData data) {
		string png = PngPath(data.name);
		if (File.Exists(png)) {
			Texture2D tx = new Texture2D(2, 2);
			tx.LoadImage(File.ReadAllBytes(png));
			return tx;
		}
		return Resources.Load<Texture2D>(data.texture);
	}

	public static void Save(SlimeData data, Texture2D png) {
		Directory.CreateDirectory(Folder);
		File.WriteAllText(JsonPath(data.name), JsonUtility.ToJson(data, true));
		if (png != null) {
			File.WriteAllBytes(PngPath(data.name), png.EncodeToPNG());
		}
	}

	public static void Delete(string name) {
		File.Delete(JsonPath(name));
		File.Delete(PngPath(name));
	}

	/// Saved slimes in name order (quest slimes, prefixed with their level, stay in level order).
	public static List<SlimeData> LoadAll() {
		List<SlimeData> res = new List<SlimeData>();
		foreach (string file in GameUtils.GetFileList(Folder, new string[] { "json" })) {
			res.Add(GetSlimeData(Path.GetFileNameWithoutExtension(file)));
		}
		return res;
	}
}
