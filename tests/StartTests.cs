/*
 * Two tests feed scripted commands to a GameRun and check its log and the text captured at each
 * "show": a first start with no saved prefs, and a later start seeded with saved prefs.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartHidesTheLoadingScreenOnceTheGameIsLoaded()
    {
        string output = new GameRun().Start("frames 1", "show", "frames 3", "show", "quit");
        Assert.Contains("LOG: Social authentication FAILED in load scene....", output);
        Assert.Contains("LOG: InitialLoad.Load - load main scene", output);
        // On a first start the visibility update is due after 0.02, so it has already run by the
        // second show.
        Assert.Contains("LOG: InitialLoad.Load - update visibility after 0.02", output);
        Assert.Contains("LOG: InitialLoad.UpdateVisibility, active == False", output);
        string[] shows = GameRun.Shows(output);
        Assert.Contains("loadingText: Loading.", shows[0]);
        Assert.DoesNotContain("loadingText", shows[1]);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    /// <summary>On a later start the screen waits 1.4 s; the launch-ad check of the menu (GameHud.HandleLaunch) shows and
    /// hides it at about 0.3 s, as no ad is there to wait for.</summary>
    [Fact]
    public void LaterStartKeepsTheScreenUpWhileTheCaptionCycles()
    {
        var game = new GameRun();
        // A saved StartupCount of 1 makes this run count as a later start.
        game.SavePrefs("{\"StartupCount\":1}");
        string output = game.Start("frames 2", "show", "frames 6", "show", "wait 2", "show", "pref StartupCount", "quit");
        Assert.Contains("LOG: InitialLoad.Load - update visibility after 1.4", output);
        string[] shows = GameRun.Shows(output);
        Assert.Contains("loadingText: Loading.\n", shows[0]);
        // The caption gained a dot between the two shows, so it cycles while the screen stays up.
        Assert.Contains("loadingText: Loading..\n", shows[1]);
        // "wait 2" runs past the 1.4 delay, so the screen is hidden by the third show.
        Assert.DoesNotContain("loadingText", shows[2]);
        // The "pref StartupCount" command prints the stored count, which still reads 1 after this
        // run.
        Assert.Contains("StartupCount = 1", output);
    }
}
