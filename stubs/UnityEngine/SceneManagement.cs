// Stand-in for Unity's UnityEngine.SceneManagement: named empty scenes, loading (sync and async), scene events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        static int next;
        internal readonly int handle = ++next;
        internal string name;
        internal bool loaded = true;
    }

    internal static class SceneRegistry
    {
        internal static readonly SceneData keep = new SceneData { name = "DontDestroyOnLoad" };
        internal static SceneData active;
        internal static List<SceneData> loaded = new List<SceneData>();
        static List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();

        static SceneRegistry() { Reset("StartMenu"); }
        internal static void Reset(string first)
        {
            pending.Clear();
            active = new SceneData { name = first };
            loaded = new List<SceneData> { active };
        }

        internal static void KeepOnLoad(Object target)
        {
            var g = target is Component c ? c.gameObject : target as GameObject;
            if (g == null) return;
            if (g.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad: " + g.name + " is not a root object; it stays in its scene."); return; }
            g.sceneData = keep;
        }

        internal static int BuildIndex(string name) => StandIn.BuildScenes.IndexOf(name);

        internal static AsyncOperation Request(string name, LoadSceneMode mode, bool async)
        {
            var op = new AsyncOperation();
            pending.Add((name, mode, async ? op : null));
            return op;
        }

        // Runs at the end of each frame: sync loads complete now, async ones on a frame after they were asked for.
        internal static void EndOfFrame()
        {
            foreach (var p in pending.ToArray())
            {
                if (p.op != null)
                {
                    if (p.op.startFrame >= Time.frameCount) continue;
                    p.op.progress = 0.9f;
                    if (!p.op.allowSceneActivation) continue;
                }
                pending.Remove(p);
                Load(p.name, p.mode);
                p.op?.Complete();
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            var scene = new SceneData { name = name };
            if (mode == LoadSceneMode.Single)
            {
                var old = active;
                foreach (var g in EngineCore.gameObjects.Where(g => g.transform.parent == null && g.sceneData != keep).ToList())
                    EngineCore.DestroyNow(g);
                foreach (var s in loaded) { s.loaded = false; SceneManager.Fire(s); }
                loaded = new List<SceneData> { scene };
                active = scene;
                SceneManager.Fire(old, scene);
            }
            else loaded.Add(scene);
            var prev = active; active = scene;
            StandIn.BuildScene?.Invoke(name);
            if (mode == LoadSceneMode.Additive) active = prev;
            SceneManager.Fire(scene, mode);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public int buildIndex => data == null ? -1 : SceneRegistry.BuildIndex(data.name);
        public bool isLoaded => data != null && (data.loaded || data == SceneRegistry.keep);
        public int handle => data?.handle ?? 0;
        public bool IsValid() => data != null;
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public bool Equals(Scene o) => data == o.data;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }
        internal static void Fire(SceneData s) => sceneUnloaded?.Invoke(new Scene(s));
        internal static void Fire(SceneData old, SceneData now) => activeSceneChanged?.Invoke(new Scene(old), new Scene(now));
        internal static void Fire(SceneData s, LoadSceneMode m) => sceneLoaded?.Invoke(new Scene(s), m);

        public static Scene GetActiveScene() => new Scene(SceneRegistry.active);
        static string NameOf(int index) => index >= 0 && index < StandIn.BuildScenes.Count ? StandIn.BuildScenes[index] : null;
        /// <summary>
        /// Any name is queued and loads as a scene, whereas Unity logs an error and loads nothing
        /// for a scene missing from the build settings.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => SceneRegistry.Request(sceneName, mode, false);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var n = NameOf(sceneBuildIndex);
            if (n == null) Debug.LogError($"No scene has build index {sceneBuildIndex} in StandIn.BuildScenes.");
            else LoadScene(n, mode);
        }
        /// <summary>
        /// Such a name also gets an operation here, where Unity returns null.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => SceneRegistry.Request(sceneName, mode, true);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var n = NameOf(sceneBuildIndex);
            if (n != null) return LoadSceneAsync(n, mode);
            Debug.LogError($"No scene has build index {sceneBuildIndex} in StandIn.BuildScenes.");
            return null;
        }
    }
}
