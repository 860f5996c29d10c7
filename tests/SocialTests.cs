/*
 * Starts the game as its own process, as a returning player, to check the social screens, truck ad
 * campaigns and offerwall, then checks the rules beneath them in-process. The process tests save
 * prefs, start the game with a list of commands, and assert on the output: the screens printed by
 * each show and the pref readings. A shared check fails a test when an exception trace names one
 * of these subsystems. The in-process classes share engine and prefs statics, so they join one
 * collection, build game objects, step the engine by hand, and restore the truck ad singleton when
 * they replace it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MiniJSON;
using UnityEngine;
using Xunit;

/// <summary>Facebook, Twitter, Game Center, the friends' leaderboard and the distance markers; truck ads, game-over ads and
/// the offerwall: as a returning player meets them.</summary>
public class SocialTests
{
    /// <summary>
    /// Saved ints for a player who has started before and skips the tutorial; extra ints are
    /// appended after them, so each must begin with a comma.
    /// </summary>
    const string Player = "\"StartupCount\":1,\"ShowTutorial\":0";

    static GameRun Returning(string ints = "")
    {
        var game = new GameRun();
        game.SavePrefs("{" + Player + ints + "}");
        return game;
    }

    /// <summary>No exception in the social, ads or offerwall code (other parts of the game report their own).</summary>
    static string Checked(string output)
    {
        // Each match is an exception line plus the indented stack lines under it, so a subsystem
        // name anywhere in the trace fails the test.
        foreach (Match m in Regex.Matches(output, @"EXCEPTION: .*(\n   at .*)*"))
            Assert.DoesNotMatch("Social|FB|Leaderboard|GameCenter|Notification|Truck|AdRunner|AdProvider|Offerwall|Tapjoy|Vungle|Tombstone", m.Value);
        return output;
    }

    [Fact]
    public void FacebookPromptsToConnectGameCenterFailsAtStartAndTheNotificationChoiceIsSaved()
    {
        string output = Checked(Returning().Start("frames 3", "wait 2", "tap mainMenuOfferwallButton",
            "tap mainMenuStatsButton", "wait 1", "tap statsFbLeaderboardButton", "frames 2", "show", "tap fbConnectButton", "frames 2", "show",
            "tap statsMainMenuButton", "wait 1", "tap mainMenuOptionsButton", "wait 1", "tap optionsFbButton", "tap notificationsButton",
            "frames 2", "show", "pref LocalNotificationsEnabled", "quit"));
        // Indexed in the order of the show commands above, so shows[0] is the first screen
        // printed.
        string[] shows = GameRun.Shows(output);
        Assert.Contains("Social authentication FAILED in load scene", output);
        Assert.Contains("[LeaderboardManager] Game Center / GameCircle sign-in failed", output);
        // On Google the offerwall is not Tapjoy's, and with no offers its button stays hidden.
        Assert.DoesNotContain("Starting Tapjoy!", output);
        Assert.Contains("no such control: mainMenuOfferwallButton", output);
        // Not connected: the connect screen offers to connect; the stand-in cancels the login and the screen closes.
        Assert.Contains("fbConnectTitle: CONNECT TO", shows[0]);
        Assert.Contains("fbConnectButtonText: Connect", shows[0]);
        Assert.DoesNotContain("fbConnectShareButtonText", shows[0]);
        Assert.Contains("Facebook login cancelled", output);
        Assert.DoesNotContain("fbConnectTitle", shows[1]);
        Assert.Contains("panel statsPanel", shows[1]);
        // The options' Facebook button logs out, so it shows only while connected.
        Assert.Contains("no such control: optionsFbButton", output);
        // Tapping the notifications button turns them off and the dialog says so; the pref then
        // reads 0.
        Assert.Contains("dialogMessage: You will no longer be notified", shows[2]);
        Assert.Contains("LocalNotificationsEnabled = 0", output);
    }

    [Fact]
    public void AtGameOverShareTweetsAndPromptsAndTheFriendsLeaderboardShowsTheRunsScoreThenTheMenu()
    {
        using var server = new ContentServer();
        string settings = Path.Combine(server.Folder, "settings.txt");
        // Forcing the friends' leaderboard in the server's settings makes leaving game over go to
        // that leaderboard.
        File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"forceFBLeaderboard\": false", "\"forceFBLeaderboard\": true"));
        GameRun game = Returning();
        game.Settings["GAME_CONTENT_URL"] = server.Url;
        // After 30 seconds of play, the won-collection and achievements screens stand between the
        // run and the game-over panel, so both are closed first.
        string output = Checked(game.Start("frames 3", "wait 2", "tap mainMenuPlayButton", "wait 30", "tap collectionWonCloseButton",
            "tap achievementsBackButton", "frames 2", "show", "tap gameOverShareButton", "show", "tap gameOverTwitterButton", "tap gameOverFbButton",
            "show", "tap fbConnectCloseButton", "tap gameOverHomeButton", "wait 1", "show", "tap fbLeaderboardConnectButton", "show",
            "tap fbConnectButton", "tap fbLeaderboardCloseButton", "wait 1", "show", "quit"));
        string[] shows = GameRun.Shows(output);
        // The score read off the game-over panel is the one the friends' list must show for this
        // run.
        string score = Regex.Match(shows[0], @"scoreText: (\d+)").Groups[1].Value;
        Assert.Contains("panel gameOverPanel", shows[0]);
        // The sharing buttons appear only after the share button is tapped.
        Assert.DoesNotContain("gameOverTwitterButtonText", shows[0]);
        Assert.Contains("gameOverTwitterButtonText: Tweet", shows[1]);
        Assert.Contains("gameOverFbButtonText: Facebook", shows[1]);
        Assert.Contains("Tweet cancelled", output);
        Assert.Contains("fbConnectTitle: CONNECT TO", shows[2]);
        Assert.Contains("show fb leaderboard panel", output);
        // Home goes to the friends' leaderboard instead of straight to the menu.
        Assert.DoesNotContain("panel gameOverPanel", shows[3]);
        Assert.Contains("fbName: You\nfbScore: " + score + "\n", shows[3]);
        Assert.Contains("fbRunScoreText: " + score, shows[3]);
        Assert.Contains("fbLeaderboardConnectText: Connect to Facebook", shows[3]);
        Assert.Contains("fbConnectButtonText: Connect", shows[4]);
        Assert.Contains("Facebook login cancelled", output);
        // Closing the leaderboard lands on the main menu.
        Assert.DoesNotContain("fbName", shows[5]);
        Assert.Contains("panel mainMenuPanel", shows[5]);
    }

    /// <summary>The texts shown once a second from the 15th to the 25th second of a run that starts with these saved distances.</summary>
    static string RunWithSaved(int lastRun, int bestRun)
    {
        var commands = new List<string> { "frames 3", "wait 2", "tap mainMenuPlayButton", "wait 13" };
        for (int i = 0; i < 10; i++) commands.AddRange(new[] { "wait 1", "show" });
        commands.Add("quit");
        // The distances are appended as saved ints under the keys the run's markers read.
        return Checked(Returning(",\"lastrundistance\":" + lastRun + ",\"bestDistance\":" + bestRun).Start(commands.ToArray()));
    }

    [Fact]
    public void ARunPassesTheLastRunMarkerBeforeTheBestAndTheBestAloneWhenTheyAreOne()
    {
        // 55 and 80 keep the two markers apart; 55 and 55 make them one.
        string both = RunWithSaved(55, 80), one = RunWithSaved(55, 55);
        Assert.Contains("tombstoneName: Last Run", both);
        // Only the text before the first Last Run marker is searched, so Best Run must not appear
        // earlier than it.
        Assert.DoesNotContain("tombstoneName: Best Run", both.Substring(0, both.IndexOf("tombstoneName: Last Run")));
        Assert.Contains("tombstoneName: Best Run", one);
        Assert.DoesNotContain("tombstoneName: Last Run", one);
    }

    /// <summary>A returning player whose new achievements are behind them, so each game over goes straight to its screen.</summary>
    static GameRun Settled(string ints, string strings = "{}")
    {
        var game = new GameRun();
        // A launch count of 5 is what the truck test's log reports as enough launches for ads; the
        // second object holds the store ranks.
        game.SavePrefs("{" + Player + ",\"LaunchCountForAds\":5" + ints + "}", "{\"streaker.storeRank1\":100,\"streaker.storeRank6\":100}", strings);
        game.Settings["GAME_SEED"] = "1";
        return game;
    }

    /// <summary>
    /// Three 30-second runs: the first two end on the won-collection screen, and the third goes
    /// straight to game over, where the ad button is shown and tapped. The campaign counter is read
    /// after the first run and again at the end. Take(7) keeps only the first run and its counter
    /// read.
    /// </summary>
    static readonly string[] ThreeRuns = { "frames 3", "wait 2", "tap mainMenuPlayButton", "wait 30", "tap collectionWonCloseButton", "frames 2",
        "pref TruckAdsTrucksPassed_launch_promo", "tap gameOverRetryButton", "wait 30", "tap collectionWonCloseButton", "frames 2",
        "tap gameOverRetryButton", "wait 30", "frames 2", "show", "tap adClickedButton", "frames 2", "show", "pref TruckAdsTrucksPassed_launch_promo" };

    [Fact]
    public void TrucksShowTheCampaignsAdAndCountAndTheThirdGameOverShowsItsInterstitialWhoseClickOpensTheLink()
    {
        using var server = new ContentServer();
        // The campaign starts with one truck passed, so the first run's truck makes it 2.
        GameRun game = Settled(",\"TruckAdsTrucksPassed_launch_promo\":1", "{\"TruckAdsCurrentCampaign\":\"launch_promo\"}");
        game.Settings["GAME_CONTENT_URL"] = server.Url;
        string output = Checked(game.Start(ThreeRuns.Concat(new[] { "quit" }).ToArray()));
        string[] shows = GameRun.Shows(output);
        // The first run passes a truck: the saved count of the priority campaign goes up by one.
        Assert.Contains("TruckAdsTrucksPassed_launch_promo = 2", output);
        // Ads are due by the settings but for the ad network, which has no interstitial: no ad is run.
        Assert.Contains("EnoughSessionRunsForAds: True\n  EnoughLaunchesForAds: True\n  !InventoryManager.instance.IsNoAdsPurchased: True\n"
            + "  interstitial available: False", output);
        Assert.DoesNotContain("GameOverAdRunner", output);
        Assert.Contains("Showed truck ad!", output);
        Assert.Contains("adClickedButtonText: Open", shows[0]);
        // The click logs the campaign, its tag and which interstitial was shown.
        Assert.Contains("event TruckAd_LaunchPromo_Click {tag=LaunchPromo_Click, campaign=launch_promo, interstitial=promo_gameover1.png", output);
        // The opened link carries this device's identifier.
        Assert.Contains("OPEN URL: http://www.example.com/promo?device=" + SystemInfo.deviceUniqueIdentifier, output);
        Assert.DoesNotContain("adClickedButtonText", shows[1]);
        // Only the text after the last pref command is searched, so the 0 is the count after the
        // interstitial, not the one before.
        Assert.Contains("TruckAdsTrucksPassed_launch_promo = 0", output.Substring(output.LastIndexOf("> pref")));
    }

    [Fact]
    public void WithNoAdsOwnedNoGameOverAdIsDueAndWithoutAnyCampaignTrucksCountNothing()
    {
        // NoAdsPurcashed is the key as the game spells it, and with it set the no-ads condition
        // reads False. No current campaign is saved, so the truck counter stays unset.
        string output = Checked(Settled(",\"NoAdsPurcashed\":1").Start(ThreeRuns.Take(7).Concat(new[] { "quit" }).ToArray()));
        Assert.Contains("!InventoryManager.instance.IsNoAdsPurchased: False", output);
        Assert.Contains("TruckAdsTrucksPassed_launch_promo is not set", output);
        Assert.Contains("Campaign over, no truck ads reported", output);
    }

    static string Install(string seconds, int bucks)
    {
        // Timestamps are in milliseconds: the two digits of seconds sit before three zeros, so
        // "60" is 60000 ms after "00". The cookie carries the bucks to credit.
        return "{\"udid\":\"d\",\"installTimestamp\":\"17000000" + seconds + "000\",\"referralTimestamp\":\"0\",\"cookie\":{\"@name\":\"currency\",\"@value\":\"" + bucks + "\"}}";
    }

    [Fact]
    public void WithInstallRewardsOnEachRewardedInstallIsCreditedOnceEvenAMinuteAfterTheLast()
    {
        using var server = new ContentServer();
        string settings = Path.Combine(server.Folder, "settings.txt");
        // Enabling the rewards service in the server's settings is what makes starts check for
        // installs.
        File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"DisableFlurryRewardsService\": true", "\"DisableFlurryRewardsService\": false"));
        // The installs list is read from this path under the server's root, outside the game's
        // content folder.
        string installs = Path.Combine(server.Root, "rewards", "Installs");
        Directory.CreateDirectory(Path.GetDirectoryName(installs));
        GameRun game = Returning();
        game.Settings["GAME_CONTENT_URL"] = server.Url;
        // This start only downloads and caches the changed settings; the installs file is written
        // after it.
        game.Start("frames 5", "quit");
        File.WriteAllText(installs, "{\"incentivizedInstall\":[" + Install("00", 5) + "]}");
        string first = game.Start("frames 5", "quit");
        // The second list repeats the first install and adds one a minute later; this run's credit
        // line must show the new install's 7 bucks.
        File.WriteAllText(installs, "{\"incentivizedInstall\":[" + Install("00", 5) + "," + Install("60", 7) + "]}");
        string second = game.Start("frames 5", "quit");
        Assert.Contains("FLURRY GOT BUCKS: 5\n", first);
        Assert.Contains("FLURRY GOT BUCKS: 7\n", second);
    }
}

/// <summary>The rules the campaigns, the offerwall and the friends' scores rest on, in this process.</summary>
[Collection("In-process game objects")]
public class SocialRules
{
    static TruckAdCampaign Campaign(string json)
    {
        // Json.Deserialize returns a Dictionary<string, object> for a JSON object, which
        // FromJSONDictionary then reads.
        return TruckAdCampaign.FromJSONDictionary((Dictionary<string, object>)Json.Deserialize(json));
    }

    [Fact]
    public void CampaignsParseWithTheirDefaultsAndBadEntriesAreDropped()
    {
        // interstitialAds is left out, so it defaults to an empty list; a priority campaign with
        // no times can show truck ads.
        TruckAdCampaign c = Campaign("{\"uniqueId\":\"parse\",\"campaignType\":\"Priority\",\"truckAds\":[\"a.png\",\"b.png\"]}");
        Assert.Equal(TruckAdCampaign.CampaignType.Priority, c.campaignType);
        Assert.Equal(new[] { "a.png", "b.png" }, c.truckAds);
        Assert.Empty(c.interstitialAds);
        Assert.True(c.CanShowTruckAds());
        // Parsing returns null when the uniqueId is missing, when the campaignType is unknown, or
        // when the truckAds key is absent.
        Assert.Null(Campaign("{\"campaignType\":\"Period\",\"truckAds\":[]}"));
        Assert.Null(Campaign("{\"uniqueId\":\"x\",\"campaignType\":\"Weekly\",\"truckAds\":[]}"));
        Assert.Null(Campaign("{\"uniqueId\":\"x\",\"campaignType\":\"Period\"}"));
    }

    [Fact]
    public void CampaignsShowOnlyWithinTheirTimeWindowAndWithTruckAds()
    {
        string ads = ",\"campaignType\":\"Period\",\"truckAds\":[\"a.png\"]";
        // The same large number is the end time of the first campaign and the start time of the
        // second, so only the first is inside its window; an end time of 1000 has already passed.
        Assert.True(Campaign("{\"uniqueId\":\"now\",\"startTime\":1000,\"endTime\":4102444800" + ads + "}").CanShowTruckAds());
        Assert.False(Campaign("{\"uniqueId\":\"later\",\"startTime\":4102444800" + ads + "}").CanShowTruckAds());
        Assert.False(Campaign("{\"uniqueId\":\"over\",\"endTime\":1000" + ads + "}").CanShowTruckAds());
        // An empty truckAds list parses, but the campaign cannot show.
        Assert.False(Campaign("{\"uniqueId\":\"empty\",\"campaignType\":\"Period\",\"truckAds\":[]}").CanShowTruckAds());
    }

    [Fact]
    public void TheInterstitialIsDueAfterItsTrucksAndTheInterstitialsTakeTurns()
    {
        // A fresh id each run keeps counters saved under earlier ids from carrying into this one.
        TruckAdCampaign c = Campaign("{\"uniqueId\":\"turns" + System.Guid.NewGuid().ToString("N") + "\",\"campaignType\":\"Period\","
            + "\"truckAds\":[\"t.png\"],\"interstitialAds\":[\"one.png\",\"two.png\"],\"trucksBeforeInterstitial\":3}");
        // UpdateTrucksPassed returns the running total: 2, then 2 + 1 = 3, which meets
        // trucksBeforeInterstitial.
        Assert.Equal(2, c.UpdateTrucksPassed(2));
        Assert.False(c.ShouldShowInterstitial());
        Assert.Equal(3, c.UpdateTrucksPassed(1));
        Assert.True(c.ShouldShowInterstitial());
        // Interstitials rotate in list order and wrap back to the first after the last.
        Assert.Equal("one.png", c.GetInterstitialToShow());
        c.ShowedInterstitialAd();
        Assert.Equal("two.png", c.GetInterstitialToShow());
        c.ShowedInterstitialAd();
        Assert.Equal("one.png", c.GetInterstitialToShow());
        // Resetting the count makes the interstitial no longer due.
        c.ResetTrucksPassed();
        Assert.False(c.ShouldShowInterstitial());
    }

    /// <summary>A truck ad control that starts on these campaigns, cached from an earlier download, with the one named saved as
    /// current.</summary>
    static TruckAdControl TruckAdsFrom(string campaigns, string current)
    {
        FetchSettings settings = FetchSettings.GetInstance ?? new GameObject("settings").AddComponent<FetchSettings>();
        // The cached version is set to the one the settings name for the truck ad file, so the
        // cached campaigns match what the settings expect.
        PlayerPrefs.SetInt("TruckAdsCachedJSONVersion", settings.GetSetting(-1, "FileVersions", "TruckAdsControl"));
        PlayerPrefs.SetString("TruckAdsCachedJSON", campaigns);
        PlayerPrefs.SetString("TruckAdsCurrentCampaign", current);
        var control = new GameObject("truckAdControl").AddComponent<TruckAdControl>();
        // One engine step lets the new control start and read the cache.
        Engine.Step();
        return control;
    }

    [Fact]
    public void APriorityCampaignWithoutInterstitialsStaysCurrent()
    {
        // The singleton is saved here and restored in finally, so later tests see the instance
        // they had.
        TruckAdControl previous = TruckAdControl.instance;
        // Another priority campaign with interstitials is listed first, yet the saved current
        // campaign stays.
        TruckAdControl control = TruckAdsFrom("[{\"uniqueId\":\"other\",\"campaignType\":\"Priority\",\"truckAds\":[\"a.png\"],"
            + "\"interstitialAds\":[\"i.png\"]},{\"uniqueId\":\"stays\",\"campaignType\":\"Priority\",\"truckAds\":[\"b.png\"]}]", "stays");
        try { Assert.Equal("stays", PlayerPrefs.GetString("TruckAdsCurrentCampaign")); }
        finally { Object.Destroy(control.gameObject); TruckAdControl.instance = previous; }
    }

    [Fact]
    public void ATruckHiddenForWantOfAnAdShowsItOnceItHasDownloaded()
    {
        TruckAdControl previous = TruckAdControl.instance;
        // A fresh id keeps any ad downloaded for an earlier id out of this test.
        string id = "c" + System.Guid.NewGuid().ToString("N");
        TruckAdControl control = TruckAdsFrom("[{\"uniqueId\":\"" + id + "\",\"campaignType\":\"Priority\",\"truckAds\":[\"t.png\"]}]", id);
        var truck = new GameObject("truck").AddComponent<TruckAds>();
        truck.ads = new Renderer[] { new GameObject("billboard").AddComponent<MeshRenderer>() };
        using var server = new ContentServer();
        try
        {
            // Offline the ad cannot download: the billboard hides.
            truck.HandleTruckAds(true);
            Assert.False(truck.ads[0].enabled);
            // The ad is written where the server serves it, under ads, then the campaign id, then
            // truck_ads.
            Directory.CreateDirectory(Path.Combine(server.Folder, "ads", id, "truck_ads"));
            File.WriteAllText(Path.Combine(server.Folder, "ads", id, "truck_ads", "t.png"), "png");
            // In-process code reads the content URL from the environment, so it is set here and
            // cleared in finally.
            System.Environment.SetEnvironmentVariable("GAME_CONTENT_URL", server.Url);
            control.LoadAds();
            // Three steps give the download time to complete.
            for (int i = 0; i < 3; i++) Engine.Step();
            // Turning the truck's ads off and then on makes it pick its ad again, this time from
            // the downloaded file.
            truck.HandleTruckAds(false);
            truck.HandleTruckAds(true);
            Assert.True(truck.ads[0].enabled);
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("GAME_CONTENT_URL", null);
            Object.Destroy(truck.gameObject);
            Object.Destroy(control.gameObject);
            TruckAdControl.instance = previous;
        }
    }

    [Fact]
    public void TapjoyPointsAreCreditedAsBucksOnce()
    {
        InventoryManager inventory = InventoryManager.instance ?? new GameObject("inventory").AddComponent<InventoryManager>();
        OfferwallManager manager = OfferwallManager.Instance ?? new GameObject("offerwall").AddComponent<OfferwallManager>();
        var tapjoy = new GameObject("tapjoy").AddComponent<TapjoyOfferwallIOS>();
        tapjoy.Manager = manager;
        tapjoy.Initialize();
        int bucks = inventory.GetItemCount(InventoryManager.ComsumableType.Bucks);
        // The plugin reports 25 points; the second check must find nothing new, so bucks rise by
        // 25 only once.
        TapjoyPlugin.SetTapPoints(25);
        tapjoy.CheckForNewCurrency();
        tapjoy.CheckForNewCurrency();
        Assert.Equal(bucks + 25, inventory.GetItemCount(InventoryManager.ComsumableType.Bucks));
        Object.Destroy(tapjoy.gameObject);
    }

    [Fact]
    public void ThePresentableListHasTheRunsScoreAndFriendsArePassedOnceEach()
    {
        // With a null source the list holds only the player, named You, at the run's score.
        List<FBScore> scores = new FBScoreManager(null).BuildPresentableScoreList(1234);
        Assert.Equal("You", Assert.Single(scores).player.name);
        Assert.Equal(1234, scores[0].score);

        var friends = new List<FBScore> { new FBScore(new FBPlayer("Ann"), 300), new FBScore(new FBPlayer("Bob"), 100),
            new FBScore(new FBPlayer("Cid"), null), new FBScore(new FBPlayer("Dee"), 200) };
        var tracker = new FBTombstoneTracker(friends);
        string name;
        // A distance equal to a friend's score does not pass that friend; one more does.
        Assert.False(tracker.CheckTombstone(100, out name));
        Assert.True(tracker.CheckTombstone(101, out name));
        Assert.Equal("Bob", name);
        // 350 passes both Dee's 200 and Ann's 300 and reports Ann; Dee is not reported later
        // either, since 5000 finds no one left.
        Assert.True(tracker.CheckTombstone(350, out name));
        Assert.Equal("Ann", name);
        Assert.False(tracker.CheckTombstone(5000, out name));
    }
}

/// <summary>The older sound manager's pool of idle sources and its handles, in this process.</summary>
[Collection("In-process game objects")]
public class AudioManagerRules
{
    static AudioManager Audio()
    {
        // One blank clip is enough for play to have something at index 0.
        var audio = new GameObject("audio").AddComponent<AudioManager>();
        audio.Sounds = new[] { "Sounds/blank" };
        return audio;
    }

    [Fact]
    public void EachHandleGetsItsOwnKey()
    {
        AudioManager audio = Audio();
        // A fixed seed makes the keys repeatable; 100 entries after 100 handles show that no two
        // handles shared a key.
        UnityEngine.Random.InitState(1);
        for (int i = 0; i < 100; i++) audio.createHandle();
        Assert.Equal(100, audio.handles.Count);
        Object.Destroy(audio.gameObject);
    }

    [Fact]
    public void AnIdleSourceDestroyedWithItsParentLeavesThePoolForTheNext()
    {
        AudioManager audio = Audio();
        var parent = new GameObject("parent");
        // The first source is attached to a parent; 40 steps let the blank clip finish so the
        // source goes idle.
        audio.play(0, new AudioParam(1f, false, false, parent.transform));
        for (int i = 0; i < 40; i++) Engine.Step();
        // Destroying the parent destroys the idle source along with it.
        Object.Destroy(parent);
        Engine.Step();
        AudioSource next = audio.play(0, new AudioParam(Vector3.zero));
        for (int i = 0; i < 40; i++) Engine.Step();
        // Once the second source goes idle, the next play gets that same source back, so the
        // destroyed source was dropped from the pool rather than handed out.
        Assert.Same(next, audio.play(0, new AudioParam(Vector3.zero)));
        Object.Destroy(audio.gameObject);
    }
}
