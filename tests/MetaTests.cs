/*
 * Two kinds of tests run here. The end-to-end tests start the game as a separate process through
 * GameRun, seed it with a PlayerPrefs.json written into the run's data folder, and type commands.
 * Each "show" command's output is then split out with GameRun.Shows, and its "label: value" lines
 * are read with Values. A second Start on the same GameRun reuses that folder, so it sees what the
 * first start saved. MetaRules instead builds inactive components in this process with the
 * statically imported Part and Step. It changes shared singletons and KeychainPrefs, so every
 * change is undone or its keys forgotten before it is checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static InProcessGameObjects;

/// <summary>Achievements, the collection gallery, the badges and the spinner, through the start as a player would.</summary>
public class MetaTests
{
    /// <summary>A returning player's saved prefs (the menu shows, not the tutorial run).</summary>
    static GameRun ReturningPlayer(string ints = "", string floats = "", string strings = "")
    {
        // The caller's ints are added after StartupCount with a comma only when given, while
        // floats and strings go in as they are; each is a comma-joined list of "key":value pairs
        // without braces. For example, ints "\"Spins\":0" gives
        // {"int":{"StartupCount":1,"Spins":0},"float":{},"string":{}}.
        var game = new GameRun();
        File.WriteAllText(Path.Combine(game.Data, "PlayerPrefs.json"),
            "{\"int\":{\"StartupCount\":1" + (ints == "" ? "" : "," + ints) + "},\"float\":{" + floats + "},\"string\":{" + strings + "}}");
        return game;
    }

    /// <summary>
    /// Gives the value of every line of a show that reads "text: value", in order. The label is
    /// used as a regex without escaping, so it must hold no regex characters.
    /// </summary>
    static string[] Values(string show, string text)
    {
        // With Multiline, $ matches just before \n, so a \r from Windows line endings stays on the
        // value; TrimEnd removes it.
        return Regex.Matches(show, "^" + text + ": (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value.TrimEnd('\r')).ToArray();
    }

    [Fact]
    public void AchievementsScreenListsThemInOrderWithProgressAndBackReturnsToTheMenu()
    {
        // The ".c" ints are counts and the floats are percents. The bdgAchievement string marks
        // one achievement as new, which is what the menu badge counts.
        var game = ReturningPlayer("\"streaker.2500m.c\":1,\"streaker.marathon.c\":1200", "\"streaker.2500m\":100,\"streaker.marathon\":3",
            "\"bdgAchievement\":\"streaker.2500m\"");
        // Show 0 is the menu, show 1 the list, and show 2 the menu after back. The list is then
        // opened and closed again with only 3 frames between, and reopened for show 3.
        string output = game.Start("frames 3", "wait 2", "show", "tap achievementsButton", "wait 3", "show", "pref bdgAchievement",
            "tap achievementsBackButton", "wait 1", "show", "tap achievementsButton", "wait 3", "tap achievementsBackButton", "frames 3",
            "tap achievementsButton", "wait 3", "show", "quit");
        string[] shows = GameRun.Shows(output);
        Assert.Equal(new[] { "1" }, Values(shows[0], "achievementBadgeCount"));

        string[] names = Values(shows[1], "achievementName");
        string[] progress = Values(shows[1], "achievementProgress");
        Assert.Equal(40, names.Length);
        Assert.Equal(new[] { "Going the Distance", "Gem Grabber", "Point Scorer" }, names.Take(3));
        Assert.Equal("All In The Family", names.Last());
        Assert.Equal("COMPLETED", progress[0]);
        Assert.Equal("NOT YET", progress[1]);
        // The marathon's count, 1200, is shown against its target, 42195.
        Assert.Equal("1200 / 42195", progress[Array.IndexOf(names, "Marathon Man")]);
        Assert.Contains("achievementsTitleText: ACHIEVEMENTS PROGRESS", shows[1]);
        Assert.Contains("rewardText: Tricycle", shows[1]);
        // The pref command after opening the list shows that opening it cleared the badge's key.
        Assert.Contains("bdgAchievement is not set", output);

        Assert.Contains("panel mainMenuPanel", shows[2]);
        Assert.DoesNotContain("achievementName", shows[2]);
        Assert.DoesNotContain("achievementBadgeCount", shows[2]);
        // Reopened right after a close, the screen shows its list.
        Assert.Equal(40, Values(shows[3], "achievementName").Length);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void GalleryShowsTheUnlockedPhotoAmongTheLockedOnesAndClearsItsBadge()
    {
        // A photo's unlocked key is col_<runner>_<death>_unlocked; the string pref marks that
        // photo as new for the trophy badge.
        var game = ReturningPlayer("\"col_SkinnyGuy_Car_unlocked\":1", "", "\"bdgCollectionItem\":\"col_SkinnyGuy_Car\"");
        string output = game.Start("frames 3", "wait 2", "show", "tap collectionButton", "wait 2", "show", "pref bdgCollectionItem",
            "tap collectionBackButton", "wait 1", "show", "quit");
        string[] shows = GameRun.Shows(output);
        Assert.Equal(new[] { "1" }, Values(shows[0], "trophyBadgeCount"));

        string[] captions = Values(shows[1], "photoCaption");
        // There are 22 photos: the one unlocked shows its caption and the other 21 read LOCKED.
        Assert.Equal(22, captions.Length);
        Assert.Equal(21, captions.Count(c => c == "LOCKED"));
        Assert.Contains("Hood ornament.", captions);
        Assert.Contains("bdgCollectionItem is not set", output);

        Assert.DoesNotContain("photoCaption", shows[2]);
        Assert.DoesNotContain("trophyBadgeCount", shows[2]);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void GalleryKeepsTheBackKeyUntilLoadedAndReopensAtTheStartWithItsRightArrow()
    {
        // The back key while the photos load, then scrolled to the end (the right arrow goes), closed and reopened.
        string output = ReturningPlayer().Start(new[] { "frames 3", "wait 2", "tap collectionButton", "wait 0.5", "key Escape", "wait 2", "show" }
            .Concat(Enumerable.Repeat("tap collectionRightButton", 22)).Concat(new[] { "tap collectionBackButton", "wait 1", "tap collectionButton",
            "wait 2", "tap collectionRightButton", "quit" }).ToArray());
        // The back key sent while the photos were loading did not close the gallery: the show
        // taken after it still lists every photo.
        Assert.Equal(22, Values(GameRun.Shows(output)[0], "photoCaption").Length);
        // From the first of 22 photos, 21 taps reach the last; the arrow is then gone, so exactly
        // the 22nd tap fails.
        Assert.Single(Regex.Matches(output, "no such control: collectionRightButton"));
        // Only the output after the last opening is searched; the arrow is back there, since the
        // gallery reopens at its first photo.
        Assert.DoesNotContain("no such control", output.Substring(output.LastIndexOf("> tap collectionButton")));
        Assert.DoesNotContain("EXCEPTION", output);
    }

    /// <summary>What each prize of the machine shows on the reels, says, and puts in the prefs (from 10 gems, no bucks or
    /// resurrects, 1 spin).</summary>
    static readonly Dictionary<string, string[]> Prizes = new Dictionary<string, string[]>
    {
        { "Gems250", new[] { "Gems", "You won 250 gems!", "Coins = 260" } },
        { "Bucks5", new[] { "Bucks", "You won 5 bucks!", "Bucks = 5" } },
        { "Spins2", new[] { "Spins", "You won 2 more spins!", "Spins = 2" } },
        { "Resurrect1", new[] { "Resurrect", "You won a resurrect!", "Resurrects = 1" } },
        { "Tricycle1", new[] { "Trike", "You won a tricycle ride!", "Tricycle = 1" } },
        { "TrialBigHead", new[] { "Trial", "Try the Big Head on your next run!", "EQUIPPED.Fun = bigHead" } },
        { "GemMultiplier2", new[] { "Multiplier", "Double gems on your next run!", "SpinPrizeGemMultiplier.multiplier = 2" } },
    };

    /// <summary>
    /// The only case is an empty seed, so GAME_SEED is not set; the prize drawn is read from the
    /// output instead of being fixed.
    /// </summary>
    [Theory]
    [InlineData("")]
    public void SpinnerSpendsASpinStopsTheReelsOnTheDrawnPrizeAndGivesIt(string seed)
    {
        // These balances match the Prizes table; for example Gems250 gives 10 + 250, so the table
        // expects Coins = 260.
        var game = ReturningPlayer("\"Coins\":10,\"Bucks\":0,\"Resurrects\":0,\"Spins\":1");
        if (seed != "") game.Settings["GAME_SEED"] = seed;
        // Show 0 is the menu and show 1 the spinner. Show 2 comes 5 frames after SPIN, and show 3
        // after the reels stopped. Show 4 comes after the back button and one back key, and show 5
        // after a second back key.
        string output = game.Start("frames 3", "wait 2", "show", "tap mainMenuSpinnerButton", "wait 1", "show", "tap spinButton", "frames 5", "show",
            "wait 6", "show", "tap spinnerBackButton", "key Escape", "show", "key Escape", "show", "pref Coins", "pref Bucks", "pref Spins",
            "pref Resurrects", "pref Tricycle", "pref EQUIPPED.Fun", "pref SpinPrizeGemMultiplier.multiplier", "pref SpinnerManager.totalSpins", "quit");
        string[] shows = GameRun.Shows(output);
        Assert.Equal(new[] { "1" }, Values(shows[0], "spinnerBadgeCount"));
        Assert.Contains("panel spinnerPanel", shows[1]);
        Assert.Contains("spinCountText: 1", shows[1]);
        Assert.Contains("spinnerMessageText: Tap SPIN to play!", shows[1]);

        Assert.Contains("spinCountText: 0", shows[2]);
        Assert.Contains("spinnerMessageText: Spinning...", shows[2]);

        // The drawn prize: all three reels stopped on its symbol, its panel says what it is, and it is given and saved.
        string prize = Regex.Match(output, @"Spin Prize \{Prize Name=(\w+)\}").Groups[1].Value;
        // A prize name missing from Prizes throws KeyNotFoundException here and fails the test.
        string[] expected = Prizes[prize];
        // The message lists the prize's reel symbol three times, joined by " | ".
        Assert.Contains("spinnerMessageText: " + expected[0] + " | " + expected[0] + " | " + expected[0], shows[3]);
        Assert.Contains("panel prizePanel", shows[3]);
        Assert.Contains("prizeText: " + expected[1], shows[3]);
        Assert.Contains(expected[2], output);
        Assert.Contains("SpinnerManager.totalSpins = 1", output);

        // Back (the button, then the back key) leaves the prize, then the spinner; on the menu the back key asks to quit.
        Assert.DoesNotContain("spinnerPanel", shows[4]);
        // The \n makes this match only a line that ends right after "panel dialog".
        Assert.DoesNotContain("panel dialog\n", shows[4]);
        Assert.Contains("dialogTitle: Quit Streaker?", shows[5]);
        Assert.DoesNotContain("EXCEPTION", output);

        // Spent and won spins are saved: the menu badge shows them on the next start.
        string again = game.Start("frames 3", "wait 2", "show", "quit");
        // The second start reads the saved prefs. The one spin is spent, so the badge shows 2 only
        // after Spins2 and has no line otherwise.
        Assert.Equal(prize == "Spins2" ? new[] { "2" } : new string[0], Values(GameRun.Shows(again)[0], "spinnerBadgeCount"));
    }

    [Fact]
    public void WithNoSpinsTheSpinnerSaysSoAndOffersTheSpinsStore()
    {
        var game = ReturningPlayer("\"Spins\":0");
        string output = game.Start("frames 3", "wait 2", "show", "tap mainMenuSpinnerButton", "wait 1", "show", "tap spinButton", "frames 3",
            "tap getSpinsButton", "wait 2", "show", "quit");
        string[] shows = GameRun.Shows(output);
        // With 0 spins the menu shows no spinner badge line at all.
        Assert.DoesNotContain("spinnerBadgeCount", shows[0]);
        Assert.Contains("spinCountText: 0", shows[1]);
        Assert.Contains("spinnerMessageText: You are out of spins!", shows[1]);
        // The two leading spaces match the indented button line in the show's output.
        Assert.Contains("  button getSpinsButton", shows[1]);
        Assert.DoesNotContain("Spinning", output);
        Assert.DoesNotContain("spinnerPanel", shows[2]);
        Assert.Contains("inAppTitle: Get More Spins", shows[2]);
        Assert.DoesNotContain("EXCEPTION", output);
    }
}

/// <summary>The parts of achievements, photos and the spinner that a run reaches, through the start.</summary>
public class MetaRunTests
{
    /// <summary>
    /// The comma before the ints is always written, so callers pass at least one pair. ShowTutorial
    /// 0 skips the tutorial run.
    /// </summary>
    static GameRun Player(string ints, string strings = "")
    {
        var game = new GameRun();
        File.WriteAllText(Path.Combine(game.Data, "PlayerPrefs.json"),
            "{\"int\":{\"StartupCount\":1,\"ShowTutorial\":0," + ints + "},\"float\":{},\"string\":{" + strings + "}}");
        return game;
    }

    [Fact]
    public void RunThatMeetsAnAchievementCompletesItAndItsDeathUnlocksThePhoto()
    {
        // A returning player 1 m short of the marathon, with two achievements already done (multiplier 12).
        var game = Player("\"streaker.marathon.c\":42194,\"streaker.storeRank1.c\":1,\"streaker.storeRank6.c\":1");
        // Player takes no floats, so the file is rewritten with the two completed achievements'
        // percents put into the empty float object that Player always writes.
        File.WriteAllText(Path.Combine(game.Data, "PlayerPrefs.json"), File.ReadAllText(Path.Combine(game.Data, "PlayerPrefs.json"))
            .Replace("\"float\":{}", "\"float\":{\"streaker.storeRank1\":100,\"streaker.storeRank6\":100}"));
        // Show 0 is the "collection won" panel after the run, show 1 the achievements earned, and
        // show 2 the game over.
        string output = game.Start("frames 3", "wait 2", "pref multiplier", "tap mainMenuPlayButton", "wait 30", "show", "tap collectionWonCloseButton",
            "wait 3", "show", "tap achievementsBackButton", "wait 2", "show", "pref Pogo", "pref streaker.marathon.c", "quit");
        string[] shows = GameRun.Shows(output);
        // Two completed achievements give the multiplier 10 + 2 = 12.
        Assert.Contains("multiplier = 12", output);

        // The death's photo: unlocked, and its caption on the "collection won" panel.
        string death = Regex.Match(output, @"event Death \{Cause=(\w+)\}").Groups[1].Value;
        // The death cause picks the photo's data file, SkinnyGuy_<cause>.json; its caption is read
        // with the exact spacing the file uses.
        string photo = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "CollectionItems", "SkinnyGuy_" + death + ".json"));
        string caption = Regex.Match(photo, "\"caption\": \"([^\"]*)\"").Groups[1].Value;
        Assert.Contains("panel collectionWonPanel", shows[0]);
        Assert.Contains("captionText: " + caption, shows[0]);

        // Then the achievements earned, then its reward on the game over.
        Assert.Contains("achievementsTitleText: ACHIEVEMENTS EARNED", shows[1]);
        // Removing \r lets the \n-joined expectation match on either line ending.
        Assert.Contains("achievementName: Marathon Man\nachievementDesc: Run 42,195m in total.\nachievementProgress: COMPLETED", shows[1].Replace("\r", ""));
        Assert.DoesNotContain("achievementName", shows[2]);
        Assert.Contains("buySomethingText: Pogo Stick", shows[2]);
        Assert.Contains("Pogo = 1", output);
        Assert.DoesNotContain("EXCEPTION", output);

        // After a restart: the progress is kept, the multiplier rose by one, the new photo is counted on the trophy badge and
        // shows unlocked in the gallery.
        string again = game.Start("frames 3", "wait 2", "show", "pref multiplier", "tap mainMenuStatsButton", "wait 1", "show", "tap statsMainMenuButton",
            "wait 1", "tap achievementsButton", "wait 3", "show", "tap achievementsBackButton", "wait 1", "tap collectionButton", "wait 2", "show", "quit");
        shows = GameRun.Shows(again);
        Assert.Contains("trophyBadgeCount: 1", shows[0]);
        // The completed marathon makes three achievements, so the multiplier is 10 + 3 = 13.
        Assert.Contains("multiplier = 13", again);
        Assert.Contains("multiplierText: 13*", shows[1]);
        Assert.Contains("achievementName: Marathon Man\nachievementDesc: Run 42,195m in total.\nachievementProgress: COMPLETED", shows[2].Replace("\r", ""));
        Assert.Contains("photoCaption: " + caption, shows[3]);
        Assert.Equal(21, Regex.Matches(shows[3], "photoCaption: LOCKED").Count);
        Assert.DoesNotContain("EXCEPTION", again);
    }

    [Fact]
    public void TrialItemAndGemMultiplierFromTheSpinnerLastTheNextRunOnly()
    {
        // These prefs are as if the spinner had given a trial Big Head and a double-gem prize
        // before this start.
        var game = Player("\"SpinPrizeGemMultiplier.multiplier\":2", "\"EQUIPPED.Fun\":\"bigHead\"");
        string output = game.Start("frames 3", "wait 2", "tap mainMenuPlayButton", "wait 6", "pref SpinPrizeGemMultiplier.multiplier", "wait 24",
            "pref EQUIPPED.Fun", "pref SpinPrizeGemMultiplier.multiplier", "quit");
        Assert.Contains("FunMode=Big Head", output);
        // Six seconds into the run, the multiplier is still 2.
        Assert.Contains("SpinPrizeGemMultiplier.multiplier = 2", output);
        Assert.Contains("ERROR: Bring in game over", output);
        // After the game over, the trial item is unequipped and the multiplier is back to 1, so
        // each lasted that run only.
        Assert.Contains("EQUIPPED.Fun = noFun", output);
        Assert.Contains("SpinPrizeGemMultiplier.multiplier = 1", output);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void GameOverCountsTheRunOnceWhenItsPhotoCloses()
    {
        // A first run (seed 14; straights, then pits past 500 m) that finds 100 bucks and falls: a new best, then its photo.
        using (var server = new ContentServer())
        {
            // One block is written per distance label: "{label}\n", then "*Straight*" for 0 and
            // 250 or "*JumpAvoidDeath*" for every other label, then "[100]\n". For example
            // "{0}\n*Straight*[100]\n{500}\n*JumpAvoidDeath*[100]\n".
            File.WriteAllText(Path.Combine(server.Folder, "weights.txt"), string.Concat("0 250 500 750 1000 1500 2000 2500 3000 4000 5000 Roof Yard"
                .Split(' ').Select(b => "{" + b + "}\n" + (b == "0" || b == "250" ? "*Straight*" : "*JumpAvoidDeath*") + "[100]\n")));
            var game = Player("\"SeenLongMaleIntro\":1");
            // GAME_CONTENT_URL sends the game's WWW requests to this server in place of the hosts
            // the game names.
            game.Settings["GAME_CONTENT_URL"] = server.Url;
            // A fixed seed makes the run the same on every start.
            game.Settings["GAME_SEED"] = "14";
            string output = game.Start("wait 1.5", "tap mainMenuPlayButton", "wait 41", "tap noThanksButton", "wait 3", "tap collectionWonCloseButton",
                "wait 2", "show", "pref Streaker_TotalDistance", "quit");
            string show = GameRun.Shows(output)[0];
            Assert.Contains("bucksText: [100", show);
            // The distance on the game over must equal the saved total distance, so the run was
            // added exactly once.
            Assert.Equal("Streaker_TotalDistance = " + int.Parse(Regex.Match(show, @"distanceText: (\d+)<").Groups[1].Value),
                Regex.Match(output, @"Streaker_TotalDistance = \d+").Value);
            Assert.Single(Regex.Matches(output, "event New High Score"));
            Assert.DoesNotContain("EXCEPTION", output);
        }
    }

    /// <summary>A run from the game over, closing what it shows (photo, achievements), taking the free-spin dialog's offer.</summary>
    static readonly string[] Run = { "wait 30", "tap collectionWonCloseButton", "wait 2", "tap achievementsBackButton", "wait 3", "show", "tap dialogOk",
        "wait 1", "show", "tap spinnerBackButton", "tap gameOverRetryButton" };

    [Fact]
    public void FreeSpinDialogAppearsAfterTheConfiguredRunsOnceADay()
    {
        // 4 runs with a spin in hand, and 5 to go (showSpinnerDialogFirst): it comes at a later game over (the first of a session
        // brings the friends' leaderboard instead), once, and its button opens the spinner.
        var game = Player("\"RunsSinceSpun\":4");
        string output = game.Start(new[] { "frames 3", "wait 2", "tap mainMenuPlayButton" }.Concat(Run).Concat(Run).Concat(Run)
            .Concat(new[] { "pref RunsSinceSpun", "pref hasSeenDailyForceToSpin", "quit" }).ToArray());
        string[] shows = GameRun.Shows(output);
        // Each Run holds two shows, the game over and the view after dialogOk, so a run's game
        // over is at an even index. Index 0 is the first game over, which the comment above
        // expects to bring the leaderboard instead.
        int offered = Array.FindIndex(shows, s => s.Contains("dialogTitle: Free Spin To Win"));
        Assert.True(offered >= 2 && offered % 2 == 0, "no free-spin dialog at a game over");
        Assert.Contains("dialogOkText: Spin Now!", shows[offered]);
        // The show after tapping the dialog's button has the spinner open.
        Assert.Contains("panel spinnerPanel", shows[offered + 1]);
        Assert.Single(shows, s => s.Contains("dialogTitle: Free Spin To Win"));
        Assert.Contains("hasSeenDailyForceToSpin = 1", output);
        Assert.DoesNotContain("EXCEPTION", output);

        // Seen today: not again, however many runs.
        string later = Player("\"RunsSinceSpun\":9,\"hasSeenDailyForceToSpin\":1").Start(new[] { "frames 3", "wait 2", "tap mainMenuPlayButton" }
            .Concat(Run).Concat(Run).Concat(Run).Concat(new[] { "pref RunsSinceSpun", "quit" }).ToArray());
        Assert.DoesNotContain("Free Spin To Win", later);
        // RunsSinceSpun above 9 proves game overs still happened and counted runs, yet none
        // brought the dialog.
        Assert.True(int.Parse(Regex.Match(later, "RunsSinceSpun = (\\d+)").Groups[1].Value) > 9, "no game over asked for the dialog");
        Assert.DoesNotContain("EXCEPTION", later);
    }
}

/// <summary>The rules achievements, photos, badges and the spinner's prizes rest on, on parts made in this process (inactive, so
/// only the rule under test runs). They share the engine and the prefs with other in-process tests, hence one collection.</summary>
[Collection("In-process game objects")]
public class MetaRules
{
    /// <summary>
    /// These keys are shared with other in-process tests, so values left by an earlier test are
    /// deleted before any is checked.
    /// </summary>
    static void Forget(params string[] keys)
    {
        foreach (string key in keys) KeychainPrefs.DeleteKey(key);
    }

    /// <summary>The inventory and the store catalogue that rewards and equipment go through, for the length of a test.</summary>
    sealed class Inventory : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the singletons in place before
        /// the test are captured before they are replaced.
        /// </summary>
        readonly InventoryManager inventory = InventoryManager.instance;
        readonly StoreManager store = StoreManager.instance;

        public Inventory()
        {
            InventoryManager.instance = Part<InventoryManager>("InventoryManager");
            // The store singleton gets a VersusStoreManager part.
            StoreManager.instance = Part<VersusStoreManager>("StoreManager");
        }

        /// <summary>
        /// Restores the singletons captured at construction.
        /// </summary>
        public void Dispose()
        {
            InventoryManager.instance = inventory;
            StoreManager.instance = store;
        }
    }

    /// <summary>
    /// The name is set to the code, and a null reward gives an achievement that gives nothing.
    /// </summary>
    static Achievement NewAchievement(string code, int target, StoreItem reward)
    {
        var a = Part<Achievement>(code);
        a.code = code;
        a.achievementName = code;
        a.targetEventCount = target;
        a.rewardItem = reward;
        return a;
    }

    [Fact]
    public void AchievementCountsToItsTargetCompletesOnceGivesItsRewardAndRaisesTheMultiplier()
    {
        // `using var` disposes at the end of the method, so the singletons come back even when an
        // assert throws.
        using var inventory = new Inventory();
        var reward = Part<FunItem>("metaRuleReward");
        reward.productKey = reward.productName = "metaRuleReward";
        var manager = Part<AchievementsManager>("AchievementsManager");
        Achievement counting = NewAchievement("meta.rule.count", 250, reward);
        Achievement once = NewAchievement("meta.rule.once", 1, reward);
        manager.codeToAchievement[counting.code] = counting;
        manager.codeToAchievement[once.code] = once;
        // The keys forgotten are each achievement's percent (the code), its count (code + ".c")
        // and the reward's ownership key.
        Forget(counting.code, counting.code + ".c", once.code, once.code + ".c", reward.productKey);
        BadgeUtility.ResetNewAchievementCount(BadgeUtility.BadgeableItem.Achievement);
        var row = Part<AchievementListItem>("row");
        row.progressText = Part<SpriteText>("progress");

        // Partly met, even at 99.6 %: the count and the whole percent below are kept, the list shows the progress, nothing is given.
        Assert.False(manager.IncrementAchievementCount(counting.code, 249));
        Assert.Equal(249, KeychainPrefs.GetInt(counting.code + ".c"));
        Assert.Equal(99f, KeychainPrefs.GetFloat(counting.code));
        row.SetAchievement(counting);
        Assert.Equal("249 / 250", row.progressText.Text);
        Assert.Equal(0, manager.GetCompletedAchievementCount());
        Assert.False(InventoryManager.instance.OwnsItem(reward.productKey));
        Assert.Equal(0, BadgeUtility.GetNewItemCount(BadgeUtility.BadgeableItem.Achievement));

        // Reaching the target completes it: the reward is owned and offered at game over, it is new, and the multiplier
        // (10 + completed) rises by one.
        Assert.True(manager.IncrementAchievementCount(counting.code, 1));
        Assert.True(counting.IsCompleted());
        Assert.True(InventoryManager.instance.OwnsItem(reward.productKey));
        // The last unlocked item is given once; asking again gives null.
        Assert.Same(reward, manager.GetLastUnlockedItem());
        Assert.Null(manager.GetLastUnlockedItem());
        Assert.True(BadgeUtility.IsNewAchievement(BadgeUtility.BadgeableItem.Achievement, counting.code));
        Assert.Equal(1, manager.GetCompletedAchievementCount());
        row.SetAchievement(counting);
        Assert.Equal("COMPLETED", row.progressText.Text);

        // Completed once: later events neither count nor complete it again.
        Assert.False(manager.IncrementAchievementCount(counting.code, 5));
        Assert.Equal(250, KeychainPrefs.GetInt(counting.code + ".c"));
        // Reporting completion is true the first time only, and stores a count of 1.
        Assert.True(manager.ReportAchievementComplete(once.code));
        Assert.False(manager.ReportAchievementComplete(once.code));
        Assert.Equal(1, KeychainPrefs.GetInt(once.code + ".c"));
        Assert.Equal(2, manager.GetCompletedAchievementCount());
        // Both completions were marked new, so the badge counts 2.
        Assert.Equal(2, BadgeUtility.GetNewItemCount(BadgeUtility.BadgeableItem.Achievement));

        // Opening the list clears the badge.
        BadgeUtility.ResetNewAchievementCount(BadgeUtility.BadgeableItem.Achievement);
        Assert.Equal(0, BadgeUtility.GetNewItemCount(BadgeUtility.BadgeableItem.Achievement));
        Assert.False(BadgeUtility.IsNewAchievement(BadgeUtility.BadgeableItem.Achievement, counting.code));
    }

    [Fact]
    public void AchievementsListLoadedAgainOrUnloadedWhileLoadingKeepsOnlyTheLastLoadsRows()
    {
        var manager = Part<AchievementsManager>("AchievementsManager");
        foreach (string code in new[] { "meta.list.a", "meta.list.b", "meta.list.c" }) manager.codeToAchievement[code] = NewAchievement(code, 1, null);
        AchievementsManager previous = AchievementsManager.instance;
        AchievementsManager.instance = manager;
        AchievementItemList list = null;
        // The list and its parts are built inside RunBuilding; its scroll list and a row template
        // holding an AchievementListItem are set by hand.
        UnityEngine.Engine.RunBuilding(() =>
        {
            list = new UnityEngine.GameObject("achievementList").AddComponent<AchievementItemList>();
            list.clippingCamera = list.gameObject;
            list.list = list.gameObject.AddComponent<UIScrollList>();
            list.listItemObj = Part<UIListItemContainer>("row");
            list.listItemObj.gameObject.AddComponent<AchievementListItem>();
        });
        try
        {
            list.LoadListItems();
            Step(2);
            // A second load two steps after the first; once both finish, the list holds 3 rows,
            // not 6.
            list.LoadListItems();
            Step(10);
            Assert.Equal(3, list.list.Count);
            list.LoadListItems();
            Step(2);
            // An unload two steps after a load; the list ends with no rows.
            list.UnloadListItems();
            Step(10);
            Assert.Equal(0, list.list.Count);
        }
        finally
        {
            // The singleton is restored and the list destroyed even when an assert fails.
            AchievementsManager.instance = previous;
            UnityEngine.Object.Destroy(list.gameObject);
            Step(1);
        }
    }

    static Collectable NewPhoto(string runner, GameOverScript.DeathType death, string caption)
    {
        // The part is named runner_death, as the photo data files are.
        var photo = Part<Collectable>(runner + "_" + death);
        photo.validStreaker = runner;
        photo.myDeathType = death;
        photo.caption = caption;
        return photo;
    }

    [Fact]
    public void PhotoIsKeyedByRunnerAndDeathTypeShownInTheGalleryAndCountedOnTheBadgeUntilOpened()
    {
        var manager = Part<CollectionManager>("CollectionManager");
        Collectable mine = NewPhoto("MetaRunner", GameOverScript.DeathType.Car, "Hood ornament.");
        Collectable anyone = NewPhoto("Any", GameOverScript.DeathType.Caught, "Got him.");
        manager.allCollectables.Add(mine);
        manager.allCollectables.Add(anyone);
        Forget("col_MetaRunner_Car_unlocked", "col_Any_Caught_unlocked");
        BadgeUtility.ResetNewAchievementCount(BadgeUtility.BadgeableItem.CollectionItem);

        Assert.Same(mine, manager.FindCollectable("MetaRunner", GameOverScript.DeathType.Car));
        // A photo whose runner is "Any" is found for any runner with its death type; a different
        // runner and death type find nothing.
        Assert.Same(anyone, manager.FindCollectable("SomeoneElse", GameOverScript.DeathType.Caught));
        Assert.Null(manager.FindCollectable("SomeoneElse", GameOverScript.DeathType.Car));

        // Unlocking one photo keys it by runner and death type; the set is complete only with the last one.
        Assert.False(manager.IsCollectionUnlocked(mine));
        // Marking this photo stores its unlocked key but returns false, since the other photo is
        // still locked.
        Assert.False(manager.MarkCollectionCompleted(mine));
        Assert.Equal(1, KeychainPrefs.GetInt("col_MetaRunner_Car_unlocked"));
        Assert.True(manager.IsCollectionUnlocked(mine));
        Assert.False(manager.IsCollectionUnlocked(anyone));

        // A won photo counts once on the trophy badge; the gallery shows it by its caption among the locked ones, and
        // clears the badge once its last photo is shown.
        BadgeUtility.AddNewAchievement(BadgeUtility.BadgeableItem.CollectionItem, mine.BadgeCode);
        Assert.Equal(1, BadgeUtility.GetNewItemCount(BadgeUtility.BadgeableItem.CollectionItem));
        CollectionManager previous = CollectionManager.instance;
        // The tile is tested with the instance swapped to this manager, which is restored in
        // finally.
        CollectionManager.instance = manager;
        try
        {
            var tile = Part<CollectionListItem>("photo");
            tile.captionText = Part<SpriteText>("caption");
            tile.UpdateWithCollectable(mine);
            Assert.Equal("Hood ornament.", tile.captionText.Text);
            // Showing the unlocked photo leaves the badge count at 1.
            Assert.Equal(1, BadgeUtility.GetNewItemCount(BadgeUtility.BadgeableItem.CollectionItem));
            tile.UpdateWithCollectable(anyone);
            Assert.Equal("LOCKED", tile.captionText.Text);
            // Showing the last photo in the manager's list clears the count.
            Assert.Equal(0, BadgeUtility.GetNewItemCount(BadgeUtility.BadgeableItem.CollectionItem));
        }
        finally { CollectionManager.instance = previous; }

        // Marking the other photo unlocks the last locked one, so the set is complete and the call
        // is true.
        Assert.True(manager.MarkCollectionCompleted(anyone));
    }
}
