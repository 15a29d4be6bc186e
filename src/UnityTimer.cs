/*
 * Times intervals in real seconds from Time.realtimeSinceStartup, keeping both a fixed start and a
 * moving mark for lap-style reads.
 */
using UnityEngine;

public class UnityTimer {
	private float start;
	private float now;
	private float lastDuration;

	public UnityTimer(){
		Reset();
	}

	public static UnityTimer Start(){
		return new UnityTimer();
	}
	
	// returns total duration
	public float Reset() {
		float total = Total;
		start = now = Time.realtimeSinceStartup;
		lastDuration = 0f;
		return total;
	}

	public float Duration {
		get {
			// Each read moves the mark forward, so it returns the time since the previous read,
			// Reset or InitDuration; Last repeats that value without moving the mark.
			lastDuration = Time.realtimeSinceStartup - now;
			now = lastDuration + now;
			return lastDuration;
		}
	}
	public void InitDuration(){
		now = Time.realtimeSinceStartup;
 	}
	public float Last {
		get {
			return lastDuration;
		}
	}
	public float Total {
		get {
			return Time.realtimeSinceStartup - start;
		}
	}
}
