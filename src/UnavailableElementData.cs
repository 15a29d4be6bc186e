/*
 * Holds plain public fields for a button object, its lock timings and two flags, with no logic.
 */
using UnityEngine;

public class UnavailableElementData {
	public int lockMinutes;
	public GameObject buttonObj;
	public string elementType;
	public int secondsLeft;
	public bool isAvailable;
	public bool isEnabled;
}
