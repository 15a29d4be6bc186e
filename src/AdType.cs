/// <summary>
/// The two ad formats; each network maps them to its own placement.
/// </summary>
public enum AdType {
	Interstitial,
	Rewarded
}
