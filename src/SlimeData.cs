using System;
using UnityEngine;

/// <summary>
/// One slime as saved with JsonUtility: look, physics, decorations and sounds.
/// </summary>
[Serializable]
public class SlimeData {
	public string name;
	public string uuid;
	public string label;
	// Resources path; a saved slime may have a PNG beside its JSON instead.
	public string texture;
	public Color color;
	public bool hasColor;

	public float tightnessFactor = 1f;
	public float physicsSpeed = 0.5f;
	public float relativeMovementConstraint = 0.03f;
	public bool isFixedDuringSwipe;
	public float fingerPressStrength = 1f;
	public float refractionLevel = 1f;

	// Decorations: Resources texture paths and colours (one material each), how many and how big.
	public string[] childTextures;
	public Color[] childColors;
	public int childCount;
	public float childScale = 1f;

	// Clip names under Resources/Audio; empty keeps the current clip.
	public string audioStart;
	public string audioMove;
	public string audioStop;
	public float audioPitch = 1f;

	public void ApplyChildren(Slimer slimer) {
		int n = childColors == null ? 0 : childColors.Length;
		slimer.childMaterials = new Material[n];
		for (int i = 0; i < n; i++) {
			Material m = new Material(Shader.Find("Unlit/Transparent"));
			if (childTextures != null && childTextures.Length > 0) {
				m.mainTexture = Resources.Load<Texture2D>(childTextures[Mathf.Min(i, childTextures.Length - 1)]);
			}
			m.color = childColors[i];
			slimer.childMaterials[i] = m;
		}
		slimer.childCount = childCount;
		slimer.childScale = childScale;
	}

	public void ApplyAudio(Slimer slimer) {
		SetAudio(slimer.audioSlimeStart, audioStart);
		SetAudio(slimer.audioSlimeMove, audioMove);
		SetAudio(slimer.audioSlimeStop, audioStop);
	}

	void SetAudio(AudioSource source, string clip) {
		if (!string.IsNullOrEmpty(clip)) {
			source.clip = Resources.Load<AudioClip>("Audio/" + clip);
		}
		source.pitch = audioPitch;
	}
}
