using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;

/// <summary>
/// The platform leaderboards (Game Center through Unity's Social API): their IDs, the sign-in, and
/// the friends' distances that a run passes, for the track markers. Without a signed-in user there
/// are no friends' distances.
/// </summary>
public class LeaderboardManager : MonoBehaviour
{
	public static string scoreLeaderboardID = "streaker.score";
	public static string coinLeaderboardID = "streaker.coins";
	public static string distanceLeaderboardID = "streaker.distance";

	public static LeaderboardManager instance;

	// The friends' best distances, lowest first, and how many of them this run has passed.
	private List<KeyValuePair<string, long>> friendDistances = new List<KeyValuePair<string, long>>();
	private int passedFriends = 0;
	private float lastDistance = 0f;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		InitLeaderboard();
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Signs in if needed, then loads the friends' distances.
	/// </summary>
	public void InitLeaderboard()
	{
		if (Social.localUser.authenticated)
		{
			LoadFriendDistances();
			return;
		}

		Social.localUser.Authenticate(success => {
			if (success)
			{
				LoadFriendDistances();
			}
			else
			{
				UtilScript.Log("[LeaderboardManager] Game Center / GameCircle sign-in failed, no friends' scores for the leaderboard");
			}
		});
	}

	void LoadFriendDistances()
	{
		Social.localUser.LoadFriends(friendsLoaded => {
			if (!friendsLoaded)
			{
				UtilScript.Log("[LeaderboardManager] Could not load the friends list");
				return;
			}

			Dictionary<string, string> friendNames = new Dictionary<string, string>();
			foreach (IUserProfile friend in Social.localUser.friends)
			{
				friendNames[friend.id] = friend.userName;
			}

			Social.LoadScores(distanceLeaderboardID, scores => {
				List<KeyValuePair<string, long>> distances = new List<KeyValuePair<string, long>>();
				string name;
				foreach (IScore score in scores)
				{
					if (friendNames.TryGetValue(score.userID, out name))
					{
						distances.Add(new KeyValuePair<string, long>(name, score.value));
					}
				}
				distances.Sort((a, b) => a.Value.CompareTo(b.Value));
				friendDistances = distances;
				passedFriends = 0;
				UtilScript.Log("[LeaderboardManager] Loaded " + distances.Count + " friends' distances");
			});
		});
	}

	/// <summary>
	/// The name of a friend whose distance the run has just passed (the farthest one when several
	/// were passed since the last check), each once per run; null when none. A smaller distance than
	/// the last check means a new run.
	/// </summary>
	public string CheckForFriendsScore(float distance)
	{
		if (distance < lastDistance)
		{
			passedFriends = 0;
		}
		lastDistance = distance;

		int passed = passedFriends;
		while (passed < friendDistances.Count && distance > friendDistances[passed].Value)
		{
			passed++;
		}
		if (passed == passedFriends)
		{
			return null;
		}

		passedFriends = passed;
		return friendDistances[passed - 1].Key;
	}
}
