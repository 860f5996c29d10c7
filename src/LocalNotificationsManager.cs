using UnityEngine;

/// <summary>
/// The player's choice to get local notifications (free goodies waiting), kept in KeychainPrefs; on until turned off.
/// </summary>
public class LocalNotificationsManager : SelfMadeSingleton<LocalNotificationsManager>
{
	private const string ENABLED_KEY = "LocalNotificationsEnabled";

	public bool IsLocalNotificationsEnabled()
	{
		return KeychainPrefs.GetInt(ENABLED_KEY, 1) == 1;
	}

	public bool ToggleLocalNotificationsEnabled()
	{
		bool enabled = !IsLocalNotificationsEnabled();
		KeychainPrefs.SetInt(ENABLED_KEY, enabled ? 1 : 0);
		return enabled;
	}
}
