/*
 * Checks how the game gets its settings from the content server. Each start downloads the settings
 * file into the player's data folder and records the file's hash and the download time. A later
 * start replaces the cached copy when the server's copy differs. Prices are fetched again on
 * resume only after enough time has passed. Without a server, or when the cached copy's hash no
 * longer matches, the bundled settings are used. The last class reads values directly from the
 * in-process settings object, which shares statics with the other in-process tests and so joins
 * their collection.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// Pointing GAME_CONTENT_URL at the local server is what lets a start download; a run without
    /// it fails its fetches.
    /// </summary>
    static GameRun WithServer(ContentServer server)
    {
        var game = new GameRun();
        game.Settings["GAME_CONTENT_URL"] = server.Url;
        return game;
    }

    [Fact]
    public void AStartDownloadsTheSettingsAndTheNextStartParsesAChangedFile()
    {
        using (var server = new ContentServer())
        {
            GameRun game = WithServer(server);
            string first = game.Start("frames 5", "pref FetchSettingsSignature", "pref FetchSettingsLastDownload", "quit");
            Assert.Contains("Fetching from: https://content.assets.example/streaker/Google/1.0.0/A/settings.txt", first);
            // A hex MD5 digest has 32 digits, and this signature is what the cached copy is later
            // checked against.
            Assert.Matches("FetchSettingsSignature = [0-9a-f]{32}", first);
            Assert.Matches("FetchSettingsLastDownload = [0-9.E+]+", first);
            Assert.Equal(File.ReadAllText(Path.Combine(server.Folder, "settings.txt")), File.ReadAllText(Path.Combine(game.Data, "settings.txt")));

            // Changing one value keeps the file valid but makes its content, and so its hash,
            // differ from the cached copy.
            string changed = File.ReadAllText(Path.Combine(server.Folder, "settings.txt")).Replace("\"fatGuyTimer\": 50", "\"fatGuyTimer\": 60");
            File.WriteAllText(Path.Combine(server.Folder, "settings.txt"), changed);
            game.Start("frames 5", "quit");
            Assert.Equal(changed, File.ReadAllText(Path.Combine(game.Data, "settings.txt")));
        }
    }

    [Fact]
    public void ResumeRefetchesOnlyAfterNineHundredSeconds()
    {
        using (var server = new ContentServer())
        {
            GameRun game = WithServer(server);
            string soon = game.Start("frames 5", "pause", "resume", "quit");
            Assert.Contains("Not refreshing: FetchPrices", soon);

            string prefs = File.ReadAllText(Path.Combine(game.Data, "PlayerPrefs.json"));
            // Setting the last price download to 1000 puts it far more than 900 seconds in the
            // past, so the next resume counts as due.
            File.WriteAllText(Path.Combine(game.Data, "PlayerPrefs.json"), Regex.Replace(prefs, "\"FetchPricesLastDownload\": [0-9.E+]+", "\"FetchPricesLastDownload\": 1000"));
            // This start runs without the server; only the logged request URLs are compared.
            game.Settings.Remove("GAME_CONTENT_URL");
            string late = game.Start("frames 5", "pause", "resume", "quit");
            Assert.DoesNotContain("Not refreshing: FetchPrices", late);
            // Two price fetches are expected, one at start and one on resume; the trailing \S*
            // keeps any query part in the captured URL.
            MatchCollection prices = Regex.Matches(late, "Fetching from: (\\S+/prices.txt\\S*)");
            Assert.Equal(2, prices.Count);
            // Each fetch asks for a URL of its own, so no cache can answer it with an older copy.
            Assert.NotEqual(prices[0].Groups[1].Value, prices[1].Groups[1].Value);
        }
    }

    [Fact]
    public void WithoutTheServerOrWithATamperedCopyTheBundledSettingsAreUsed()
    {
        var game = new GameRun();
        string offline = game.Start("frames 5", "show", "quit");
        // Offline, the first start has no cached file and the download fails, yet the version text
        // still shows, so the values came from the bundled settings.
        Assert.Contains("Failed to open cached file! (" + game.Data + "/settings.txt)", offline);
        Assert.Contains("ERROR: FetchSettings: Error downloading", offline);
        Assert.Contains("versionText: v1.0.0", offline);
        Assert.False(File.Exists(Path.Combine(game.Data, "settings.txt")));

        using (var server = new ContentServer())
        {
            GameRun online = WithServer(server);
            online.Start("frames 5", "quit");
            // One appended space is enough to make the file's hash stop matching the saved
            // signature.
            File.AppendAllText(Path.Combine(online.Data, "settings.txt"), " ");
            string tampered = online.Start("frames 5", "quit");
            Assert.Contains("Cached has been tampered with", tampered);
        }
    }
}

[Collection("In-process game objects")]
public class SettingsRules
{
    [Fact]
    public void SettingsAreReadAlongKeyPathsWithDefaultsAndNumbersConverted()
    {
        // Reuses the settings object that another in-process test may already have made, since it
        // is a shared instance.
        FetchSettings settings = FetchSettings.GetInstance ?? new GameObject("settings").AddComponent<FetchSettings>();
        Assert.Equal(50, settings.GetSetting(0, "fatGuyTimer"));
        Assert.Equal(59f, settings.GetSetting(1f, "AdProfiles", "Regular", "timeBetweenAds"));
        Assert.Equal(3L, settings.GetSetting(0L, "AdProfiles", "Regular", "launchesBeforeAds"));
        // A key path that does not exist yields the default that was passed in.
        Assert.Equal(7, settings.GetSetting(7, "AdProfiles", "Nobody", "runsBeforeAds"));
        Assert.Equal(new List<int> { 10, 100 }, settings.GetListSetting(new List<int>(), "BucksValues"));
        var fallback = new List<int>();
        // For this key the very list passed in comes back, not a copy of it.
        Assert.Same(fallback, settings.GetListSetting(fallback, "GameOverAdOrder"));
        Assert.Equal(1, settings.GetDictionarySetting(new Dictionary<string, int>(), "FileVersions")["TruckAdsControl"]);
    }
}
