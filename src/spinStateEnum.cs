/// <summary>
/// The phases a spinning Reel goes through, in order: it speeds up, slows down to an idle turn, waits
/// for its stop symbol to come round, slows to a stop on it and bounces back onto it.
/// </summary>
public enum spinStateEnum
{
	SPEEDUP,
	SLOWDOWN,
	IDLEING,
	LASTSPIN,
	BOUNCE
}
