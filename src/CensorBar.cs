using UnityEngine;

/// <summary>
/// The pixel box over the runner's privates: shown or hidden with the runner's own visibility.
/// </summary>
public class CensorBar : MonoBehaviour
{
	public void ActivateBox()
	{
		SetShown(true);
	}

	public void DeactivateBox()
	{
		SetShown(false);
	}

	void SetShown(bool shown)
	{
		foreach (Renderer box in GetComponentsInChildren<Renderer>())
		{
			box.enabled = shown;
		}
	}
}
