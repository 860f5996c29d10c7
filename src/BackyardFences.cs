using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The fence a backyard tile puts up between it and the yard before it; the tile generator raises
/// it only when the runner comes from another backyard. RingGroup reads _enabled to keep rings
/// low when there is no fence to jump.
/// </summary>
public class BackyardFences : MonoBehaviour
{
	public List<GameObject> fences = new List<GameObject>();

	[HideInInspector]
	public bool _enabled = true;

	public void SetEnabled(bool enable)
	{
		_enabled = enable;
		foreach (GameObject fence in fences)
		{
			if (fence != null)
			{
				fence.SetActive(enable);
			}
		}
	}
}
