using UnityEngine;

// For animations and fields only //
public class AnimationUtils: MonoBehaviour {
    // For animation only //
    public AudioSource[] audioSources;

    // For animation only //
    private void Disable() {
        this.gameObject.SetActive(false);
    }

    // For animation only //
    private void PlayAudio(int id) {
        // Out of range ids and missing sources are ignored. A source that is already playing is
        // not restarted.
        if (audioSources.Length > id && audioSources[id] != null && !audioSources[id].isPlaying) {
            audioSources[id].Play();
        }
    }
}
