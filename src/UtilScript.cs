using UnityEngine;
using System;

/// <summary>
/// Logging and small helpers shared by the game's scripts.
/// </summary>
public static class UtilScript
{
	public static void Log(string msg)
	{
		Debug.Log(msg);
	}

	public static void LogError(string msg)
	{
		Debug.LogError(msg);
	}

	/// <summary>
	/// Seconds since 1970-01-01 UTC.
	/// </summary>
	public static float CurrentUnixTime()
	{
		return (float)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
	}

	/// <summary>
	/// Low-memory devices get the cheaper effects.
	/// </summary>
	public static bool isShittyDevice()
	{
		return SystemInfo.systemMemorySize < 512;
	}

	public static void SetLayerRecursively(GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform)
		{
			SetLayerRecursively(child.gameObject, layer);
		}
	}
}
