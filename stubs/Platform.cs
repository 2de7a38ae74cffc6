// Stand-in for the Unity engine's platform side (UnityEngine): time, keyboard and mouse input,
// cursor, log, quit, PlayerPrefs kept in a file, quality levels and one screen with fixed modes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A frame is 1/60 s.</summary>
    public static class Time
    {
        /// <summary>
        /// Fixed at 1/60 s here; Unity's deltaTime is the measured time of the last frame.
        /// </summary>
        public static readonly float deltaTime = 1f / 60, unscaledDeltaTime = 1f / 60, fixedDeltaTime = 1f / 60;
    }

    public enum KeyCode { W, A, S, D, UpArrow, DownArrow, LeftArrow, RightArrow, Space, LeftShift, LeftControl, Escape }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();
        static Vector2 mouse;

        /// <summary>Stand-in only: the keys held and the mouse move for the next frame.</summary>
        public static void Hold(IEnumerable<KeyCode> keys, Vector2 mouseMove = default)
        {
            held = new HashSet<KeyCode>(keys);
            mouse = mouseMove;
        }
        internal static void EndFrame()
        {
            last = held;
            held = new HashSet<KeyCode>();
            mouse = default;
        }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !last.Contains(key);
        /// <summary>
        /// Only "Jump" is known here, and an unknown button or axis name gives false or 0. Unity
        /// throws an ArgumentException for a name that is not set up in the Input Manager.
        /// </summary>
        public static bool GetButton(string buttonName) => buttonName == "Jump" && GetKey(KeyCode.Space);
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                // The keyboard axes jump straight to -1, 0 or 1 here; Unity's default axes ramp
                // toward these values over several frames.
                case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
                case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
                case "Mouse X": return mouse.x;
                case "Mouse Y": return mouse.y;
                default: return 0;
            }
        }
        static float Axis(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1 : 0;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
    }

    public static class PlayerPrefs
    {
        /// <summary>Stand-in only: the file that keeps the values between runs; tests point it elsewhere.</summary>
        public static string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "cliff-climb", "prefs.txt");
        static Dictionary<string, int> values;

        static Dictionary<string, int> Values => values ??= File.Exists(path)
            ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();
        internal static void Reload() => values = null;

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // Each SetInt writes the file at once here; Unity writes to disk on Save or when the
            // application quits.
            Save();
        }
        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, Values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class QualitySettings
    {
        public static readonly string[] names = { "Low", "Medium", "High" };
        static int level;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = index;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct RefreshRate
    {
        public uint numerator, denominator;
        public double value => (double)numerator / denominator;
        public override string ToString() => value.ToString();
    }

    public struct Resolution
    {
        public int width, height;
        public RefreshRate refreshRateRatio;
        internal Resolution(int width, int height)
        {
            this.width = width;
            this.height = height;
            refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 };
        }
    }

    /// <summary>One display whose own mode is its largest; the game's size and mode are set on it.</summary>
    public static class Screen
    {
        public static readonly Resolution[] resolutions = { new Resolution(1280, 720), new Resolution(1920, 1080), new Resolution(2560, 1440) };
        public static Resolution currentResolution => resolutions[resolutions.Length - 1];
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static FullScreenMode fullScreenMode { get; private set; }
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
        internal static void Reset() => SetResolution(currentResolution.width, currentResolution.height, FullScreenMode.Windowed, default);
        static Screen() => Reset();
    }
}
