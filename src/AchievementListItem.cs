using UnityEngine;

/// <summary>
/// A row of the achievements list: the achievement's name and description, its progress towards its
/// target (or that it is completed), and a mark while it is new.
/// </summary>
public class AchievementListItem : MonoBehaviour
{
	public SpriteText nameText;
	public SpriteText descriptionText;
	public SpriteText progressText;
	public UIProgressBar progressBar;
	public GameObject completedIcon;
	public GameObject newIcon;

	public void SetAchievement(Achievement achievement)
	{
		bool completed = achievement.IsCompleted();
		int target = Mathf.Max(1, achievement.targetEventCount);
		// The event count as AchievementsManager stores it.
		int count = Mathf.Min(KeychainPrefs.GetInt(achievement.code + ".c"), target);

		if (nameText) {
			nameText.Text = achievement.achievementName;
		}
		if (descriptionText) {
			descriptionText.Text = achievement.newDesc;
		}
		if (progressText) {
			progressText.Text = completed ? "COMPLETED" : (target > 1 ? count + " / " + target : "NOT YET");
		}
		if (progressBar) {
			progressBar.Value = completed ? 1f : (float)count / target;
		}
		if (completedIcon) {
			completedIcon.SetActive(completed);
		}
		if (newIcon) {
			newIcon.SetActive(BadgeUtility.IsNewAchievement(BadgeUtility.BadgeableItem.Achievement, achievement.code));
		}
	}
}
