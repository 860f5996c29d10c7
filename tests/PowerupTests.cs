using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static InProcessGameObjects;

/// <summary>Power-ups on the track, ride-on mounts, resurrect and the gem regeneration, through the start as a player would.
/// Runs are on a made-up track: straights up to 500 m (the first pickup lies at 400 m), then the tiles a test asks for. The
/// kind of a pickup is drawn at random: each seed below gives the kind named beside it as the first one.</summary>
public class PowerupTests
{
    static readonly string[] Bands = { "0", "250", "500", "750", "1000", "1500", "2000", "2500", "3000", "4000", "5000", "Roof", "Yard" };
    const string Pits = "*JumpAvoidDeath*[100]";

    /// <summary>A returning player's run (Play is tapped at 1.5 s) with the given seed, tiles past 500 m, and saved ints and floats.</summary>
    static string Run(int seed, string later, string ints, string floats, params string[] commands)
    {
        using (var server = new ContentServer())
        {
            File.WriteAllText(Path.Combine(server.Folder, "weights.txt"), string.Concat(Bands.Select(b =>
                "{" + b + "}\n" + (b == "0" || b == "250" ? "*Straight*[100]" : later) + "\n*ringBalance*[100]\n")));
            GameRun game = Returning(ints, floats);
            game.Settings["GAME_CONTENT_URL"] = server.Url;
            game.Settings["GAME_SEED"] = seed.ToString();
            return game.Start(new[] { "wait 1.5", "tap mainMenuPlayButton" }.Concat(commands).Concat(new[] { "quit" }).ToArray());
        }
    }

    /// <summary>A returning player who has done the tutorial and seen the long intro.</summary>
    static GameRun Returning(string ints = "", string floats = "")
    {
        var game = new GameRun();
        game.SavePrefs("{\"StartupCount\":1,\"ShowTutorial\":0,\"SeenLongMaleIntro\":1" + (ints == "" ? "" : "," + ints) + "}", "{" + floats + "}");
        return game;
    }

    static int Number(string show, string text)
    {
        return int.Parse(Regex.Match(show, "\n" + text + ": \\D*(\\d+)").Groups[1].Value);
    }

    [Theory]
    [InlineData(14, "100")]  // BucketOCash
    public void CashIsFoundAndBankedWhenTheRunEndsAndNoThanksShowsGameOver(int seed, string bucks)
    {
        string output = Run(seed, Pits, "", "", "wait 27.5", "show", "pref totalBucksCollected", "wait 13", "show", "tap noThanksButton", "wait 3",
            "show", "pref Bucks");
        string[] shows = GameRun.Shows(output);
        Assert.Contains("bonusText: FOUND\n" + bucks + " [", shows[0]);
        Assert.Contains("totalBucksCollected = " + bucks, output);
        // Past 500 m a fall into a pit offers a resurrect; no thanks ends the run, which banks the bucks.
        Assert.Contains("LOG: event Death {Cause=Pit}", output);
        Assert.Contains("panel resurrectPanel", shows[1]);
        Assert.Contains("panel gameOverPanel", shows[2]);
        Assert.InRange(Number(shows[2], "distanceText"), 500, 700);
        Assert.Contains("bucksText: [" + bucks, shows[2]);
        Assert.Contains("Bucks = " + bucks, output);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void AFreeSpinIsAddedToTheInventory()
    {
        string output = Run(3, "*Straight*[100]", "\"Spins\":1", "", "wait 27.5", "show", "pref Spins", "pref totalSpinsCollected");
        Assert.Contains("bonusText: FREE\nSPIN", GameRun.Shows(output)[0]);
        Assert.Contains("freeSpinSound", output);
        Assert.Contains("Spins = 2", output);
        Assert.Contains("totalSpinsCollected = 1", output);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Theory]
    [InlineData("", "", 15)]
    [InlineData("\"CoinBursts\":1", "\"CoinBurstsValue\":60", 60)]
    public void AGemBurstAddsItsGemsOrItsUpgradesCount(string ints, string floats, int burst)
    {
        string output = Run(19, "*Straight*[100]", ints, floats, "wait 26.5", "show", "wait 0.5", "show");
        string[] shows = GameRun.Shows(output);
        Assert.Contains("pinataSound", shows[1]);
        // Half a second of the row's gems besides the burst.
        Assert.InRange(Number(shows[1], "gemText") - Number(shows[0], "gemText"), burst, burst + 5);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void ThePelicanSpeedsUpTurnsByItselfThenLetsGo()
    {
        // Past 500 m half the tiles turn: a runner who does not steer runs into the first turn's wall.
        string[] commands = new[] { "wait 24", "show" }.Concat(Enumerable.Repeat(new[] { "wait 1", "show" }, 6).SelectMany(c => c))
            .Concat(new[] { "wait 17", "tap noThanksButton", "wait 3", "show" }).ToArray();
        string output = Run(16, "*Straight*[50]\n*Turn*[50]", "", "", commands);
        string[] shows = GameRun.Shows(output);
        int[] scores = shows.Take(7).Select(s => Number(s, "scoreText")).ToArray();
        Assert.Contains("pelicanPickupSound", shows[3]);
        // Carried by the pelican the score grows twice as fast as running (no bonus in these seconds).
        Assert.True(scores[5] - scores[4] > 2 * (scores[2] - scores[1]), string.Join(", ", scores));
        // It takes the turns by itself; once it has let go the runner hits a wall at a turn.
        Assert.Single(Regex.Matches(output, "LOG: event Death"));
        Assert.Contains("panel gameOverPanel", shows[7]);
        Assert.InRange(Number(shows[7], "distanceText"), 650, 1200);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void TheVacuumPullsInTheGemsOfTheRowTheRunnerLeft()
    {
        // The runner leans aside right after taking it: the vacuum still pulls the middle row's gems in, until it stops.
        string output = Run(28, "*Straight*[100]", "", "", "wait 27.3", "show", "wait 0.5", "tilt 0.5", "wait 2", "show", "wait 4", "show",
            "wait 6", "show", "wait 4", "show");
        string[] shows = GameRun.Shows(output);
        Assert.Contains("vacuumPickupSound", shows[0]);
        Assert.Contains("vacuumLoopSound", shows[1]);
        Assert.True(Number(shows[2], "gemText") - Number(shows[1], "gemText") > 25);
        Assert.DoesNotContain("vacuumLoopSound", shows[3]);
        Assert.Equal(Number(shows[3], "gemText"), Number(shows[4], "gemText"));
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void TheShadowCarriesTheRunnerOverPitsForItsUpgradesLength()
    {
        // A shadow of 25 s (its top upgrade) outlasts the pits from 600 m on that end the other runs.
        string output = Run(5, Pits, "\"ShadowMode\":6", "\"ShadowModeValue\":25", "wait 28", "show", "wait 20", "tap noThanksButton", "wait 3", "show");
        string[] shows = GameRun.Shows(output);
        Assert.Contains("ShadowGrab", shows[0]);
        Assert.Contains("LOG: event Death {Cause=Pit}", output);
        Assert.InRange(Number(shows[1], "distanceText"), 700, 1000);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void AMountFoundAsideOnTheTrackIsRiddenUntilAStumble()
    {
        // The tricycle stands to the left of the lane: the runner leans over to it.
        string output = Run(4, "*Straight*[100]", "", "", "wait 20", "tilt -0.5", "wait 9.5", "tilt 0", "show", "wait 2", "show",
            "swipe left", "show", "wait 2", "show", "pref Tricycle");
        string[] shows = GameRun.Shows(output);
        Assert.Contains("tricycleLoopSound", shows[0] + shows[1]);
        Assert.Contains("Damage/damage1", shows[2]);
        Assert.DoesNotContain("tricycleLoopSound", shows[3]);
        Assert.Contains("Tricycle is not set", output);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void PlayOffersTheOwnedMountsTappingOneSpendsItAndTheRunStartsOnIt()
    {
        string output = Run(5, "*Straight*[100]", "\"Tricycle\":2,\"Pogo\":1", "", "wait 1", "show", "tap Tricycle", "wait 2", "pref Tricycle",
            "pref Pogo", "wait 6", "show", "wait 2", "show");
        string[] shows = GameRun.Shows(output);
        Assert.Contains("panel chooseMountPanel", shows[0]);
        Assert.Contains("  button Tricycle\n", shows[0]);
        Assert.Contains("  button Pogo\n", shows[0]);
        Assert.Contains("TricycleCount: 2", shows[0]);
        Assert.Contains("PogoCount: 1", shows[0]);
        Assert.Contains("Mount=Tricycle", output);
        Assert.Contains("Tricycle = 1", output);
        Assert.Contains("Pogo = 1", output);
        // It waits at the start of the track: the runner gets on and rides.
        Assert.Contains("tricycleMountSound", shows[1]);
        Assert.Contains("tricycleLoopSound", shows[2]);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void TheMountChooserGoesBackOrPlaysWithoutAMount()
    {
        string output = Returning("\"Pogo\":1").Start("wait 1.5", "tap mainMenuPlayButton", "wait 1", "tap chooseMountBackButton", "wait 1", "show",
            "tap mainMenuPlayButton", "wait 1", "tap noMountButton", "wait 3", "show", "pref Pogo", "quit");
        string[] shows = GameRun.Shows(output);
        Assert.Contains("panel mainMenuPanel", shows[0]);
        Assert.DoesNotContain("chooseMountPanel", shows[0]);
        Assert.DoesNotContain("chooseMountPanel", shows[1]);
        Assert.Contains("Mount=NULL", output);
        Assert.Contains("Pogo = 1", output);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    /// <summary>Resurrect pays with a stored resurrect first, then with bucks at the in-game cost from FetchPrices (25), and with
    /// too few opens the store. The video choice never shows: no rewarded video is there.</summary>
    [Theory]
    [InlineData("\"Resurrects\":1,\"Bucks\":100", "Resurrects = 0", "Bucks = 100", "From Inventory")]
    [InlineData("\"Resurrects\":0,\"Bucks\":100", "Resurrects = 0", "Bucks = 75", "Bought On the Fly")]
    [InlineData("\"Resurrects\":0,\"Bucks\":10", "Resurrects = 0", "Bucks = 10", null)]
    public void ResurrectSpendsAStoredOneFirstThenBucksOtherwiseOpensTheStore(string ints, string resurrects, string bucks, string paidWith)
    {
        string output = Run(19, Pits, ints, "", "wait 40", "show", "tap resurrectButton", "wait 1", "show", "pref Resurrects", "pref Bucks");
        string[] shows = GameRun.Shows(output);
        string prompt = shows[0];
        Assert.Contains("panel resurrectPanel\n  button resurrectButton\n  button noThanksButton\n", prompt);
        Assert.DoesNotContain("resurrectVideoButton", prompt);
        if (ints.Contains("\"Resurrects\":1"))
        {
            Assert.Contains("resurrectText: You have 1\nresurrect remaining, use it now?", prompt);
            Assert.DoesNotContain("resurrectCost", prompt);
        }
        else
        {
            Assert.Contains("resurrectText: Continue your game for", prompt);
            Assert.Contains("resurrectCost: 25", prompt);
        }
        Assert.Contains(resurrects, output);
        Assert.Contains(bucks, output);
        if (paidWith != null)
        {
            Assert.Contains("LOG: event Resurrect {Distance=500-999, Type=" + paidWith + "}", output);
            Assert.Contains("panel HudFull(Clone)", shows[1]);
            Assert.DoesNotContain("resurrectPanel", shows[1]);
        }
        else
        {
            Assert.Contains("event Store Opened {Origin=Resurrect Not Enough Bux", output);
            Assert.Contains("panel inAppPanel", shows[1]);
            Assert.Contains("panel resurrectPanel", shows[1]);
        }
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void TheCountdownGoesOnInARunAndBringsAGem()
    {
        // Away a quarter of an hour: one gem regenerated; the next one was due 8 s after the last time played.
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var game = Returning("\"Coins\":5", "\"bombRegenLastTimePlayed\":" + (now - 900) + ",\"bombRegenSecondsTillNext\":8");
        string output = game.Start("frames 3", "show", "tap mainMenuPlayButton", "wait 4", "show", "wait 5", "show", "pref Coins", "quit");
        string[] shows = GameRun.Shows(output);
        Assert.Contains("gemCounterText: 6", shows[0]);
        Assert.Contains("gemRegenCountdownText: 0:08", shows[0]);
        Assert.Contains("gemCounterText: 6", shows[1]);
        Assert.Contains("gemRegenCountdownText: 0:04", shows[1]);
        Assert.Contains("gemCounterText: 7", shows[2]);
        Assert.Matches("gemRegenCountdownText: 4:5\\d", shows[2]);
        Assert.Contains("Coins = 7", output);
        Assert.DoesNotContain("EXCEPTION", output);
    }
}

/// <summary>The gem regeneration's arithmetic on parts made in this process (inactive, so only the rule under test runs).</summary>
[Collection("In-process game objects")]
public class PowerupRules
{
    /// <summary>One gem per 600 s away while under ten, never past ten; five more past a day away and five more past three days,
    /// on top of the maximum.</summary>
    [Theory]
    [InlineData(3, 3900, 9)]
    [InlineData(3, 18000, 10)]
    [InlineData(12, 18000, 12)]
    [InlineData(10, 2 * 86400 + 600, 15)]
    [InlineData(3, 4 * 86400, 20)]
    public void GemsRegeneratedWhileAwayAreCappedAndAComebackAddsABonus(int held, int secondsAway, int expected)
    {
        InventoryManager inventory = InventoryManager.instance;
        ConsumableDisplay display = ConsumableDisplay.instance;
        string[] keys = { "Coins", GameConstants.bombRegenLastTimePlayed, GameConstants.bombRegenSecondsTillNext };
        try
        {
            InventoryManager.instance = Part<InventoryManager>("InventoryManager");
            ConsumableDisplay.instance = Part<ConsumableDisplay>("gemCounter");
            ConsumableDisplay.instance.bombCountText = Part<SpriteText>("gemCounterText");
            foreach (string key in keys) KeychainPrefs.DeleteKey(key);
            KeychainPrefs.SetInt("Coins", held);
            KeychainPrefs.SetFloat(GameConstants.bombRegenLastTimePlayed, UtilScript.CurrentUnixTime() - secondsAway);

            Part<ConsumableRecharge>("ConsumableRecharge").UpdateBombRegen(true);
            Assert.Equal(expected, KeychainPrefs.GetInt("Coins"));
            if (expected != held) Assert.Equal(expected.ToString(), ConsumableDisplay.instance.bombCountText.Text);
            // The clock restarts from now.
            Assert.InRange(UtilScript.CurrentUnixTime() - KeychainPrefs.GetFloat(GameConstants.bombRegenLastTimePlayed), -256f, 256f);
        }
        finally
        {
            InventoryManager.instance = inventory;
            ConsumableDisplay.instance = display;
            foreach (string key in keys) KeychainPrefs.DeleteKey(key);
        }
    }

    /// <summary>A kind that brings no animations leaves none to take off again.</summary>
    [Fact]
    public void UnloadingAMountWhoseLoadBroughtNoAnimationsRemovesNothing()
    {
        PlayerController runner = Part<PlayerController>("runner");
        runner.LoadMountAnimations(PowerupManager.PowerupType.Vacuum);
        runner.UnloadMountAnimations();
        UnityEngine.Object.Destroy(runner.gameObject);
    }

    /// <summary>An animation set whose prefab holds the clips (a prefab of the game's lent for it).</summary>
    [Fact]
    public void SwitchingToTheCurrentAnimationSetKeepsItsClips()
    {
        var collector = UnityEngine.Resources.Load<UnityEngine.GameObject>("Prefabs/Beehive").AddComponent<AnimationCollector>();
        collector.clips = new[] { new UnityEngine.AnimationClip { name = "runner_run" } };
        try
        {
            var handler = Part<AnimationHandler>("animations");
            handler.AnimationData = new[] { new AnimationHandler.Anim { m_hdata = new AnimationHandler.miniAnim { resourcesPath = "Prefabs/Beehive" }, keys = new[] { "run" } } };
            handler.AnimationData[0].init();
            handler.switchLayer(0);
            Assert.Equal("runner_run", handler.pop("run")?.name);
        }
        finally
        {
            UnityEngine.Object.Destroy(collector);
            UnityEngine.Engine.Step();
        }
    }
}
