using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The friends' scores of SocialManager's Facebook session and the player's own best: the list the
/// friends' leaderboard shows, the score report at game over and the friends' markers of a run.
/// </summary>
public class FBScoreManager
{
	private const string BEST_SCORE_KEY = "FBBestScore";
	private const string PLAYER_NAME = "You";

	private SocialManager socialManager;

	// The friends' scores come with a Facebook login; without one (this build has no Facebook
	// sign-in) there are none.
	private List<FBScore> friendScores = new List<FBScore>();

	public FBScoreManager(SocialManager socialManager)
	{
		this.socialManager = socialManager;
	}

	/// <summary>
	/// The best score reported so far, kept on the device; 0 before the first report.
	/// </summary>
	public long BestScore
	{
		get
		{
			long best;
			return long.TryParse(KeychainPrefs.GetString(BEST_SCORE_KEY), out best) ? best : 0;
		}
	}

	/// <summary>
	/// The friends' scores and the player's own as "You" with the given score, highest first;
	/// friends without a score come last.
	/// </summary>
	public List<FBScore> BuildPresentableScoreList(long runScore)
	{
		List<FBScore> scores = new List<FBScore>(friendScores);
		scores.Add(new FBScore(new FBPlayer(PLAYER_NAME), runScore));
		return scores.OrderByDescending(s => s.score.HasValue ? s.score.Value : long.MinValue).ToList();
	}

	/// <summary>
	/// Keeps a new best on the device. True only when the score is a new best and a Facebook session
	/// is open, so the leaderboard opens with it; not connected, it is false.
	/// </summary>
	public bool ReportScore(long score)
	{
		bool newBest = score > BestScore;
		if (newBest)
		{
			KeychainPrefs.SetString(BEST_SCORE_KEY, score.ToString());
		}

		if (!socialManager.IsConnectedToFB())
		{
			UtilScript.Log("[FBScoreManager] Not connected to Facebook, score " + score + " kept on the device (best " + BestScore + ")");
			return false;
		}
		return newBest;
	}

	public FBTombstoneTracker BuildTombstoneTracker()
	{
		return new FBTombstoneTracker(friendScores);
	}
}
