using UnityEngine;

/// <summary>
/// One achievement, loaded from Resources/Achievements. AchievementsManager keeps its progress in
/// KeychainPrefs: the event count under code + ".c", the percent done (0 to 100) under code.
/// Achievements sort by displayOrder.
/// </summary>
public class Achievement : MonoBehaviour, System.IComparable<Achievement>
{
	public string code;
	public string AmazonCode;
	public string achievementName;
	public string newDesc;
	public int displayOrder;
	public int targetEventCount = 1;
	public StoreItem rewardItem;

	/// <summary>
	/// True once AchievementsManager has stored it as 100 percent done.
	/// </summary>
	public bool IsCompleted()
	{
		return KeychainPrefs.HasKey(code) && KeychainPrefs.GetFloat(code) >= 100f;
	}

	public int CompareTo(Achievement other)
	{
		return displayOrder.CompareTo(other.displayOrder);
	}
}
