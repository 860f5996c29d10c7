/*
 * The install timestamp and the last seen app version are kept in keychain prefs. Whether the
 * bundle shows, and the countdown text, are derived from a remote duration setting measured
 * against that timestamp. When remote settings mark the window as per-version, Refresh restarts
 * the window on a version change, and it runs again each time settings change.
 */
using UnityEngine;

// Manages showing the starter bundle for a period of time after install
// Or after updating app.
// By default, it'll show for two days after install.
public static class StarterBundleTimeTracker
{
    const string INSTALL_DATE_KEY = "StarterBundleTimeTracker_InstallDate";
    const string LAST_VERSION_KEY = "StarterBundleTimeTracker_LastVersion";
    const string SETTINGS_OBJECT = "StarterBundles";
    const string SETTINGS_BUNDLE_DURATION = "Duration";
    const string SETTINGS_BUNDLE_PER_VERSION = "PerVersion";
    const float SECOND = 1f;
    const float MINUTE = 60f;
    const float HOUR = 3600f;
    const float DAY = 86400f;
    /// <summary>
    /// Two days.
    /// </summary>
    const float DEFAULT_DURATION = 2 * DAY;

    /// <summary>
    /// Initialize runs once. It records the install time and version only if they are absent,
    /// subscribes Refresh to settings changes, and then refreshes.
    /// </summary>
    static bool initialized = false;
    // Call this once at the beginning of pretty much anything
    public static void Initialize()
    {
        if (initialized)
            return;
        if (!KeychainPrefs.HasKey(INSTALL_DATE_KEY))
        {
            KeychainPrefs.SetFloat(INSTALL_DATE_KEY, UtilScript.CurrentUnixTime());
        }
        if (!KeychainPrefs.HasKey(LAST_VERSION_KEY))
        {
            KeychainPrefs.SetString(LAST_VERSION_KEY, FLU.Platform.getAppVersion());
        }
        FetchSettings.SettingsChangedEvent += Refresh;
        initialized = true;
        Refresh();
    }

    static void Refresh()
    {
        if (FetchSettings.GetInstance == null)
            return;
        // Per-version defaults to false. When it is true, a changed app version stores that
        // version and moves the window's start to now.
        bool perVersion = FetchSettings.GetInstance.GetSetting<bool>(false, SETTINGS_OBJECT, SETTINGS_BUNDLE_PER_VERSION);
        if (perVersion)
        {
            // Check if this is a new version
            string appVersion = FLU.Platform.getAppVersion();
            string lastVersion = KeychainPrefs.GetString(LAST_VERSION_KEY);
            if (appVersion != lastVersion)
            {
                KeychainPrefs.SetString(LAST_VERSION_KEY, appVersion);
                KeychainPrefs.SetFloat(INSTALL_DATE_KEY, UtilScript.CurrentUnixTime());
            }
        }
    }

    // Gets the time left to show the bundle in seconds
    static float? GetTimeLeft()
    {
        // Null means do not display. This covers no settings or not initialized, a duration of 0
        // or less, elapsed time past the duration, and negative elapsed time when the clock reads
        // earlier than the stored date.
        if (FetchSettings.GetInstance == null || !initialized)
        {
            return null;
        }
        float duration = FetchSettings.GetInstance.GetSetting<float>(DEFAULT_DURATION, SETTINGS_OBJECT, SETTINGS_BUNDLE_DURATION);
        if (duration <= 0f)
            return null;
        float installDate = KeychainPrefs.GetFloat(INSTALL_DATE_KEY);
        float timeSinceInstall = UtilScript.CurrentUnixTime() - installDate;
        if (timeSinceInstall < duration && timeSinceInstall >= 0)
        {
            return duration - timeSinceInstall;
        }
        return null;
    }

    public static bool ShouldDisplay()
    {
        return GetTimeLeft() != null;
    }

    public static string TimeLeftString()
    {
        float? time = GetTimeLeft();
        if (time == null)
            return string.Empty;
        float s = (float)time;
        string output = "Only ";

        // Each unit is shown once any larger unit is shown. For example, 90061 s gives 1 day, 1
        // hour and 1 minute, and 86430 s gives 1 day, 0 hours and 0 minutes.
        int days = Mathf.FloorToInt(s / DAY);
        if (days > 0)
        {
            s -= DAY * days;
            output += string.Format("{0} {1} ", days, days == 1 ? "day" : "days");
        }

        int hours = Mathf.FloorToInt(s / HOUR);
        if (hours > 0 || days > 0)
        {
            s -= HOUR * hours;
            output += string.Format("{0} {1} ", hours, hours == 1 ? "hour" : "hours");   
        }

        int minutes = Mathf.FloorToInt(s / MINUTE);
        if (minutes > 0 || days > 0 || hours > 0)
        {
            s -= MINUTE * minutes;
            output += string.Format("{0} {1} ", minutes, minutes == 1 ? "minute" : "minutes");
        }

        // Under a minute, the whole text is replaced, dropping the "Only" prefix.
        if (days == 0 && hours == 0 && minutes == 0)
        {
            output = "1 minute left!";
        }
        else
        {
            output += " left!";
        }

        return output;
    }
}
