using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The game's analytics. logEvent gathers events and CommitLogTransaction sends them together, each as a log line
/// "event NAME {key=value, ...}". Counts are sent as ranges (ToRange) so each value falls in one of a few buckets.
/// The counters are this session's totals; the session (GetInstance) reports them when the app goes to the background
/// or quits, and keeps the player's total time in the game.
/// </summary>
public static class StatsTracking
{
	// Runs started, and gems, bucks and spins collected, this session.
	public static int sessionCount;
	public static int gemCount;
	public static int buckCount;
	public static int spinCount;

	// Bucket bottoms, ascending.
	public static readonly int[] rangesInTens = Steps(10, 10);
	public static readonly int[] rangesInFiveHun = Steps(500, 20);
	public static readonly int[] rangesInThousands = Steps(1000, 10);
	public static readonly int[] rangesExponentialish = { 100, 250, 500, 1000, 2500, 5000, 10000, 25000, 50000, 100000, 250000, 500000, 1000000 };

	private static List<string> pendingEvents = new List<string>();
	private static Session session;

	public static Session GetInstance
	{
		get
		{
			if (session == null) {
				GameObject go = new GameObject("StatsTrackingSession");
				Object.DontDestroyOnLoad(go);
				session = go.AddComponent<Session>();
			}
			return session;
		}
	}

	public static void logEvent(string name)
	{
		AddEvent(name, null, null);
	}

	public static void logEvent(string name, string key, string value)
	{
		AddEvent(name, new string[] { key }, new string[] { value });
	}

	public static void logEvent(string name, string[] keys, string[] values)
	{
		AddEvent(name, keys, values);
	}

	public static void logEvent(string name, Dictionary<string, string> parameters)
	{
		if (parameters == null) {
			AddEvent(name, null, null);
			return;
		}
		AddEvent(name, new List<string>(parameters.Keys).ToArray(), new List<string>(parameters.Values).ToArray());
	}

	/// <summary>
	/// Sends the events gathered since the last commit.
	/// </summary>
	public static void CommitLogTransaction()
	{
		// The session is made by the first commit at the latest, so the time and counters it reports reach the analytics.
		if (session == null) {
			session = GetInstance;
		}
		foreach (string line in pendingEvents) {
			Debug.Log(line);
		}
		pendingEvents.Clear();
	}

	public static void GameOverStats(int distance, int rings, int bucksCollected, int spinsCollected, string productName)
	{
		logEvent("Game Over",
			new string[] { "Distance", "Gems", "Bucks", "Spins", "Game Mode" },
			new string[] { ToRange(distance, rangesInFiveHun), ToRange(rings, rangesExponentialish), ToRange(bucksCollected, rangesInTens), spinsCollected.ToString(), productName });
		CommitLogTransaction();
	}

	/// <summary>
	/// The bucket that value falls in, e.g. 1234 in rangesInFiveHun gives "1000-1499"; past the last bottom "10000+",
	/// under the first (when it is above 0) "0-99".
	/// </summary>
	public static string ToRange(int value, int[] ranges)
	{
		int index = RangeIndex(value, ranges);
		if (index < 0) {
			return ranges.Length > 0 && ranges[0] > 0 ? "0-" + (ranges[0] - 1) : value.ToString();
		}
		if (index == ranges.Length - 1) {
			return ranges[index] + "+";
		}
		return ranges[index] + "-" + (ranges[index + 1] - 1);
	}

	/// <summary>
	/// The bottom of the bucket that value falls in; 0 under the first bucket.
	/// </summary>
	public static int ToNumericRangeBottom(int value, int[] ranges)
	{
		int index = RangeIndex(value, ranges);
		return index < 0 ? 0 : ranges[index];
	}

	private static int RangeIndex(int value, int[] ranges)
	{
		int index = -1;
		for (int i = 0; i < ranges.Length && ranges[i] <= value; i++) {
			index = i;
		}
		return index;
	}

	private static int[] Steps(int step, int count)
	{
		int[] steps = new int[count + 1];
		for (int i = 0; i <= count; i++) {
			steps[i] = i * step;
		}
		return steps;
	}

	private static void AddEvent(string name, string[] keys, string[] values)
	{
		StringBuilder line = new StringBuilder("event ").Append(name);
		if (keys != null && keys.Length > 0) {
			line.Append(" {");
			for (int i = 0; i < keys.Length; i++) {
				if (i > 0) {
					line.Append(", ");
				}
				line.Append(keys[i]).Append('=').Append(values != null && i < values.Length ? values[i] : "");
			}
			line.Append('}');
		}
		pendingEvents.Add(line.ToString());
	}

	/// <summary>
	/// The analytics session: it counts the time spent in the game (banked in KeychainPrefs while the app is in the
	/// background or closed) and reports the session's counters when the app leaves the foreground.
	/// </summary>
	public class Session : MonoBehaviour
	{
		private const string TOTAL_TIME_KEY = "StatsTotalSessionTime";

		// Time is counted from the start of the app, even if the session object is made later.
		private float countingSince = 0f;
		private bool counting = true;

		/// <summary>
		/// The player's total time in the game so far, in whole minutes.
		/// </summary>
		public string GetTotalSessionToDate()
		{
			return ((int)(TotalSeconds() / 60f)).ToString();
		}

		void OnApplicationPause(bool pause)
		{
			if (pause) {
				EndStretch();
			} else if (!counting) {
				countingSince = Time.realtimeSinceStartup;
				counting = true;
			}
		}

		void OnApplicationQuit()
		{
			EndStretch();
		}

		private float TotalSeconds()
		{
			return KeychainPrefs.GetFloat(TOTAL_TIME_KEY) + (counting ? Time.realtimeSinceStartup - countingSince : 0f);
		}

		private void EndStretch()
		{
			if (!counting) {
				return;
			}
			KeychainPrefs.SetFloat(TOTAL_TIME_KEY, TotalSeconds());
			counting = false;

			if (sessionCount > 0 || gemCount > 0 || buckCount > 0 || spinCount > 0) {
				logEvent("Session",
					new string[] { "Runs", "Gems", "Bucks", "Spins", "TotalSessionTime" },
					new string[] { sessionCount.ToString(), gemCount.ToString(), buckCount.ToString(), spinCount.ToString(), GetTotalSessionToDate() });
				sessionCount = gemCount = buckCount = spinCount = 0;
			}
			CommitLogTransaction();
		}
	}
}
