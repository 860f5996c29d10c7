using UnityEngine;

/// <summary>
/// The SessionM rewards button of the game-over screen: the screen says when it may show (CanShow), and it shows only
/// then and while a SessionM handler is there.
/// </summary>
public class SessionMButton : MonoBehaviour
{
	private bool canShow;

	public bool CanShow
	{
		get { return canShow; }
		set
		{
			canShow = value;
			gameObject.SetActive(canShow && SessionMHandler.Instance != null);
		}
	}
}
