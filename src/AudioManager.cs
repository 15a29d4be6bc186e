/*
 * Plays named sound clips, each set up in the inspector with its own volume, through a fixed pool
 * of eight AudioSources created in Awake. Awake also builds the name lookup and throws on a second
 * instance or a repeated clip name. Play then uses the first idle source, and when all eight are
 * busy it drops the sound with a warning.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ManagedAudioClip {
    public string name;
    public AudioClip clip;
    [Range(0f, 1f)]
    public float volume = 1f;
};

public class AudioManager: MonoBehaviour {
    /// <summary>
    /// Caps overlapping sounds at eight; a ninth sound at the same time is dropped.
    /// </summary>
    private const int MAX_AUDIO_SOURCES = 8;
    public List<ManagedAudioClip> clips;
    private Dictionary<string, ManagedAudioClip> nameToClip;
    private List<AudioSource> sources;

    private static AudioManager instance;
    public static AudioManager Instance { get { return instance; } }

    /// <summary>
    /// Stays false if Awake throws partway, and Play throws while it is false.
    /// </summary>
    private bool isReady;

    void Awake() {
        if (instance != null) {
            throw new System.Exception("Duplicate AudioSrc Objects");
        }
        instance = this;
        isReady = false;
        sources = new List<AudioSource>();
        for (int i = 0; i < MAX_AUDIO_SOURCES; ++i) {
            sources.Add(this.gameObject.AddComponent<AudioSource>());
        }
        nameToClip = new Dictionary<string, ManagedAudioClip>();
        foreach (ManagedAudioClip clip in clips) {
            if (nameToClip.ContainsKey(clip.name)) {
                throw new System.ArgumentException("Duplicate clip name: " + clip.name);
            }
            nameToClip[clip.name] = clip;
        }
        isReady = true;
    }

    public void PlayBtnClick() {
        this.Play("BtnClick");
    }

    public void PlayElementSelect() {
        this.Play("ElemSelect");
    }

    public void Play(string name) {
        if (!isReady) {
            throw new System.ArgumentException("AudioManager not ready");
        }
        if (!nameToClip.ContainsKey(name)) {
            Debug.LogWarning("Missing audio clip name: " + name);
            return;
        }
        // Busy sources are never interrupted; a missing name only logs a warning, unlike the
        // not-ready case, which throws.
        foreach (AudioSource source in sources) {
            if (source.isPlaying) {
                continue;
            }
            source.clip = nameToClip[name].clip;
            source.volume = nameToClip[name].volume;
            source.Play();
            return;
        }
        Debug.LogWarning("No available sources to play audio clip: " + name);
    }
}
