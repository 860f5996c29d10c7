using System.Collections.Generic;

/// <summary>
/// Follows a run's score past the friends' scores: each friend's marker is due once, when the
/// score first goes above theirs. Built fresh for every run.
/// </summary>
public class FBTombstoneTracker
{
	// Friends not yet passed, lowest score first.
	private List<FBScore> ahead = new List<FBScore>();

	public FBTombstoneTracker(List<FBScore> friendScores)
	{
		foreach (FBScore friendScore in friendScores)
		{
			if (friendScore.score.HasValue)
			{
				ahead.Add(friendScore);
			}
		}
		ahead.Sort((a, b) => a.score.Value.CompareTo(b.score.Value));
	}

	/// <summary>
	/// True once the score has passed a friend not reported yet; friendName is then that friend,
	/// or the best of them when several were passed since the last check (the others are skipped).
	/// </summary>
	public bool CheckTombstone(long score, out string friendName)
	{
		friendName = null;

		int passed = 0;
		while (passed < ahead.Count && score > ahead[passed].score.Value)
		{
			passed++;
		}
		if (passed == 0)
		{
			return false;
		}

		friendName = ahead[passed - 1].player.name;
		ahead.RemoveRange(0, passed);
		return true;
	}
}
