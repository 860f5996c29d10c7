using UnityEngine;

/// <summary>
/// The store of the player's progress. It keeps its values in PlayerPrefs, so a key written through
/// one is read through the other.
/// </summary>
public static class KeychainPrefs
{
	public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
	public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
	public static void DeleteAll() { PlayerPrefs.DeleteAll(); }
	public static int GetInt(string key) { return PlayerPrefs.GetInt(key); }
	public static int GetInt(string key, int defaultValue) { return PlayerPrefs.GetInt(key, defaultValue); }
	public static float GetFloat(string key) { return PlayerPrefs.GetFloat(key); }
	public static string GetString(string key) { return PlayerPrefs.GetString(key); }
	public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
	public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }
	public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }
	public static void Save() { PlayerPrefs.Save(); }
}
