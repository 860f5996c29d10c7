using UnityEngine;
using System.Collections;

/// <summary>
/// A trigger on a tutorial tile: when the runner passes it during the tutorial, its message shows
/// on the HUD's tutorial text and fades. Each trigger speaks once until Reset. A new message
/// restarts the fade, so the fade of the one before cannot hide it.
/// </summary>
public class TutorialTriggerMessage : MonoBehaviour
{
	public string message;

	private bool shown;
	private static IEnumerator fading;

	void OnTriggerEnter(Collider other)
	{
		if (shown || !IsRunner(other))
		{
			return;
		}
		TileGenerator tileGenerator = TileGenerator.GetInstance;
		GameHud gameHud = GameHud.GetInstance;
		if (tileGenerator == null || !tileGenerator.tutorial || gameHud == null)
		{
			return;
		}

		shown = true;
		gameHud.tutorialText.Text = message;
		if (fading != null)
		{
			gameHud.StopCoroutine(fading);
		}
		fading = gameHud.TutorialText();
		gameHud.StartCoroutine(fading);
	}

	static bool IsRunner(Collider other)
	{
		if (other.GetComponent<PlayerController>() != null)
		{
			return true;
		}
		return other.attachedRigidbody != null && other.attachedRigidbody.GetComponent<PlayerController>() != null;
	}

	public void Reset()
	{
		shown = false;
	}
}
