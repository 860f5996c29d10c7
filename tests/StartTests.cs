using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
    static string[] Shows(string output)
    {
        return Regex.Split(output, "-- showing at ").Skip(1).ToArray();
    }

    [Fact]
    public void FirstStartHidesTheLoadingScreenOnceTheGameIsLoaded()
    {
        string output = new GameRun().Start("frames 1", "show", "frames 3", "show", "quit");
        Assert.Contains("LOG: Social authentication FAILED in load scene....", output);
        Assert.Contains("LOG: InitialLoad.Load - load main scene", output);
        Assert.Contains("LOG: InitialLoad.Load - update visibility after 0.02", output);
        Assert.Contains("LOG: InitialLoad.UpdateVisibility, active == False", output);
        string[] shows = Shows(output);
        Assert.Contains("loadingText: Loading.", shows[0]);
        Assert.DoesNotContain("loadingText", shows[1]);
        Assert.DoesNotContain("EXCEPTION", output);
    }

    [Fact]
    public void LaterStartKeepsTheScreenUpWhileTheCaptionCycles()
    {
        var game = new GameRun();
        game.SavePrefs("{\"StartupCount\":1}");
        string output = game.Start("frames 2", "show", "frames 7", "show", "frames 7", "show", "frames 7", "show", "wait 1", "show", "pref StartupCount", "quit");
        Assert.Contains("LOG: InitialLoad.Load - update visibility after 1.4", output);
        string[] captions = Shows(output).Take(4).Select(s => Regex.Match(s, "loadingText: (Loading\\.*)").Groups[1].Value).ToArray();
        for (int i = 1; i < captions.Length; i++)
            Assert.Equal(captions[i - 1].Length == 10 ? 8 : captions[i - 1].Length + 1, captions[i].Length);
        Assert.DoesNotContain("loadingText", Shows(output)[4]);
        Assert.Contains("StartupCount = 1", output);
    }
}
