// The start: the host's part that Unity played. It registers the scene builders, loads the first scene and runs the
// player loop as the typed commands say (see README).
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.RegisterScene("LoadGame", Scenes.LoadGame);
        Engine.RegisterScene("Game", Scenes.Game);
        Engine.LoadFirstScene("LoadGame");
        string line;
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try { Run(line); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) { Console.WriteLine("bad command: " + line); }
        }
        Quit();
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n && !Engine.quitRequested; i++) Engine.Step();
    }

    static void Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "frames": Frames(int.Parse(words[1])); break;
            case "wait": Frames((int)Math.Ceiling(float.Parse(words[1]) / Engine.FrameTime - 1e-3)); break;
            case "show": Show(); break;
            case "pref": Console.WriteLine(Pref(words[1])); break;
            case "quit": Application.Quit(); break;
            default: Console.WriteLine("unknown command: " + words[0]); break;
        }
    }

    static string Pref(string key)
    {
        if (!PlayerPrefs.HasKey(key)) return key + " is not set";
        string s = PlayerPrefs.GetString(key, null);
        if (s != null) return key + " = " + s;
        float f = PlayerPrefs.GetFloat(key, float.NaN);
        return key + " = " + (float.IsNaN(f) ? PlayerPrefs.GetInt(key).ToString() : f.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>Each active SpriteText as "name: text".</summary>
    static void Show()
    {
        Console.WriteLine("-- showing at " + Time.realtimeSinceStartup.ToString("0.00") + " s");
        foreach (SpriteText t in UnityEngine.Object.FindObjectsOfType(typeof(SpriteText)).Cast<SpriteText>())
            Console.WriteLine(t.name + ": " + t.Text);
    }

    static void Quit()
    {
        Engine.Broadcast("OnApplicationQuit", null);
        PlayerPrefs.Save();
        Console.WriteLine("QUIT");
    }
}
