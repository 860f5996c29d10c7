// Stand-in for Unity's static services (Time, Application, Debug, Screen, SystemInfo, Input, PlayerPrefs): written for this
// project, not Unity's code. The start (host/) feeds Input and reads Application.quit requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        static float scaledDelta;
        internal static float levelLoadTime;
        internal static bool inFixedStep;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = Engine.FrameTime;
        public static float time { get; private set; }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : scaledDelta; } }
        public static float fixedTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static int frameCount { get { return Engine.frameCount; } }
        /// <summary>
        /// Each frame adds the fixed Engine.FrameTime: scaled by timeScale for deltaTime and time,
        /// and unscaled for realtimeSinceStartup. Unity instead measures the wall-clock time that
        /// passed. fixedTime simply equals time.
        /// </summary>
        internal static void Advance()
        {
            scaledDelta = Engine.FrameTime * timeScale;
            time += scaledDelta;
            fixedTime = time;
            realtimeSinceStartup += Engine.FrameTime;
        }
    }

    public enum RuntimePlatform { IPhonePlayer, Android }
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>Setting GAME_DATA (default ./save): where PlayerPrefs and the game's files live.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA") ?? "save");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string temporaryCachePath { get { return persistentDataPath; } }
        /// <summary>Setting GAME_PLATFORM (Android unless it names another RuntimePlatform, e.g. IPhonePlayer).</summary>
        public static RuntimePlatform platform
        {
            get
            {
                RuntimePlatform p;
                return Enum.TryParse(Environment.GetEnvironmentVariable("GAME_PLATFORM"), true, out p) ? p : RuntimePlatform.Android;
            }
        }
        public static NetworkReachability internetReachability
        {
            get { return WWW.ContentUrl != null ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }
        /// <summary>
        /// Starts at 30, unlike Unity, whose default is -1.
        /// </summary>
        public static int targetFrameRate { get; set; } = 30;
        public static void LoadLevel(string name) { Engine.LoadLevel(name); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.LoadLevelAdditive(name); }
        public static void OpenURL(string url) { Console.WriteLine("OPEN URL: " + url); }
        public static void Quit() { Engine.quitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine("LOG: " + message); }
        public static void LogWarning(object message) { Console.WriteLine("WARNING: " + message); }
        public static void LogError(object message) { Console.WriteLine("ERROR: " + message); }
        /// <summary>
        /// Draws nothing, unlike Unity, which draws the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }

    public enum ScreenOrientation { Portrait }
    public static class Screen
    {
        /// <summary>
        /// Fixed, settable fields, unlike Unity's read-only properties that report the actual
        /// display.
        /// </summary>
        public static int width = 640;
        public static int height = 960;
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return Environment.GetEnvironmentVariable("GAME_DEVICE_ID") ?? "device-0001"; } }
        /// <summary>
        /// A fixed 2048, unlike Unity, which reports the device's memory in megabytes.
        /// </summary>
        public static int systemMemorySize { get { return 2048; } }
    }

    public enum KeyCode
    {
        Escape, UpArrow, DownArrow, LeftArrow, RightArrow,
        A, D, E, Q, S, W
    }
    public enum TouchPhase { Began, Moved, Ended, Canceled }
    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>Input as the start's commands give it: touches and keys for the coming frames, and the tilt.</summary>
    public static class Input
    {
        static readonly Queue<Touch[]> touchFrames = new Queue<Touch[]>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly Queue<KeyCode> pressed = new Queue<KeyCode>();
        static HashSet<KeyCode> downThisFrame = new HashSet<KeyCode>();
        static Touch[] current = new Touch[0];
        public static bool multiTouchEnabled { get; set; }
        public static Vector3 acceleration { get; set; }
        public static Touch[] touches { get { return current; } }
        public static int touchCount { get { return current.Length; } }
        public static bool GetKey(KeyCode k) { return down.Contains(k); }
        public static bool GetKeyDown(KeyCode k) { return downThisFrame.Contains(k); }

        /// <summary>Queues one frame's touches (each later frame takes the next queued set).</summary>
        public static void QueueTouches(params Touch[] frame) { touchFrames.Enqueue(frame); }
        /// <summary>Queues a key that is down for one frame.</summary>
        public static void QueueKey(KeyCode k) { pressed.Enqueue(k); }
        static Input() { Engine.FrameStarted += NextFrame; }
        static void NextFrame()
        {
            current = touchFrames.Count > 0 ? touchFrames.Dequeue() : new Touch[0];
            down.Clear();
            downThisFrame = new HashSet<KeyCode>();
            // At most one queued key is taken per frame, and GetKey is true only in that frame,
            // unlike Unity, where GetKey stays true while the key is held.
            if (pressed.Count > 0) { KeyCode k = pressed.Dequeue(); down.Add(k); downThisFrame.Add(k); }
        }
    }
    public static class iPhoneInput
    {
        public static Vector3 acceleration { get { return Input.acceleration; } }
    }

    /// <summary>PlayerPrefs in a JSON file under Application.persistentDataPath ("int", "float" and "string" sections), written on Save and on quit.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return values;
                var file = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(FilePath));
                foreach (var p in file["int"]) values[p.Key] = p.Value.GetInt32();
                foreach (var p in file["float"]) values[p.Key] = p.Value.GetSingle();
                foreach (var p in file["string"]) values[p.Key] = p.Value.GetString();
                return values;
            }
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return Values.TryGetValue(key, out v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0); }
        public static float GetFloat(string key, float defaultValue) { object v; return Values.TryGetValue(key, out v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { object v; return Values.TryGetValue(key, out v) && v is string s ? s : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        public static void Save()
        {
            var file = new Dictionary<string, Dictionary<string, object>>();
            foreach (string section in new[] { "int", "float", "string" })
                file[section] = Values.Where(p => (p.Value is int ? "int" : p.Value is float ? "float" : "string") == section).ToDictionary(p => p.Key, p => p.Value);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(file, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
