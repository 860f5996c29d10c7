using UnityEngine;

/// <summary>
/// Moves a panel on and off the screen: BringIn puts it back where it sits on screen, DismissLeftUp and DismissRightDown
/// put it offscreenDistance away to the left or right. The move is made at once; transitionTime is how long callers give
/// it before they tidy up. The panel stays active: its owner shows and hides it.
/// </summary>
public class PanelTransitionUtil : MonoBehaviour
{
	public float transitionTime = 0.3f;
	public float offscreenDistance = 10f;

	private Vector3 onscreenPosition;
	private bool onscreenPositionKnown;

	void Awake()
	{
		RememberOnscreenPosition();
	}

	public void BringIn()
	{
		RememberOnscreenPosition();
		transform.localPosition = onscreenPosition;
	}

	public void DismissLeftUp()
	{
		RememberOnscreenPosition();
		transform.localPosition = onscreenPosition + Vector3.left * offscreenDistance;
	}

	public void DismissRightDown()
	{
		RememberOnscreenPosition();
		transform.localPosition = onscreenPosition + Vector3.right * offscreenDistance;
	}

	// The panel starts where it shows.
	private void RememberOnscreenPosition()
	{
		if (!onscreenPositionKnown) {
			onscreenPosition = transform.localPosition;
			onscreenPositionKnown = true;
		}
	}
}
