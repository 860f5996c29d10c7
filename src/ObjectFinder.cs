using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Objects of the Game scene that scripts look up by name rather than by reference; the scene registers them here as it
/// loads, so a missing entry means the scene is not (yet) loaded.
/// </summary>
public static class ObjectFinder
{
	public enum ObjectName
	{
		Pool,
		AccessoryPool,
		RingDestination,
		HouseAnimation,
		WindowSmash,
		WindowNotSmash,
		TutorialTriggers
	}

	public static Dictionary<ObjectName, GameObject> mapping = new Dictionary<ObjectName, GameObject>();
}
