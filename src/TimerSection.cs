/// <summary>
/// Two values, createTime and challengeTime, that select a timer section.
/// </summary>
public enum TimerSection {
	createTime,
	challengeTime
}
