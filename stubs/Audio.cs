// Stand-in for the Unity engine (UnityEngine) audio: AudioClip read from WAV, AudioSource playing in game time (no sound).
using System;
using System.Text;

namespace UnityEngine {
	public class AudioClip : Object {
		public int samples, frequency, channels;

		public float length {
			get { return frequency == 0 ? 0 : (float)samples / frequency; }
		}

		// Reads the RIFF/WAVE header: format from "fmt ", sample count from the size of "data".
		internal static AudioClip FromWav(byte[] data, string name) {
			AudioClip clip = new AudioClip { name = name };
			int blockAlign = 1;
			for (int i = 12, size; i + 8 <= data.Length; i += 8 + size + (size & 1)) {
				string id = Encoding.ASCII.GetString(data, i, 4);
				size = BitConverter.ToInt32(data, i + 4);
				if (id == "fmt ") {
					clip.channels = BitConverter.ToInt16(data, i + 10);
					clip.frequency = BitConverter.ToInt32(data, i + 12);
					blockAlign = Math.Max(1, (int)BitConverter.ToInt16(data, i + 20));
				} else if (id == "data") {
					clip.samples = Math.Min(size, data.Length - i - 8) / blockAlign;
				}
			}
			return clip;
		}
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1, pitch = 1;
		public bool loop, mute, playOnAwake = true;
		float started = -1, oneShotEnd = -1;

		float Played {
			get { return (Time.time - started) * Mathf.Abs(pitch); }
		}

		public bool isPlaying {
			get { return started >= 0 && clip != null && (loop || Played < clip.length) || Time.time < oneShotEnd; }
		}

		public float time {
			get {
				if (started < 0 || clip == null || clip.length == 0) return 0;
				return loop ? Played % clip.length : Mathf.Min(Played, clip.length);
			}
		}

		void OnEnable() {
			if (playOnAwake && clip != null) Play();
		}

		public void Play() {
			started = Time.time;
		}

		public void Stop() {
			started = -1;
			oneShotEnd = -1;
		}

		public void Pause() {
			// Pause is a full Stop here: time drops to 0 and Play starts over, whereas Unity keeps
			// the playback position.
			Stop();
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1) {
			if (clip != null) oneShotEnd = Mathf.Max(oneShotEnd, Time.time + clip.length / Mathf.Abs(pitch));
		}
	}
}
