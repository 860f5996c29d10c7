/*
 * End-to-end menu tests drive a GameRun with scripted commands and check its text output, while
 * MenuRules builds sound and pause-menu objects in this process and steps the engine directly.
 * MenuTests seed saved prefs through Returning and run commands such as wait, tap, key, slide,
 * show, pref and quit. They then pick out particular show output with Last or GameRun.Shows. A run
 * that quits early never echoes its later commands, which some tests assert.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Saves prefs with StartupCount 1 plus the given float entries, to stand for a later start;
    /// for example, floats "bestScore":4800 becomes the JSON object {"bestScore":4800}.
    /// </summary>
    static GameRun Returning(string floats = "")
    {
        var game = new GameRun();
        game.SavePrefs("{\"StartupCount\":1}", "{" + floats + "}");
        return game;
    }

    /// <summary>
    /// Returns the output from the last echoed "&gt; command" onward. If the command never echoed,
    /// LastIndexOf gives -1 and Substring throws.
    /// </summary>
    static string Last(string output, string command)
    {
        return output.Substring(output.LastIndexOf("> " + command));
    }

    [Fact]
    public void ALaterStartShowsTheMenuBehindTheBetaExpiredDialog()
    {
        string output = Returning().Start("wait 2", "show", "quit");
        string show = Last(output, "show");
        Assert.Contains("panel timeBombDialog", show);
        Assert.Contains("timeBombDialogTitle: Beta Expired!", show);
        Assert.Contains("panel mainMenuPanel\n  button mainMenuPlayButton", show);
        Assert.Contains("versionText: v1.0.0", show);
        Assert.Contains("spinnerBadgeCount: 1", show);
        Assert.Contains("playing: menu", show);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void TheBetaExpiredOkQuits()
    {
        string output = Returning().Start("wait 1", "tap timeBombDialogOk", "show", "quit");
        Assert.Contains("TIME BOMBED", output);
        // Tapping OK quits the game, so the show command is never echoed.
        Assert.DoesNotContain("> show", output);
    }

    [Fact]
    public void TheMenuLeadsToOptionsAndStatsAndBack()
    {
        GameRun game = Returning("\"bestScore\":4800");
        string output = game.Start("wait 2", "tap mainMenuOptionsButton", "wait 1", "show", "tap optionsMainMenuButton", "wait 1", "show",
            "tap mainMenuStatsButton", "wait 1", "show", "tap statsMainMenuButton", "wait 1", "show", "quit");
        string[] shows = GameRun.Shows(output);
        Assert.Contains("panel optionsPanel", shows[0]);
        Assert.DoesNotContain("panel optionsPanel", shows[1]);
        Assert.Contains("panel statsPanel", shows[2]);
        // The 4800 seeded through Returning appears as the stats screen's high score.
        Assert.Contains("hiScoreText: 4800", shows[2]);
        Assert.Contains("multiplierText: 10*", shows[2]);
        Assert.DoesNotContain("panel statsPanel", shows[3]);
        Assert.Contains("panel mainMenuPanel", shows[3]);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void BackOnTheMenuAsksBeforeQuitting()
    {
        string output = Returning().Start("wait 2", "key Escape", "show", "tap dialogNo", "show", "key Escape", "tap dialogYes", "show", "quit");
        string[] shows = GameRun.Shows(output);
        Assert.Contains("dialogMessage: Are you sure you want to leave the game?", shows[0]);
        Assert.DoesNotContain("panel dialog\n", shows[1]);
        Assert.Contains("timeBombDialogTitle: Beta Expired!", shows[1]);
        // The second Escape followed by dialogYes quits the game, so the third show never runs and
        // only two shows appear.
        Assert.Equal(2, shows.Length);
    }

    [Fact]
    public void OptionsAreSavedAndHoldAtTheNextStart()
    {
        GameRun game = Returning();
        string run = game.Start("wait 2", "tap mainMenuOptionsButton", "tap soundToggleButton", "slide musicSlider 0.5", "tap subtitleOffButton", "tap tutorialOffButton",
            "tap optionsMainMenuButton", "wait 1", "tap mainMenuPlayButton", "wait 20", "show", "quit");
        // The switch holds for a run in the same session.
        Assert.Contains("[GameHud] Regular game started", run);
        Assert.DoesNotContain("tutorialText", GameRun.Shows(run)[0]);
        // A second Start on the same GameRun checks that the choices survive into a new start.
        // Each pref command prints a "name = value" line, so 0 and 0.5 confirm the toggles and the
        // slider held.
        string output = game.Start("wait 2", "pref SoundVolume", "pref MusicVolume", "pref ShowSubtitles", "pref ShowTutorial", "quit");
        Assert.Contains("SoundVolume = 0\n", output);
        Assert.Contains("MusicVolume = 0.5\n", output);
        Assert.Contains("ShowSubtitles = 0\n", output);
        Assert.Contains("ShowTutorial = 0\n", output);
    }
}

/// <summary>The sound rules, on a SoundManager made in this process, and the pause menu's show/hide button.</summary>
[Collection("In-process game objects")]
public class MenuRules
{
    /// <summary>
    /// Each test gets its own SoundManager on a fresh GameObject. The Collection attribute keeps
    /// these tests from running in parallel with other tests in the same collection, which step the
    /// same in-process Engine.
    /// </summary>
    static SoundManager Sounds()
    {
        return new GameObject("sounds").AddComponent<SoundManager>();
    }

    [Fact]
    public void MutingSilencesGameSoundsButNotTheGuiOrMusic()
    {
        SoundManager sounds = Sounds();
        AudioSource thud = sounds.PlaySoundNoSource(new AudioClip { name = "thud" }, 0.5f, SoundManager.SoundType.Environment);
        AudioSource click = sounds.PlaySoundNoSource(new AudioClip { name = "click" }, 0.5f, SoundManager.SoundType.GUISounds);
        AudioSource music = sounds.PlaySoundLoopingNoSource(new AudioClip { name = "music" }, SoundManager.SoundType.Music, true);
        sounds.MuteGameSound();
        Assert.True(thud.mute);
        // Only the Environment sound is muted; the GUISounds and Music sources stay unmuted.
        Assert.False(click.mute || music.mute);
        sounds.UnmuteGameSound();
        Assert.False(thud.mute);
    }

    [Fact]
    public void MusicPlaysItsIntroThenItsLoop()
    {
        SoundManager sounds = Sounds();
        var intro = new AudioClip { name = "intro", length = 0.1f };
        var loop = new AudioClip { name = "loop" };
        sounds.PlayMusic(intro, loop);
        Assert.True(sounds.IsPlaying(intro));
        // The test relies on ten engine steps lasting longer than the intro's 0.1-second length.
        for (int i = 0; i < 10; i++) Engine.Step();
        Assert.True(sounds.IsPlaying(loop));
        Assert.False(sounds.IsPlaying(intro));
    }

    [Fact]
    public void OneTapOnThePauseResumeButtonHidesThePauseMenu()
    {
        var menu = new GameObject("hideGuiRuleMenu").AddComponent<UIBistateInteractivePanel>();
        var hide = new GameObject("hideGuiRuleButton").AddComponent<HideGuiButton>();
        hide.pauseResumeButton = hide.gameObject.AddComponent<UIButton>();
        hide.pauseMenu = menu;
        menu.BringIn();
        Engine.Step();
        // The tap goes to the object that carries both the HideGuiButton and the UIButton set as
        // its pauseResumeButton.
        EZGUIHost.Tap("hideGuiRuleButton");
        Assert.False(menu.IsShowing);
    }
}
