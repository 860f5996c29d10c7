/// <summary>
/// Whether a Reel is turning or has settled on its stop symbol; a new reel starts FINISHED.
/// </summary>
public enum ReelState
{
	FINISHED,
	SPINNING
}
