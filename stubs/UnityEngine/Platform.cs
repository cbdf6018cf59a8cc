// Stand-in for Unity's Debug, Time, Application, Screen and Cursor.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message ?? "Null");
        /// <summary>
        /// The context is dropped; Unity uses it to point at the object in the Editor console.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + (message ?? "Null"));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + (message ?? "Null"));
        public static void LogError(object message, Object context) => LogError(message);
        /// <summary>
        /// Draws nothing, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0, bool depthTest = true) { }
    }

    public static class Time
    {
        internal const float Step = 1f / 60f;
        internal static double now, realtime, fixedAcc, fixedNow;
        /// <summary>
        /// Fixed steps default to 1/60 s here, against Unity's default of 0.02 s.
        /// </summary>
        static float dt, udt, scale = 1, fixedDt = Step;
        static bool inFixed;
        static int frames;

        internal static void Reset() { now = realtime = fixedAcc = fixedNow = 0; dt = udt = 0; scale = 1; fixedDt = Step; frames = 0; inFixed = false; }
        internal static void BeginFrame()
        {
            // Every frame lasts exactly 1/60 s of unscaled time, unlike Unity, which measures the
            // real time elapsed.
            frames++; udt = Step; dt = Step * scale;
            realtime += udt; now += dt; fixedAcc += dt;
        }
        internal static bool NextFixedStep()
        {
            if (fixedDt <= 0 || fixedAcc < fixedDt - 1e-7) return false;
            fixedAcc -= fixedDt; fixedNow += fixedDt; inFixed = true;
            return true;
        }
        internal static void EndFixed() { inFixed = false; }

        public static float deltaTime => inFixed ? fixedDt : dt;
        public static float unscaledDeltaTime => udt;
        public static float time => inFixed ? (float)fixedNow : (float)now;
        public static float unscaledTime => (float)realtime;
        public static float realtimeSinceStartup => (float)realtime;
        public static float fixedDeltaTime { get => fixedDt; set => fixedDt = value; }
        public static float timeScale { get => scale; set => scale = Math.Max(0, value); }
        public static int frameCount => frames;
    }

    public enum SystemLanguage
    {
        Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Portuguese = 28, Spanish = 34, Ukrainian = 38,
        ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public static class Application
    {
        public static bool isEditor => StandIn.IsEditor;
        /// <summary>
        /// Always true here; Unity reports false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static string persistentDataPath
        {
            get { var d = StandIn.DataFolder; Directory.CreateDirectory(d); return d; }
        }
        public static void Quit()
        {
            StandIn.QuitRequested = true;
            EngineCore.Quit();
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public struct DisplayInfo
    {
        public int width, height, refreshRate;
        public string name;
    }

    public static class Screen
    {
        static Resolution? res;
        static FullScreenMode mode;
        internal static void Reset() { res = null; mainWindowPosition = Vector2Int.zero; }
        static Screen() { Reset(); }
        // As Unity's player does, the size and mode last set are kept (in PlayerPrefs) for the next launch.
        static Resolution Res { get { Load(); return res.Value; } }
        static FullScreenMode Mode { get { Load(); return mode; } }
        static void Load()
        {
            if (res != null)
                return;
            res = new Resolution { width = PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920), height = PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080), refreshRate = 60 };
            mode = (FullScreenMode)PlayerPrefs.GetInt("Screenmanager Fullscreen mode", (int)FullScreenMode.FullScreenWindow);
        }
        static void Keep(Resolution r, FullScreenMode m)
        {
            res = r;
            mode = m;
            PlayerPrefs.SetInt("Screenmanager Resolution Width", r.width);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", r.height);
            PlayerPrefs.SetInt("Screenmanager Fullscreen mode", (int)m);
        }
        static DisplayInfo Display => new DisplayInfo { width = 1920, height = 1080, refreshRate = 60, name = "Display" };
        public static int width => Res.width;
        public static int height => Res.height;
        public static Resolution currentResolution => Res;
        /// <summary>
        /// A fixed pair of modes, whereas Unity lists the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
        public static FullScreenMode fullScreenMode { get => Mode; set => Keep(Res, value); }
        public static bool fullScreen { get => Mode != FullScreenMode.Windowed; set => Keep(Res, value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed); }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate = 0) =>
            Keep(new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : Res.refreshRate }, fullscreenMode);
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        public static Vector2Int mainWindowPosition { get; private set; }
        public static DisplayInfo mainWindowDisplayInfo => Display;
        public static void GetDisplayLayout(List<DisplayInfo> displayLayout) { displayLayout.Clear(); displayLayout.Add(Display); }
        /// <summary>
        /// Completes at once and moves no window, while Unity's operation finishes once the window
        /// has moved.
        /// </summary>
        public static AsyncOperation MoveMainWindowTo(ref DisplayInfo display, Vector2Int position)
        {
            mainWindowPosition = position;
            var op = new AsyncOperation(); op.Complete();
            return op;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
