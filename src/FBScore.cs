/// <summary>
/// One row of the friends' leaderboard: a player and their score, null when they have none.
/// </summary>
public class FBScore
{
	public FBPlayer player;
	public long? score;

	public FBScore(FBPlayer player, long? score)
	{
		this.player = player;
		this.score = score;
	}
}
