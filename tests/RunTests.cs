/*
 * Plays the game end to end from scripts of player commands and checks the text it prints, and
 * also drives the track-building parts directly inside this process. RunTests gives a GameRun
 * saved prefs and a list of commands such as waits, taps, swipes, tilts, show, pref and quit, then
 * reads the output back. Shows splits that output into snapshots and Number pulls integers out of
 * labelled lines. OnTrackOf serves a weights file from a local content server so that every
 * distance band offers one tile type. RunRules makes parts with Part, advances frames with
 * Engine.Step, and destroys what it made in finally blocks so that later tests in the shared
 * collection start without leftovers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static InProcessGameObjects;

/// <summary>A run, played through the start as a player would: the intro, the HUD, steering, gems, the chaser, obstacles, game
/// over, pause and the tutorial. Runs on a made-up track take their tile weights from the content server.</summary>
public class RunTests
{
    /// <summary>
    /// Section headers of the weights file: numeric distance bands plus the named Roof and Yard
    /// tables. OnTrackOf repeats the same entries under every one of them, so the tile type offered
    /// does not change as the runner passes band boundaries.
    /// </summary>
    static readonly string[] Bands = { "0", "250", "500", "750", "1000", "1500", "2000", "2500", "3000", "4000", "5000", "Roof", "Yard" };

    /// <summary>A returning player who has done the tutorial and seen the long intro.</summary>
    static GameRun Returning()
    {
        var game = new GameRun();
        // Without these prefs a start runs the tutorial, as the tutorial test shows with a bare
        // GameRun; with them a start opens at the main menu.
        game.SavePrefs("{\"StartupCount\":1,\"ShowTutorial\":0,\"SeenLongMaleIntro\":1}");
        return game;
    }

    /// <summary>A returning player on a track of one tile type after the starting straights (an obstacle is followed by a straight).</summary>
    static string OnTrackOf(string tileType, params string[] commands)
    {
        // The using block keeps the server alive until Start returns, and the appended quit ends
        // the game before that happens.
        using (var server = new ContentServer())
        {
            // Every band gets one tile type and a ring balance entry. For "Straight" the first
            // band reads "{0}\n*Straight*[100]\n*ringBalance*[100]\n", so the only type to pick
            // past the starting straights is Straight.
            File.WriteAllText(Path.Combine(server.Folder, "weights.txt"), string.Concat(Bands.Select(b => "{" + b + "}\n*" + tileType + "*[100]\n*ringBalance*[100]\n")));
            GameRun game = Returning();
            game.Settings["GAME_CONTENT_URL"] = server.Url;
            // The caller's commands go between pressing play and a final quit. For example,
            // OnTrackOf("Straight", "wait 16", "show") runs: wait 1.5, tap mainMenuPlayButton,
            // wait 16, show, quit.
            return game.Start(new[] { "wait 1.5", "tap mainMenuPlayButton" }.Concat(commands).Concat(new[] { "quit" }).ToArray());
        }
    }

    static int Number(string show, string text)
    {
        // Finds a line that starts with the label and a colon, skips any non-digits, and reads the
        // first run of digits. "\nmultiplierText: 10*" gives 10. If the label is missing, the
        // empty group makes int.Parse throw a FormatException and the test fails.
        return int.Parse(Regex.Match(show, "\n" + text + ": \\D*(\\d+)").Groups[1].Value);
    }

    [Fact]
    public void PlayRunsTheIntroThenTheRunWhoseScoreGrows()
    {
        // Four snapshots are taken: the menu before play, the intro three seconds after tapping,
        // the HUD four seconds later, and the HUD three seconds after that.
        string output = Returning().Start("wait 1.5", "show", "tap mainMenuPlayButton", "wait 3", "show", "wait 4", "show", "wait 3", "show", "quit");
        string[] shows = GameRun.Shows(output);
        Assert.Contains("panel mainMenuPanel", shows[0]);
        Assert.DoesNotContain("panel mainMenuPanel", shows[1]);
        Assert.Contains("windowOpen", shows[1]);
        Assert.Contains("panel HudFull(Clone)", shows[2]);
        Assert.Contains("gemText: 0", shows[2]);
        // The score must gain more than 400 points in the three seconds between the last two
        // snapshots.
        Assert.True(Number(shows[3], "scoreText") > Number(shows[2], "scoreText") + 400);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void TheTutorialResetsOnFailureAndOnceFinishedTheNextStartShowsTheMenu()
    {
        // A GameRun with no saved prefs, so its first start runs the tutorial.
        var game = new GameRun();
        // The first pit is not jumped: the runner falls and the tutorial starts over; the second time every obstacle is passed.
        string first = game.Start("frames 3", "wait 16.1", "show", "wait 1", "show", "wait 1.5", "show", "wait 0.5", "show",
            "swipe up", "wait 0.9", "show", "swipe down", "wait 0.8", "show", "swipe left", "wait 0.6", "show", "tilt -0.5", "wait 1", "show",
            "tilt 0", "swipe right", "wait 1", "show", "wait 1.5", "pref StartupCount", "pref ShowTutorial", "quit");
        string[] shows = GameRun.Shows(first);
        Assert.Contains("tutorialText: Swipe up to jump!", shows[0]);
        // One second later the runner has fallen into the pit it did not jump.
        Assert.Contains("gameOverSound", shows[1]);
        Assert.Contains("tutorialText: Run! Don't let him catch you!", shows[2]);
        Assert.Contains("tutorialText: Swipe up to jump!", shows[3]);
        // Past the pit, under the branch, round both corners and by the barricade: no fall, no stumble.
        Assert.Contains("tutorialText: Swipe down to slide!", shows[4]);
        Assert.Contains("Male/Jump/jump1", shows[4]);
        Assert.Contains("tutorialText: Swipe left to turn!", shows[5]);
        Assert.Contains("slideSound", shows[5]);
        Assert.Contains("tutorialText: Tilt to move aside!", shows[6]);
        Assert.Contains("tutorialText: Swipe right to turn!", shows[7]);
        Assert.Contains("tutorialText: Well done! Now keep running!", shows[8]);
        Assert.DoesNotContain("Damage/damage1", first);
        // After the run the log and prefs record that the tutorial is done and the startup count
        // is stored.
        Assert.Contains("LOG: [TileGenerator] Tutorial finished", first);
        Assert.Contains("StartupCount = 1", first);
        Assert.Contains("ShowTutorial = 0", first);

        // The same GameRun started again keeps the prefs the first start wrote, so the menu
        // appears and the tutorial does not start.
        string next = game.Start("wait 2", "show", "quit");
        Assert.Contains("panel mainMenuPanel", GameRun.Shows(next)[0]);
        Assert.DoesNotContain("Tutorial Started", next);
        Assert.DoesNotContain("EXCEPTION", first + next);
    }

    /// <summary>Metres run, from the HUD: the score is (metres + 5 x gems) x multiplier + bonus.</summary>
    static int Metres(string show, int bonus)
    {
        // Reverses the score formula with the multiplier fixed at 10. With a score of 3500, no
        // bonus and 20 gems: 3500 / 10 = 350, then 350 − 5 × 20 = 250 m. The integer division
        // drops any remainder.
        return (Number(show, "scoreText") - bonus) / 10 - 5 * Number(show, "gemText");
    }

    [Fact]
    public void OnAStraightTrackGemsGiveABonusEveryHundredSpeedRisesPast500mAndStumblesGetTheRunnerCaught()
    {
        // Snapshots in order: 0 at 16 s, 1 at 24 s, 2 at 36 s, 3 paused, 4 and 5 eight seconds
        // apart after resuming, 6 and 7 while tilted, 8 after the first side swipe, 9 at the
        // resurrection offer, and 10 at game over. The first pref Coins prints the coin count
        // before the run.
        string output = OnTrackOf("Straight", "pref Coins", "wait 16", "show", "wait 8", "show", "wait 12", "show",
            "tap pauseButton", "show", "tap pauseResumeButton", "wait 4.25", "show", "wait 8", "show",
            "tilt 0.5", "wait 1.5", "show", "wait 1", "show", "tilt 0",
            "swipe left", "show", "wait 1.5", "swipe right", "wait 1.5", "swipe left", "wait 4", "show", "tap noThanksButton", "wait 1", "show",
            "pref Coins", "pref totalCollected");
        string[] shows = GameRun.Shows(output);
        // After 16 s on a straight track the middle-lane gems number between 10 and 40.
        Assert.InRange(Number(shows[0], "gemText"), 10, 40);
        Assert.True(Number(shows[1], "gemText") > Number(shows[0], "gemText") + 30);
        // Past a hundred gems the bonus step adds 600 times the multiplier to the score.
        string pause = shows[3];
        Assert.Contains("panel pausePanel", pause);
        int metres = Number(pause, "distanceText"), total = Number(pause, "ringText"), score = Number(pause, "scoreText");
        Assert.InRange(total, 100, 199);
        Assert.Contains("multiplierText: 10*", pause);
        // The score may trail the computed value by up to 100 points. With 700 m and 150 gems:
        // (700 + 750) × 10 + 6000 = 20500, so the accepted range is 20400 to 20500.
        Assert.InRange(score, (metres + 5 * total) * 10 + 6000 - 100, (metres + 5 * total) * 10 + 6000);
        // Eight seconds past 500 m cover more ground than eight seconds before it.
        int before = Metres(shows[1], 0) - Metres(shows[0], 0), after = Metres(shows[5], 6000) - Metres(shows[4], 6000);
        // About 150 to 156 m are covered in eight seconds before 500 m. After 500 m the same eight
        // seconds must add another 3 to 12 m.
        Assert.InRange(before, 150, 156);
        Assert.InRange(after, before + 3, before + 12);
        // Tilted aside, the runner leaves the row of gems in the middle lane.
        Assert.Equal(Number(shows[6], "gemText"), Number(shows[7], "gemText"));
        // A side swipe on a straight stumbles; three close together bring the chaser in: he tackles and the run ends as caught
        // (past 500 m a resurrection is offered first), the gems banked.
        Assert.Contains("Damage/damage1", shows[8]);
        // The three quick side swipes end in a death caused by being caught.
        Assert.Contains("LOG: event Death {Cause=Caught}", output);
        Assert.Contains("panel resurrectPanel", shows[9]);
        string over = shows[10];
        Assert.Contains("panel gameOverPanel", over);
        int banked = Number(over, "ringText");
        Assert.True(banked > total);
        // The first "Coins =" line is the pref printed before the run started. The later line must
        // equal that count plus the gems banked at game over.
        int coins = int.Parse(Regex.Match(output, "Coins = (\\d+)").Groups[1].Value);
        Assert.Contains("Coins = " + (coins + banked), output);
        // totalCollected must equal exactly this run's gems, so it starts from zero in these saved
        // prefs.
        Assert.Contains("totalCollected = " + banked, output);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Theory]
    [InlineData("SlideAvoidDeath", "TreeBranch", "swipe down")]
    [InlineData("CarRow", "Car", "tilt 0.5")]
    [InlineData("Turn", "Fence", "swipe right")]
    public void AnObstacleIsPassedWithItsMoveAndOtherwiseEndsTheRunWithItsDeathType(string tileType, string death, string move)
    {
        // The first obstacle lies on the tile at 120 m: the move passes it; the next one, 40 m on (a turn 60 m on), ends the run.
        string[] timing = move.StartsWith("tilt") ? new[] { "wait 11.1", move, "wait 1.4", "tilt 0" } : new[] { "wait 11.85", move };
        // Eight more seconds take the run to the second obstacle and the game over screen, which
        // is the last snapshot.
        string output = OnTrackOf(tileType, timing.Concat(new[] { "wait 8", "show" }).ToArray());
        // Exactly one death: the first obstacle must have been passed.
        Assert.Single(Regex.Matches(output, "LOG: event Death"));
        Assert.Contains("LOG: event Death {Cause=" + death + "}", output);
        string over = GameRun.Shows(output).Last();
        Assert.Contains("panel gameOverPanel", over);
        // The run ends at the second obstacle, which is 40 m past the first; for turns the next
        // obstacle is 60 m on, which widens the range to 180.
        Assert.InRange(Number(over, "distanceText"), 140, tileType == "Turn" ? 180 : 160);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void GameOverShowsTheRunSavesTheBestAndRetriesOrGoesHome()
    {
        // The first run jumps the first pit and falls into the second; the retried run falls into the first.
        string output = OnTrackOf("JumpAvoidDeath", "wait 11.85", "swipe up", "wait 8", "show",
            "pref bestDistance", "pref bestScore", "pref totalDistance", "pref totalCollected",
            "tap gameOverRetryButton", "wait 8", "show", "wait 8", "show", "pref bestDistance",
            "tap gameOverHomeButton", "wait 1", "tap fbLeaderboardCloseButton", "wait 1", "show");
        // Snapshots in order: 0 is the first game over, 1 is the HUD of the retried run, 2 is its
        // game over, and 3 is the menu reached via the home button and closing the leaderboard.
        string[] shows = GameRun.Shows(output);
        string first = shows[0];
        Assert.Contains("panel gameOverPanel", first);
        int metres = Number(first, "distanceText"), score = Number(first, "scoreText"), gems = Number(first, "ringText");
        // On these prefs the first run sets the best score, so the best shown equals the run's
        // score and the New Best stamp appears.
        Assert.Contains("highscoreText: " + score, first);
        Assert.Contains("newHighScoreStamp: New Best!", first);
        Assert.Contains("multiplierText: 10*", first);
        Assert.Contains("bestDistance = " + metres, output);
        Assert.Contains("bestScore = " + score, output);
        Assert.Contains("totalDistance = " + metres, output);
        Assert.Contains("totalCollected = " + gems, output);
        Assert.Contains("panel HudFull(Clone)", shows[1]);
        string second = shows[2];
        Assert.Contains("panel gameOverPanel", second);
        // The retried run falls into the first pit, so it is shorter than the first run.
        Assert.True(Number(second, "distanceText") < metres);
        Assert.Contains("highscoreText: " + score, second);
        Assert.DoesNotContain("newHighScoreStamp", second);
        // bestDistance is printed twice with the first run's metres, so the shorter retry did not
        // overwrite it.
        Assert.Equal(2, Regex.Matches(output, "bestDistance = " + metres).Count);
        Assert.Contains("panel mainMenuPanel", shows[3]);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void PauseStopsTheRunShowsItAndResumesAfterACountdownRetryAndMenuAskFirst()
    {
        // Snapshots in order: 0 is paused, 1 is two seconds later, 2 is during the countdown, 3 is
        // after it, 4 is the background pause, 5 is the retry dialog, 6 is the new run, 7 is the
        // quit dialog, and 8 is the menu.
        string output = OnTrackOf("Straight", "wait 13", "tap pauseButton", "show", "wait 2", "show", "tap pauseResumeButton", "wait 2", "show",
            "wait 1.5", "show", "pause", "show", "tap pauseRetryButton", "show", "tap dialogYes", "wait 8", "show",
            "pause", "tap pauseMainMenuButton", "show", "tap dialogYes", "wait 1", "show");
        string[] shows = GameRun.Shows(output);
        string paused = shows[0];
        // The pause panel lists exactly these three buttons, in this order, directly under it.
        Assert.Contains("panel pausePanel\n  button pauseMainMenuButton\n  button pauseResumeButton\n  button pauseRetryButton", paused);
        Assert.DoesNotContain("panel HudFull", paused);
        int metres = Number(paused, "distanceText"), gems = Number(paused, "ringText");
        Assert.True(gems > 0);
        Assert.Contains("multiplierText: 10*", paused);
        // No gem bonus is added here, so the score is (metres + 5 × gems) × 10, less up to 100
        // points.
        Assert.InRange(Number(paused, "scoreText"), (metres + 5 * gems) * 10 - 100, (metres + 5 * gems) * 10);
        // Time stands still while paused.
        Assert.Equal(metres, Number(shows[1], "distanceText"));
        // Resume counts down three steps of 0.75 s before the run goes on.
        Assert.DoesNotContain("panel HudFull", shows[2]);
        Assert.DoesNotContain("panel pausePanel", shows[2]);
        // Two seconds after resuming, the countdown is still running: neither panel is shown and
        // the countdown sound has played.
        Assert.Contains("countdownSound", shows[2]);
        Assert.Contains("panel HudFull(Clone)", shows[3]);
        Assert.True(Number(shows[3], "scoreText") > Number(paused, "scoreText"));
        // The app going to the background pauses the run.
        Assert.Contains("panel pausePanel", shows[4]);
        // Retry asks for confirmation before anything restarts.
        Assert.Contains("dialogTitle: Restart Game?", shows[5]);
        Assert.Contains("panel HudFull(Clone)", shows[6]);
        // After confirming, a fresh run has started, so its score is below the earlier run's.
        Assert.True(Number(shows[6], "scoreText") < Number(shows[3], "scoreText"));
        Assert.Contains("dialogTitle: Quit Current Game?", shows[7]);
        Assert.Contains("panel mainMenuPanel", shows[8]);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void ADayAfterTheSavedTimerTheDailyTotalsStartAgainFromZeroAtTheTimeServersTime()
    {
        // A time server on this machine: each NTP request gets the clock as its transmit time (seconds from 1900).
        using var ntp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        // Serves requests in the background. Receive blocks until a packet arrives, and the loop
        // runs until the socket closes with the test's end.
        System.Threading.Tasks.Task.Run(() =>
        {
            for (var client = new IPEndPoint(IPAddress.Any, 0); ntp.Receive(ref client) != null;)
            {
                // A 48-byte NTP reply with every field zero except the transmit seconds at offset
                // 40, written big-endian. The cast to uint drops the fraction of a second.
                var answer = new byte[48];
                System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(answer.AsSpan(40), (uint)(DateTime.UtcNow - new DateTime(1900, 1, 1)).TotalSeconds);
                ntp.Send(answer, 48, client);
            }
        });
        var game = new GameRun();
        // Port 0 let the system choose a free port; the address given to the game is read back
        // from the bound socket.
        game.Settings["GAME_TIME_SERVER"] = "127.0.0.1:" + ((IPEndPoint)ntp.Client.LocalEndPoint).Port;
        // The daily counters are set to 900 and the timer is set 25 hours back, so a reset is
        // visible. The invariant culture matches the parse done after the run.
        game.SavePrefs("{\"StartupCount\":1}", "{\"dailyRuns\":900,\"dailyRunsSpins\":900,\"dailyRunsTotal\":900}",
            "{\"bucksTimer\":\"" + DateTime.UtcNow.AddHours(-25).ToString(CultureInfo.InvariantCulture) + "\"}");
        string output = game.Start("wait 1.5", "tap mainMenuPlayButton", "wait 3", "pref bucksTimer", "pref dailyRuns", "pref dailyRunsSpins",
            "pref dailyRunsTotal", "quit");
        // The timer must be rewritten to a moment within the last minute, which is what the local
        // server reported.
        DateTime timer = DateTime.Parse(Regex.Match(output, "bucksTimer = (.*)").Groups[1].Value.Trim(), CultureInfo.InvariantCulture);
        Assert.InRange(timer, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        // The trailing newline ensures the value is exactly 0 and not the start of a larger
        // number.
        Assert.Contains("dailyRuns = 0\n", output);
        Assert.Contains("dailyRunsSpins = 0\n", output);
        Assert.Contains("dailyRunsTotal = 0\n", output);
    }
}

/// <summary>The rules a run rests on, on parts made in this process: tile choice by weights and distance, turn tiles and their
/// exits, the track taking tiles from the pool ahead of the runner and giving them back behind, and the pieces on the track:
/// pooled props, fat guys, roof ramps, gnomes and the prototype world's tiles.</summary>
[Collection("In-process game objects")]
public class RunRules
{
    /// <summary>
    /// Exposes the weight loader's setup and parsing, so a table can be loaded from a string
    /// without the content server.
    /// </summary>
    class Weights : FetchTileWeights
    {
        public static void Load(string text)
        {
            // A copy made before in this process would keep its own weights: it makes way for these.
            if (GetInstance != null) { Destroy(GetInstance.gameObject); Engine.Step(); }
            var weights = Part<Weights>("weights");
            weights.Awake();
            // Maps each enum member's name to its value, so that "*CarRow*" in the text resolves
            // to Tile.TileType.CarRow.
            weights.typeNames = new Dictionary<string, Tile.TileType>();
            foreach (Tile.TileType t in Enum.GetValues(typeof(Tile.TileType))) weights.typeNames[t.ToString()] = t;
            weights.Parse(text);
        }
    }

    /// <summary>
    /// Reuses one runner across tests and creates it only if there is none. With StartDistance at
    /// 0, the given metres decide which distance band applies.
    /// </summary>
    static PlayerController RunnerAt(float metres)
    {
        if (PlayerController.myInstance == null) PlayerController.myInstance = Part<PlayerController>("runner");
        PlayerController.myInstance.StartDistance = 0;
        PlayerController.myInstance.RunDistance = metres;
        return PlayerController.myInstance;
    }

    /// <summary>
    /// Draws 2000 tiles and counts each type. With Straight weighted 3 and Turn weighted 1, Turn is
    /// expected about 500 times, and the callers allow 400 to 600.
    /// </summary>
    static Dictionary<Tile.TileType, int> Picks(TileGenerator.TileSet set, bool allowTurns, bool afterObstacle)
    {
        var picks = new Dictionary<Tile.TileType, int>();
        for (int i = 0; i < 2000; i++)
        {
            Tile.BuildInfo b = TileWeightManager.GetTile(set, Tile.TileFormat.any, allowTurns, afterObstacle);
            picks[b._type] = (picks.TryGetValue(b._type, out int n) ? n : 0) + 1;
        }
        return picks;
    }

    [Fact]
    public void TilesArePickedByTheWeightsOfTheDistanceBandOrOfTheirSet()
    {
        Weights.Load("{0}\n*Straight*[3]\n*Turn*[1]\n*ringBalance*[90]\n{500}\n*Straight*[1]\n*CarRow*[1]\n*JumpAvoidDeath*[2]\n{Roof}\n*ToYard*[1]\n");
        // A fixed seed makes the counts repeat from run to run.
        UnityEngine.Random.InitState(7);
        RunnerAt(100);
        var start = Picks(TileGenerator.TileSet.Road, true, false);
        // Only the types weighted in band 0 are drawn; the ringBalance line is read into a field
        // instead of becoming a tile type.
        Assert.Equal(new[] { Tile.TileType.Straight, Tile.TileType.Turn }, start.Keys.OrderBy(k => k));
        Assert.InRange(start[Tile.TileType.Turn], 400, 600);
        Assert.Equal(90, TileWeightManager._instance.ringBalance);
        // With turns disallowed, only Straight is left to draw.
        Assert.Equal(new[] { Tile.TileType.Straight }, Picks(TileGenerator.TileSet.Road, false, false).Keys);

        // Past 500 m the 500 band's weights apply; after an obstacle only a free tile may follow; roofs have their own table.
        RunnerAt(650);
        var later = Picks(TileGenerator.TileSet.Road, true, false);
        // In the 500 band, JumpAvoidDeath has 2 of 4 weight (about 1000 draws) and CarRow has 1 of
        // 4 (about 500).
        Assert.InRange(later[Tile.TileType.JumpAvoidDeath], 900, 1100);
        Assert.InRange(later[Tile.TileType.CarRow], 400, 600);
        // After an obstacle only Straight comes, even though the band weights other types.
        Assert.Equal(new[] { Tile.TileType.Straight }, Picks(TileGenerator.TileSet.Road, true, true).Keys);
        Assert.Equal(new[] { Tile.TileType.ToYard }, Picks(TileGenerator.TileSet.RoofTerrain, true, false).Keys);
        // A terrain request on the Yard set yields TerrainTile from the YardTerrain set.
        Assert.Equal(Tile.TileType.TerrainTile, TileWeightManager.GetTile(TileGenerator.TileSet.Yard, Tile.TileFormat.terrain, true)._type);
        Assert.Equal(TileGenerator.TileSet.YardTerrain, TileWeightManager.GetTile(TileGenerator.TileSet.Yard, Tile.TileFormat.terrain, true)._tileSet);
    }

    [Fact]
    public void TheTrackTakesTilesAheadFromThePoolTurnsThemAndGivesThemBackBehind()
    {
        Time.timeScale = 1;
        PlayerController runner = RunnerAt(0);
        runner.transform.position = new Vector3(0, -1.5f, 0);
        TilePoolManager pool = null;
        TileGenerator track = null;
        // The pool's lists are filled before TileGenerator is added, so the first stepped frame's
        // start-up finds them.
        Engine.RunBuilding(() =>
        {
            pool = PoolManager();
            pool.roadPaths = Resources.LoadAll("Tiles/Road", typeof(Tile)).Cast<Tile>().ToList();
            // Every other set gets an empty list, so only road tiles are pooled.
            pool.roofPaths = pool.yardPaths = pool.roadTerrain = pool.roofTerrain = pool.yardTerrain = new List<Tile>();
            pool.roadAccessories = pool.roofAccessories = pool.yardAccessories = new List<TileAccessory>();
            pool.ringGroupPrefab = Resources.Load<RingGroup>("Prefabs/RingGroup");
            track = pool.gameObject.AddComponent<TileGenerator>();
        });
        Engine.Step();
        List<Tile> straights = pool.nameToTileDict.Values.SelectMany(copies => copies).Where(t => t.myType == Tile.TileType.Straight).ToList();
        // Counts the straights currently waiting in the road pool.
        Func<int> pooled = () => pool.tileSetToPool[TileGenerator.TileSet.Road][Tile.TileType.Straight].Count;
        try
        {
            // Off the run the track is laid in straights: the runner's tile and five ahead, 20 m apart.
            Assert.Equal(straights.Count - 6, pooled());
            Assert.Equal(new Vector3(0, -1.5f, 0), track.currentTileCenter);
            Assert.Equal(new Vector3(0, -1.5f, 20), track.nextTile.transform.position);
            Assert.Equal(new[] { 0f, 20f, 40f, 60f, 80f, 100f }, straights.Where(t => !t.available).Select(t => t.transform.position.z).OrderBy(z => z));

            // Three tiles on, one tile stays behind the runner; the two before it are back in the pool, and two more lie ahead.
            runner.transform.position = new Vector3(0, -1.5f, 61);
            Engine.Step();
            Assert.Equal(new Vector3(0, -1.5f, 60), track.currentTileCenter);
            // Seven tiles are out: one behind the runner's tile at 60 and two more added ahead, at
            // 120 and 140.
            Assert.Equal(new[] { 40f, 60f, 80f, 100f, 120f, 140f, 160f }, straights.Where(t => !t.available).Select(t => t.transform.position.z).OrderBy(z => z));
            // Tiles given back are parked at the pool position.
            Assert.All(straights.Where(t => t.available), t => Assert.Equal(pool.poolPosition, t.transform.position));

            // A left turn laid facing +x (a quarter turn clockwise) opens forward and left in world terms, and comes back unturned.
            Tile turn = pool.nameToTileDict["RoadTurnLeft"][0];
            // With 90 applied, the left turn's exits shift a quarter turn: back becomes left and
            // left becomes forward.
            track.RotateTile(turn, TileGenerator.Direction.R, 90);
            Assert.Equal(90, turn.rotation);
            Assert.True(turn.exitForward && turn.exitLeft && !turn.exitBack && !turn.exitRight);
            // With 180 applied, the exits point back and right.
            track.RotateTile(turn, TileGenerator.Direction.R, 180);
            Assert.True(turn.exitBack && turn.exitRight && !turn.exitForward && !turn.exitLeft);
            // The turn is taken out of its pool list, as a laid tile would be, before ResetTile
            // gets it.
            pool.tileSetToPool[TileGenerator.TileSet.Road][Tile.TileType.Turn].Remove(turn);
            pool.ResetTile(turn, track);
            // Reset undoes the rotation, so the exits return to back and left and the tile is
            // marked available again.
            Assert.Equal(0, Mathf.RoundToInt(turn.transform.eulerAngles.y));
            Assert.True(turn.exitBack && turn.exitLeft && !turn.exitForward && !turn.exitRight && turn.available);
        }
        finally
        {
            // Unity carries out Destroy at the end of the frame, so the Step that follows clears
            // the pool, every tile copy and the ring groups before the next test.
            UnityEngine.Object.Destroy(pool.gameObject);
            foreach (List<Tile> copies in pool.nameToTileDict.Values) foreach (Tile t in copies) UnityEngine.Object.Destroy(t.gameObject);
            foreach (RingGroup g in pool.ringGroups) UnityEngine.Object.Destroy(g.gameObject);
            Engine.Step();
        }
    }

    /// <summary>A pool manager, awake, with the pool places and the settings its Start looks up.</summary>
    static TilePoolManager PoolManager()
    {
        // Creates the pool holders when they are absent or have been destroyed by an earlier test.
        foreach (ObjectFinder.ObjectName n in new[] { ObjectFinder.ObjectName.Pool, ObjectFinder.ObjectName.AccessoryPool })
            if (!ObjectFinder.mapping.ContainsKey(n) || ObjectFinder.mapping[n] == null) ObjectFinder.mapping[n] = new GameObject(n.ToString());
        if (FetchSettings.GetInstance == null) new GameObject("FetchSettings").AddComponent<FetchSettings>();
        return Part<TilePoolManager>("TilePoolManager", true);
    }

    [Fact]
    public void PooledTilesAndPropsWithMovablePartsOnAChildGoBackAndACarRowWithoutACarEndsThePit()
    {
        RunnerAt(0);
        // Prefabs lie under an inactive holder, as assets do: their copies wake, they don't.
        var prefabs = new GameObject("prefabs");
        prefabs.SetActive(false);
        // Each prefab gets a child named "props" carrying a ResetPhysicsObject with an empty list,
        // so its movable parts sit on a child and not on the root.
        Func<string, GameObject> withProps = name =>
        {
            var go = new GameObject(name);
            go.transform.parent = prefabs.transform;
            var props = new GameObject("props");
            props.transform.parent = go.transform;
            props.AddComponent<ResetPhysicsObject>().objects = new List<Transform>();
            return go;
        };
        var tile = withProps("RoadStraight").AddComponent<Tile>();
        // One copy per prefab, which is why a second request from the pool comes back null.
        tile.numberToAddToPool = 1;
        tile.myType = Tile.TileType.Straight;
        tile.sceneryObjects = new List<Renderer>();
        tile.rigidBodies = new List<Rigidbody>();
        tile.colliders = new List<Collider>();
        var cone = withProps("Cone").AddComponent<TileAccessory>();
        // The cone may only go on StumbleSide tiles, at its single placement.
        cone.goesOnTileType = Tile.TileType.StumbleSide;
        cone.possiblePlacements.Add(Vector3.zero);
        TilePoolManager pool = PoolManager();
        pool.roadPaths = new List<Tile> { tile };
        pool.roadAccessories = new List<TileAccessory> { cone };
        pool.roofPaths = pool.yardPaths = pool.roadTerrain = pool.roofTerrain = pool.yardTerrain = new List<Tile>();
        pool.roofAccessories = pool.yardAccessories = new List<TileAccessory>();
        pool.ringGroupPrefab = Resources.Load<RingGroup>("Prefabs/RingGroup");
        TileAccessory placed = null;
        try
        {
            pool.InitializePools(null);
            // No car for the car row: the straight it was to go on comes without the pit; then the pool is dry.
            Weights.Load("{0}\n*CarRow*[1]\n");
            // With CarRow as the only weighted type and no car among the accessories, the only
            // copy comes out as a plain straight with no pit.
            Tile straight = pool.GetTileFromPool(Vector3.zero, TileGenerator.TileSet.Road);
            Assert.Equal(Tile.TileType.Straight, straight.currentType);
            Assert.False(straight.continuePit);
            Assert.Null(pool.GetTileFromPool(Vector3.zero, TileGenerator.TileSet.Road));

            // Back in the pool, out with a cone at the side, and back again with it.
            pool.ResetTile(straight, null);
            Weights.Load("{0}\n*StumbleSide*[1]\n");
            // The copy given back is the same one handed out again, this time carrying the cone.
            Assert.Same(straight, pool.GetTileFromPool(Vector3.zero, TileGenerator.TileSet.Road));
            placed = straight.accessory;
            Assert.False(placed.GetIsInPool());
            pool.ResetTile(straight, null);
            // Resetting the tile also returns its accessory to the pool.
            Assert.True(placed.GetIsInPool());
        }
        finally
        {
            foreach (List<Tile> copies in pool.nameToTileDict.Values) foreach (Tile t in copies) UnityEngine.Object.Destroy(t.gameObject);
            foreach (RingGroup g in pool.ringGroups) UnityEngine.Object.Destroy(g.gameObject);
            foreach (GameObject go in new[] { pool.gameObject, prefabs, placed?.gameObject }) UnityEngine.Object.Destroy(go);
            Engine.Step();
        }
    }

    [Fact]
    public void ARoofTileFirstEnabledBesideTheRunnerChecksWhichSideAOneAnimationFatGuyIsOn()
    {
        PlayerController runner = RunnerAt(0);
        runner.transform.position = Vector3.zero;
        runner.moveDirection = Vector3.forward;
        TilePoolManager pool = PoolManager();
        // With the timer at 0 the fat guy's check runs when the tile is enabled. The fat guy sits
        // 2 units to the runner's left, with one animation only.
        pool.fatGuyTimer = 0;
        var tile = Part<Tile>("RoofStraight");
        tile.myTileSet = TileGenerator.TileSet.Roof;
        tile.sceneryObjects = new List<Renderer>();
        var fatGuy = new GameObject("fat guy");
        fatGuy.transform.parent = tile.transform;
        fatGuy.transform.localPosition = new Vector3(-2, 0, 0);
        fatGuy.AddComponent<Animation>();
        tile.fatGuy = fatGuy.AddComponent<FatGuyScript>();
        tile.fatGuy.oneAnimationOnly = true;
        // The game prints errors to the console as "EXCEPTION" lines, so the console is captured
        // while the tile is enabled.
        TextWriter console = Console.Out, log = new StringWriter();
        Console.SetOut(log);
        try { tile.gameObject.SetActive(true); }
        finally
        {
            // The console is restored before asserting, even if enabling the tile threw.
            Console.SetOut(console);
            UnityEngine.Object.Destroy(tile.gameObject);
            UnityEngine.Object.Destroy(pool.gameObject);
            Engine.Step();
        }
        Assert.DoesNotContain("EXCEPTION", log.ToString());
    }

    [Fact]
    public void ARoofRampLiftsTheRunnerOnlyWhileHeIsInItOneLoopAtATimeAndTheSameOnEveryEntry()
    {
        // AscToRoof writes the lift into groundPos and PhysicsTerrain writes it into offsetY. Both
        // get the same checks.
        foreach (Type rampType in new[] { typeof(AscToRoof), typeof(PhysicsTerrain) })
        {
            var runner = Part<Controller>("runner");
            runner.transform.position = new Vector3(0, 0, 5);
            Collider body = runner.gameObject.AddComponent<BoxCollider>();
            var ahead = new GameObject("ahead");
            ahead.transform.parent = runner.transform;
            ahead.transform.localPosition = new Vector3(0, 0, 8);
            Transform start = new GameObject("start").transform, end = new GameObject("end").transform;
            // The ramp climbs from height 1 at z 0 to height 5 at z 10, and the runner starts at z
            // 5, between the two.
            start.position = new Vector3(0, 1, 0);
            end.position = new Vector3(0, 5, 10);
            var ramp = new GameObject("ramp");
            dynamic fields = ramp.AddComponent(rampType);
            fields.roofStart = start;
            fields.roofEnd = end;
            Func<float> height = () => rampType == typeof(AscToRoof) ? runner.groundPos : runner.offsetY;
            // -7 lies outside the ramp's range, so any lift written afterwards would show.
            Action setAside = () => runner.groundPos = runner.offsetY = -7;
            try
            {
                // RequireReceiver makes the call fail if the component has no handler by that
                // name.
                ramp.SendMessage("OnTriggerEnter", body, SendMessageOptions.RequireReceiver);
                float first = height();
                Assert.InRange(first, 1.1f, 4.9f);
                ramp.SendMessage("OnTriggerExit", body, SendMessageOptions.RequireReceiver);
                setAside();
                Engine.Step();
                // After the runner exits, a stepped frame must leave the value at -7: nothing is
                // lifted outside the ramp.
                Assert.Equal(-7f, height());

                ramp.SendMessage("OnTriggerEnter", body, SendMessageOptions.RequireReceiver);
                // Entering again gives the same height to three decimals.
                Assert.Equal(first, height(), 3);
                // A collider of the runner further on enters: its loop alone goes on when the body falls more than a span behind.
                ramp.SendMessage("OnTriggerEnter", ahead.AddComponent<BoxCollider>(), SendMessageOptions.RequireReceiver);
                // The body moves to z -2, behind the ramp's start, while the collider 8 units
                // ahead is still inside. The height must still fall within the ramp's range.
                runner.transform.position = new Vector3(0, 0, -2);
                Engine.Step();
                Assert.InRange(height(), 1.1f, 4.9f);
            }
            finally
            {
                foreach (GameObject go in new[] { ramp, runner.gameObject, start.gameObject, end.gameObject }) UnityEngine.Object.Destroy(go);
                Engine.Step();
            }
        }
    }

    [Fact]
    public void AGnomeStoppedMidHopStaysOnTheGround()
    {
        Time.timeScale = 1;
        var gnome = Part<GnomeHop>("gnome", true);
        try
        {
            gnome.StartHopping();
            // Steps at most 60 frames, stopping once the gnome is 0.1 up, so the stop below comes
            // mid-hop.
            for (int i = 0; i < 60 && gnome.transform.localPosition.y < 0.1f; i++) Engine.Step();
            Assert.True(gnome.hopping);
            gnome.StopHopping();
            for (int i = 0; i < 30; i++) Engine.Step();
            // Thirty frames after stopping, the gnome must be back at height 0, to four decimals.
            Assert.Equal(0f, gnome.transform.localPosition.y, 4);
        }
        finally
        {
            UnityEngine.Object.Destroy(gnome.gameObject);
            Engine.Step();
        }
    }

    [Fact]
    public void ThePrototypeWorldFindsLayersByNameTakesAPickNoSpacingAllowsAndGivesReusedTilesNewObstacles()
    {
        var world = Part<WorldManager>("world");
        // A single layer, so every pick the world makes is index 0.
        world.LayerData = new[] { new WorldManager.LayeringOrder { pathToData = "none", layerName = "yard", defaultStartObj = "", defaultEndObj = "" } };
        world.currentState = new WorldManager.cState();
        world.selectionHistory = "";
        var obstacles = Part<ObstacleManager>("obstacles");
        obstacles.mgr = world;
        var hurdle = new GameObject("hurdle");
        // A single obstacle with probability 1, so each placement picks the hurdle.
        obstacles.layers = new[] { new ObstacleManager.ObstaclesLayers { obstacles = new[] { new ObstacleManager.ObstaclesLayers.Obstacle { obstacleObj = hurdle, ObjProbability = 1 } } } };
        obstacles.layers[0].computeInternal();
        var tile = Part<TileBase>("tile");
        tile.o_mgr = obstacles;
        tile.supportObstacles = tile.rq_taskScheduler = true;
        // Counts the tile's descendants named after the hurdle, which is how obstacles placed on
        // it show up.
        Func<int> hurdles = () => tile.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("hurdle"));
        try
        {
            world.gameObject.SetActive(true);
            Assert.Equal(world.objectPool.staticPoolIndex, world.objectPool.objectPool.getInstanceID("Static"));
            // The layer's only tile keeps one pick between its uses, and none is laid yet: the pick is queued all the same.
            world.objectPropriety[0] = new[] { new WorldManager.ObjectPropriety { backTracking = true, minLength = 1 } };
            world.exitPoints = tile.gameObject;
            // generatePath returns false, yet "0" is recorded in the selection history, so the
            // pick was queued.
            Assert.False(world.generatePath(1));
            Assert.Equal("0", world.selectionHistory);

            tile.gameObject.SetActive(true);
            Engine.Step();
            Assert.Equal(1, hurdles());
            // Collecting the tile and enabling it again reuses it. The count stays at one, so the
            // reused tile carries a single hurdle, not one stacked on the old one.
            tile.collect();
            Engine.Step();
            tile.gameObject.SetActiveRecursively(true);
            Assert.Equal(1, hurdles());
        }
        finally
        {
            foreach (GameObject go in new[] { world.gameObject, obstacles.gameObject, tile.gameObject, hurdle }) UnityEngine.Object.Destroy(go);
            Engine.Step();
        }
    }
}
