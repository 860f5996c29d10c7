/// <summary>
/// Where a game-over ad stands: still running, shown, failed to show, or done with.
/// </summary>
public enum AdStatus
{
	Running,
	Success,
	Failed,
	Complete
}
