/// <summary>
/// A Facebook user as the friends' leaderboard and the track markers name them.
/// </summary>
public class FBPlayer
{
	public string name;

	public FBPlayer(string name)
	{
		this.name = name;
	}
}
