using UnityEngine;

/// <summary>
/// A count badge on a button: shows the number, and hides itself when there is nothing to count.
/// </summary>
public class BadgeScript : MonoBehaviour
{
	public SpriteText countText;

	public void Initialize(int count)
	{
		if (countText != null) {
			countText.Text = count.ToString();
		}
		gameObject.SetActive(count > 0);
	}
}
