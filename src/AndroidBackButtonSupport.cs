using UnityEngine;

/// <summary>
/// The Android back button (Escape elsewhere): whoever owns the screen sets BackButtonPressed, and the component,
/// held by the scene, calls it when the key goes down. Null means back does nothing.
/// </summary>
public class AndroidBackButtonSupport : MonoBehaviour
{
	public delegate void BackButtonDelegate();

	public static BackButtonDelegate BackButtonPressed;

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && BackButtonPressed != null) {
			BackButtonPressed();
		}
	}
}
