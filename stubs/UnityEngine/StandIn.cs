// Stand-in engine's own controls (not Unity API): run frames, reset between tests, data folder, partial hooks for the other stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class StandIn
    {
        public static bool IsEditor { get; set; }
        public static bool QuitRequested { get; set; }
        // Exceptions thrown by game code inside messages, coroutines and Invokes (logged and swallowed, as Unity does).
        public static List<Exception> Exceptions { get; } = new List<Exception>();
        // Scene names in build order (Scene.buildIndex, LoadScene(int)); names not listed have buildIndex -1.
        public static List<string> BuildScenes { get; } = new List<string>();
        static string dataFolder, resourcesFolder;
        public static string DataFolder
        {
            get
            {
                var e = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                return dataFolder ?? (string.IsNullOrEmpty(e) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-data") : e);
            }
            set { dataFolder = value; PlayerPrefs.Forget(); }
        }
        public static string ResourcesFolder
        {
            get => resourcesFolder ?? Path.Combine(AppContext.BaseDirectory, "Resources");
            set { resourcesFolder = value; Resources.Clear(); }
        }

        // Creates a loaded scene's objects (engine scenes are not written): called with its name once it is active, before sceneLoaded. Kept across Reset.
        public static Action<string> BuildScene { get; set; }

        public static void Frame(int n = 1) { for (int i = 0; i < n; i++) EngineCore.Frame(); }
        public static void RunSeconds(float seconds) => Frame((int)Math.Ceiling(seconds / Time.Step - 1e-4));
        public static bool RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Frame(); }
            return condition();
        }

        public static void Reset(string firstScene = "StartMenu")
        {
            for (int round = 0; round < 5 && EngineCore.gameObjects.Count > 0; round++)
                foreach (var g in EngineCore.gameObjects.Where(g => g.transform.parent == null).ToList()) EngineCore.DestroyNow(g);
            EngineCore.Clear();
            SceneManager.ClearEvents();
            SceneRegistry.Reset(firstScene);
            Resources.Clear();
            PlayerPrefs.Forget();
            Time.Reset();
            Screen.Reset();
            Random.InitState(1);
            Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
            QuitRequested = false;
            ResetUI(); ResetPhysics2D(); ResetInput(); ResetTweens(); ResetAudio();
            ResetPathfinding(); ResetSteam(); ResetSaveSystem(); ResetDialogue(); ResetQuests();
            Exceptions.Clear();
        }

        static partial void ResetUI();
        static partial void ResetPhysics2D();
        static partial void ResetInput();
        static partial void ResetTweens();
        static partial void ResetAudio();
        static partial void ResetPathfinding();
        static partial void ResetSteam();
        static partial void ResetSaveSystem();
        static partial void ResetDialogue();
        static partial void ResetQuests();
        static partial void InputUpdate();
        static partial void PhysicsStep();
        static partial void TweenUpdate(float deltaTime, float unscaledDeltaTime);
        internal static void CallInputUpdate() => InputUpdate();
        internal static void CallPhysicsStep() => PhysicsStep();
        internal static void CallTweenUpdate(float dt, float udt) => TweenUpdate(dt, udt);
    }
}
