/*
 * What every ad network provides: a name, readiness per AdType, and showing.
 */
using System;
using UnityEngine.Advertisements;

public interface IAdNetwork {
	string GetName();
	bool IsReady(AdType type);
	void Show(AdType type, Action<ShowResult> callback);
}
