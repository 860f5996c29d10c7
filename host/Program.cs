// The start: the host's part that Unity played. It registers the scene builders, loads the first scene and runs the
// player loop as the typed commands say (see README).
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // Invariant culture, on this thread and on threads made later, makes float.Parse read
        // "wait 0.5" the same way on every machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.RegisterScene("LoadGame", Scenes.LoadGame);
        Engine.RegisterScene("Game", Scenes.Game);
        Engine.LoadFirstScene("LoadGame");
        string line;
        // Commands are read from standard input until it ends or a quit is requested. The scenes
        // must be registered before LoadFirstScene names one of them.
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped and not echoed.
            if (line == "" || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            // A missing argument, a number that does not parse, or an unknown key name or swipe
            // direction only prints "bad command", and the loop goes on. Other exceptions are not
            // caught.
            try { Run(line); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) { Console.WriteLine("bad command: " + line); }
        }
        Quit();
    }

    static void Frames(int n)
    {
        // Stops early once a frame requests quit, so no frame runs after it.
        for (int i = 0; i < n && !Engine.quitRequested; i++) Engine.Step();
    }

    static void Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "frames": Frames(int.Parse(words[1])); break;
            // Seconds become whole frames, rounded up. If FrameTime were 0.02, "wait 0.05" gives
            // 2.5 − 0.001, so 3 frames, and "wait 0.04" gives 1.999, so 2. The small subtraction
            // keeps a quotient that float error puts just above a whole number from adding a
            // frame.
            case "wait": Frames((int)Math.Ceiling(float.Parse(words[1]) / Engine.FrameTime - 1e-3)); break;
            case "show": Show(); break;
            // The control name is the rest of the line, so it may hold spaces. A bare "tap" makes
            // Substring(4) throw ArgumentOutOfRangeException, which is reported as a bad command.
            case "tap": Console.WriteLine(EZGUIHost.Tap(line.Substring(4).Trim()) ? "tapped" : "no such control: " + words[1]); Frames(1); break;
            case "slide": Console.WriteLine(EZGUIHost.Slide(words[1], float.Parse(words[2])) ? "slid" : "no such slider: " + words[1]); Frames(1); break;
            case "key": Input.QueueKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); Frames(1); break;
            case "swipe": Swipe(words[1]); break;
            case "tilt": Input.acceleration = new Vector3(float.Parse(words[1]), 0, -1); break;
            case "pause": Engine.Broadcast("OnApplicationPause", true); break;
            case "resume": Engine.Broadcast("OnApplicationPause", false); Frames(1); break;
            case "pref": Console.WriteLine(Pref(words[1])); break;
            case "quit": Application.Quit(); break;
            default: Console.WriteLine("unknown command: " + words[0]); break;
        }
    }

    /// <summary>A swipe: a touch that begins mid-screen, moves and ends 200 pixels away over three frames.</summary>
    static void Swipe(string direction)
    {
        Vector2 d = direction == "left" ? new Vector2(-1, 0) : direction == "right" ? new Vector2(1, 0) : direction == "up" ? new Vector2(0, 1) : direction == "down" ? new Vector2(0, -1) : throw new ArgumentException(direction);
        var start = new Vector2(Screen.width / 2, Screen.height / 2);
        Input.QueueTouches(new Touch { phase = TouchPhase.Began, position = start });
        // Each step moves 100 pixels along the direction: deltaPosition is that step, and position
        // is the running total from the start.
        Input.QueueTouches(new Touch { phase = TouchPhase.Moved, position = start + d * 100, deltaPosition = d * 100 });
        Input.QueueTouches(new Touch { phase = TouchPhase.Ended, position = start + d * 200, deltaPosition = d * 100 });
        Frames(3);
    }

    /// <summary>
    /// The key is tried as a string first, with null as the default so that an absent string is
    /// told apart from an empty one. Then it is tried as a float, where NaN stands for no float,
    /// and last as an int.
    /// </summary>
    static string Pref(string key)
    {
        if (!PlayerPrefs.HasKey(key)) return key + " is not set";
        string s = PlayerPrefs.GetString(key, null);
        if (s != null) return key + " = " + s;
        float f = PlayerPrefs.GetFloat(key, float.NaN);
        return key + " = " + (float.IsNaN(f) ? PlayerPrefs.GetInt(key).ToString() : f.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>Each showing panel, then each active text that has something to read, as "name: text", without its colour
    /// markup (EZ GUI colours text inline with "[#RRGGBB]" tags and Color values written into it).</summary>
    static void Show()
    {
        Console.WriteLine("-- showing at " + Time.realtimeSinceStartup.ToString("0.00") + " s");
        foreach (string panel in EZGUIHost.ShowingPanels())
        {
            Console.WriteLine("panel " + panel);
            foreach (string control in EZGUIHost.PanelControls(panel)) Console.WriteLine("  button " + control);
        }
        foreach (string text in EZGUIHost.ActiveTexts())
        {
            // Removes tags such as "[#FF8000]" or "[#FF800080]" and "RGBA(...)" text, so
            // "[#FF0000]Lives 3" prints as "Lives 3".
            string plain = Regex.Replace(text, @"\[#[0-9A-Fa-f]{6,8}\]|RGBA\([^)]*\)", "");
            // A text ending in a colon, such as a bare "Score:" label, is left out.
            if (!plain.TrimEnd().EndsWith(":")) Console.WriteLine(plain);
        }
        var sounds = UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().Where(a => a.isPlaying && !a.mute && a.volume > 0).Select(a => a.clip.name).Distinct();
        if (sounds.Any()) Console.WriteLine("playing: " + string.Join(", ", sounds));
    }

    static void Quit()
    {
        Engine.Broadcast("OnApplicationQuit", null);
        // The quit broadcast comes first so that values written by its handlers are saved too.
        PlayerPrefs.Save();
        Console.WriteLine("QUIT");
    }
}
