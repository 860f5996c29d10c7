// Stand-in for Flurry's FLU.Platform (facts about the running app). Written for this project from how the game calls it, not
// Flurry's code. The app version is the setting GAME_VERSION (default 1.0.0).
using System;

namespace FLU
{
    public static class Platform
    {
        public static string getAppVersion()
        {
            string version = Environment.GetEnvironmentVariable("GAME_VERSION");
            return string.IsNullOrEmpty(version) ? "1.0.0" : version;
        }
    }
}
