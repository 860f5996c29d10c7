using UnityEngine;

/// <summary>
/// Keeps a roadside character facing the camera, turning only about the vertical axis, while its
/// renderer is shown.
/// </summary>
public class CharacterLookAt : MonoBehaviour
{
	public Renderer myRenderer;

	private Transform cameraTransform;

	void LateUpdate()
	{
		if (myRenderer == null || !myRenderer.enabled)
		{
			return;
		}
		if (cameraTransform == null)
		{
			if (Camera.main == null)
			{
				return;
			}
			cameraTransform = Camera.main.transform;
		}

		Vector3 toCamera = cameraTransform.position - transform.position;
		toCamera.y = 0;
		if (toCamera != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(toCamera);
		}
	}
}
