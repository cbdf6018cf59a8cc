// Stand-in for Unity's native core: live object registry, messages by name, component life cycle, destruction, player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class EngineCore
    {
        internal static List<GameObject> gameObjects = new List<GameObject>();
        // every live component (inactive ones too), in creation order; stand-ins may enumerate it (skip destroyed ones)
        internal static List<Component> components = new List<Component>();
        internal static List<ScriptableObject> scriptables = new List<ScriptableObject>();
        internal static GameObject creatingFor;
        static List<Component> toStart = new List<Component>();
        static Dictionary<string, List<Component>> loops = new Dictionary<string, List<Component>>();
        static List<(Object obj, double due)> doomed = new List<(Object, double)>();

        internal static void Clear()
        {
            gameObjects = new List<GameObject>(); components = new List<Component>(); scriptables = new List<ScriptableObject>();
            toStart = new List<Component>(); loops = new Dictionary<string, List<Component>>(); doomed = new List<(Object, double)>();
            Coroutines.Clear();
            reported.Clear();
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // The most-derived method of that name taking argc parameters (argc 1 falls back to none).
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(Declared).FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length == argc);
            if (m == null && argc == 1) m = FindMethod(type, name, 0);
            return methods[(type, name, argc)] = m;
        }

        static HashSet<string> reported = new HashSet<string>();
        // Logs game exceptions (each distinct one once) and keeps them in StandIn.Exceptions.
        internal static void Report(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            StandIn.Exceptions.Add(e);
            // Each distinct exception is printed only once, keyed on its type, message and stack
            // trace, whereas Unity logs every exception it catches; every occurrence is still
            // added to StandIn.Exceptions.
            if (reported.Add(e.GetType().Name + e.Message + e.StackTrace)) Console.Error.WriteLine(e);
        }

        // Calls a message on target by name (with arg if hasArg and the method takes one); an IEnumerator result is started as a coroutine.
        internal static bool Call(object target, string name, object arg, bool hasArg)
        {
            var m = FindMethod(target.GetType(), name, hasArg ? 1 : 0);
            if (m == null) return false;
            var ps = m.GetParameters();
            if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) return false;
            try
            {
                var r = m.Invoke(target, ps.Length == 1 ? new[] { arg } : null);
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (Exception e) { Report(e); }
            return true;
        }
        internal static bool SendMessageTo(Object target, string name) => Call(target, name, null, false);
        internal static bool SendMessageTo(Object target, string name, object arg) => Call(target, name, arg, true);

        // ---- registry and life cycle ----
        internal static void Register(GameObject g)
        {
            if (g.transform.root == g.transform) g.sceneData = SceneRegistry.active;
            gameObjects.Add(g);
            g.registered = true;
            foreach (var c in g.comps) Register(c);
        }
        internal static void Register(Component c)
        {
            components.Add(c);
            foreach (var n in new[] { "Update", "LateUpdate", "FixedUpdate" })
                if (FindMethod(c.GetType(), n, 0) != null)
                {
                    if (!loops.TryGetValue(n, out var l)) loops[n] = l = new List<Component>();
                    l.Add(c);
                }
        }

        internal static Component AddComponent(GameObject g, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError($"AddComponent: cannot add {type}");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type != typeof(RectTransform) || g.transform is RectTransform) return null;
                var old = g.transform; var rt = new RectTransform();
                rt.CopyPose(old);
                rt._parent = old._parent;
                if (old._parent != null) old._parent.children[old._parent.children.IndexOf(old)] = rt;
                rt.children.AddRange(old.children);
                foreach (var ch in rt.children) ch._parent = rt;
                g.SetTransform(rt);
                old.destroyed = true; components.Remove(old);
                Register(rt); rt.awoken = true;
                return rt;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1 })
                    if (t != null && !t.IsAbstract && g.GetComponent(t) == null) AddComponent(g, t);
            var c = Create(type, g);
            g.comps.Add(c);
            Serial.Defaults(c);
            Register(c);
            SyncComp(c);
            return c;
        }
        internal static Component Create(Type type, GameObject g)
        {
            var prev = creatingFor; creatingFor = g;
            try { var c = (Component)Activator.CreateInstance(type, true); c.go = g; return c; }
            finally { creatingFor = prev; }
        }

        internal static void InitScriptable(ScriptableObject so)
        {
            Serial.Defaults(so);
            scriptables.Add(so);
            Call(so, "Awake", null, false);
            Call(so, "OnEnable", null, false);
        }

        // Brings a hierarchy's components in line with its activation: Awake/OnEnable/OnDisable, coroutines stopped when inactive.
        internal static void Sync(GameObject g)
        {
            if (g.destroyed || !g.registered) return;
            foreach (var c in g.comps.ToArray()) SyncComp(c);
            foreach (var ch in g.transform.children.ToArray()) Sync(ch.gameObject);
        }
        internal static void SyncComp(Component c)
        {
            if (c.destroyed || c is Transform) return;
            var g = c.gameObject;
            if (!g.activeInHierarchy)
            {
                if (c.enabledSent) { c.enabledSent = false; Call(c, "OnDisable", null, false); }
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                return;
            }
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake", null, false);
                if (c.destroyed || !g.activeInHierarchy) return;
            }
            bool want = !(c is Behaviour b) || b._enabled;
            if (want && !c.enabledSent)
            {
                c.enabledSent = true;
                if (!c.started && !toStart.Contains(c)) toStart.Add(c);
                Call(c, "OnEnable", null, false);
            }
            else if (!want && c.enabledSent) { c.enabledSent = false; Call(c, "OnDisable", null, false); }
        }

        // ---- destruction ----
        internal static void Destroy(Object o, float t)
        {
            if (!Object.Alive(o)) return;
            if (o is Transform) { Debug.LogError("A Transform goes only with its GameObject: not destroyed."); return; }
            doomed.Add((o, Time.now + t));
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            switch (o)
            {
                case GameObject g:
                    var all = g.Down(true).ToList();
                    foreach (var x in all)
                        foreach (var c in x.comps.ToArray())
                            if (c.enabledSent && !c.destroyed) { c.enabledSent = false; Call(c, "OnDisable", null, false); }
                    foreach (var x in all)
                        foreach (var c in x.comps.ToArray())
                            if (c.awoken && !c.destroyed) Call(c, "OnDestroy", null, false);
                    all = g.Down(true).ToList();
                    foreach (var x in all)
                    {
                        foreach (var c in x.comps) Kill(c);
                        x.destroyed = true;
                        gameObjects.Remove(x);
                    }
                    g.transform.Attach(null);
                    break;
                case Transform _:
                    break;
                case Component c:
                    if (c.enabledSent) { c.enabledSent = false; Call(c, "OnDisable", null, false); }
                    if (c.awoken) Call(c, "OnDestroy", null, false);
                    Kill(c);
                    c.gameObject?.comps.Remove(c);
                    break;
                case ScriptableObject so:
                    Call(so, "OnDisable", null, false);
                    Call(so, "OnDestroy", null, false);
                    so.destroyed = true;
                    scriptables.Remove(so);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }
        static void Kill(Component c)
        {
            c.destroyed = true;
            components.Remove(c);
            if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Coroutines.CancelInvoke(mb, null); }
        }

        internal static void RunDestroys()
        {
            for (int round = 0; round < 10 && doomed.Count > 0; round++)
            {
                var due = doomed.Where(d => Time.now >= d.due - 1e-6).ToList();
                if (due.Count == 0) break;
                doomed.RemoveAll(d => due.Contains(d));
                foreach (var d in due) DestroyNow(d.obj);
            }
        }

        // ---- player loop ----
        static void Each(string message)
        {
            if (!loops.TryGetValue(message, out var l)) return;
            l.RemoveAll(c => c.destroyed);
            foreach (var c in l.ToArray())
                if (!c.destroyed && c.started && c.enabledSent) Call(c, message, null, false);
        }
        static void RunStarts()
        {
            var now = toStart.ToArray();
            foreach (var c in now)
            {
                if (c.destroyed || c.started) { toStart.Remove(c); continue; }
                if (!c.enabledSent) continue;
                c.started = true; toStart.Remove(c);
                Call(c, "Start", null, false);
            }
        }

        internal static void Frame()
        {
            Time.BeginFrame();
            StandIn.CallInputUpdate();
            RunStarts();
            while (Time.NextFixedStep())
            {
                Each("FixedUpdate");
                Coroutines.RunFixed();
                StandIn.CallPhysicsStep();
            }
            Time.EndFixed();
            RunStarts();
            Each("Update");
            Coroutines.RunNext();
            Coroutines.RunInvokes();
            StandIn.CallTweenUpdate(Time.deltaTime, Time.unscaledDeltaTime);
            Each("LateUpdate");
            Coroutines.RunEndOfFrame();
            RunDestroys();
            SceneRegistry.EndOfFrame();
        }

        internal static void Quit()
        {
            foreach (var c in components.ToArray())
                if (!c.destroyed) Call(c, "OnApplicationQuit", null, false);
        }
    }
}
