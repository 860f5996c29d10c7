using UnityEngine;
using System.Collections;

/// <summary>
/// The game's side of Yerdy: it logs the features the player uses and the progress milestones they reach, and shows
/// Yerdy's pull message (a message the game asks for at a quiet moment) when Yerdy has one.
/// </summary>
public class YerdyHandler : SelfMadeSingleton<YerdyHandler>
{
	// How a progress value is cut into milestones: SimpleProg every step to 10, every 10 to 100, then every 100;
	// Exponential2 at each power of two.
	public enum ProgressionRangeType
	{
		SimpleProg,
		Exponential2
	}

	private const string PULL_MESSAGE_PLACEMENT = "pull";
	private const string PROGRESSION_KEY_PREFIX = "YerdyProgression_";

	public void LogFeature(string feature)
	{
		Debug.Log("Yerdy feature: " + feature);
	}

	/// <summary>
	/// Logs the milestone that value has reached in category, once: a milestone already logged is not logged again.
	/// </summary>
	public void LogProgression(string category, int value, ProgressionRangeType rangeType)
	{
		int milestone = Milestone(value, rangeType);
		string key = PROGRESSION_KEY_PREFIX + category;
		if (milestone <= 0 || milestone <= PlayerPrefs.GetInt(key, 0)) {
			return;
		}
		PlayerPrefs.SetInt(key, milestone);
		Debug.Log("Yerdy progression: " + category + " reached " + milestone);
	}

	public bool ShouldRunPullMessaging()
	{
		return Yerdy.IsMessageAvailable(PULL_MESSAGE_PLACEMENT);
	}

	/// <summary>
	/// Shows the pull message if Yerdy has one, and ends after a frame.
	/// </summary>
	public IEnumerator RunPullMessaging()
	{
		if (Yerdy.IsMessageAvailable(PULL_MESSAGE_PLACEMENT)) {
			Yerdy.ShowMessage(PULL_MESSAGE_PLACEMENT);
		}
		yield return null;
	}

	private static int Milestone(int value, ProgressionRangeType rangeType)
	{
		if (value <= 0) {
			return 0;
		}
		if (rangeType == ProgressionRangeType.Exponential2) {
			int power = 1;
			while (power <= value / 2) {
				power *= 2;
			}
			return power;
		}
		if (value <= 10) {
			return value;
		}
		if (value <= 100) {
			return value / 10 * 10;
		}
		return value / 100 * 100;
	}
}
