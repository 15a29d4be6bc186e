/// <summary>
/// Names the app flows that ask AdManager for an ad before continuing.
/// </summary>
public enum AdFlow {
	Change,
	Create,
	Quest,
	BuySlime,
	Guess
}
