using UnityEngine;

/// <summary>
/// The player's choice to get local notifications (free goodies waiting), kept in KeychainPrefs; on until turned off.
/// </summary>
public class LocalNotificationsManager : MonoBehaviour
{
	private const string ENABLED_KEY = "LocalNotificationsEnabled";

	private static LocalNotificationsManager instance;

	public static LocalNotificationsManager Instance
	{
		get
		{
			if (instance == null) {
				GameObject go = new GameObject("LocalNotificationsManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<LocalNotificationsManager>();
			}
			return instance;
		}
	}

	void Awake()
	{
		if (instance != null && instance != this) {
			Destroy(this);
			return;
		}
		instance = this;
	}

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
