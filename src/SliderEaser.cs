/*
 * Set either jumps the Slider straight to the value or starts easing toward it. While easing,
 * Update lerps toward the target every frame, then snaps and stops once it is within 0.001.
 */
using UnityEngine;
using UnityEngine.UI;

// Moves the Slider on the same object toward a target value.
public class SliderEaser : MonoBehaviour {
	public float easeRate = 0.1f;

	private float target;
	private bool easing;

	public void Set(float value, bool ease) {
		target = value;
		easing = ease;
		if (!ease) {
			GetComponent<Slider>().value = value;
		}
	}

	void Update() {
		if (!easing) {
			return;
		}
		var slider = GetComponent<Slider>();
		slider.value = Mathf.Lerp(slider.value, target, GameUtils.LerpTimeFactor(easeRate));
		if (Mathf.Abs(slider.value - target) < 0.001f) {
			slider.value = target;
			easing = false;
		}
	}
}
