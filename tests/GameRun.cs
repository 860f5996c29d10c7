using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>Starts the game as a player would, types the commands into it and gives back what it printed.</summary>
public sealed class GameRun
{
    public string Data { get; } = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

    public GameRun()
    {
        Directory.CreateDirectory(Data);
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(Data, true); } catch (IOException) { } };
    }

    /// <summary>Writes saved prefs before a start, as PlayerPrefs keeps them: JSON objects of ints, floats and strings.</summary>
    public void SavePrefs(string intsJson, string floatsJson = "{}", string stringsJson = "{}")
    {
        File.WriteAllText(Path.Combine(Data, "PlayerPrefs.json"), "{\"int\":" + intsJson + ",\"float\":" + floatsJson + ",\"string\":" + stringsJson + "}");
    }

    /// <summary>What each `show` printed, in order.</summary>
    public static string[] Shows(string output)
    {
        return Regex.Split(output, "-- showing at ").Skip(1).ToArray();
    }

    public string Start(params string[] commands)
    {
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Game.dll"))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        info.Environment["GAME_DATA"] = Data;
        foreach (var s in Settings) info.Environment[s.Key] = s.Value;
        using (Process p = Process.Start(info))
        {
            p.StandardInput.Write(string.Join("\n", commands) + "\n");
            p.StandardInput.Close();
            var error = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            if (!p.WaitForExit(300000)) { p.Kill(); throw new TimeoutException(output); }
            return output + error.Result;
        }
    }
}
