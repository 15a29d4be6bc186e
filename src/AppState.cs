/// <summary>
/// The screens Slimer's one-step state history moves between; Fun is the home screen.
/// </summary>
public enum AppState {
	Fun,
	Area,
	CreateSlime
}
