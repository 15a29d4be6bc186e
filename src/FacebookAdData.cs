/*
 * Holds one ad's readiness, close flag, result and pending callback.
 */
using System;
using UnityEngine.Advertisements;

public class FacebookAdData {
	public bool isReady;
	public bool didClose;
	public ShowResult result;
	public Action<ShowResult> callback;
}
