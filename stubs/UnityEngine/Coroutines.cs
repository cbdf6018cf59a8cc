// Stand-in for Unity's coroutines, yield instructions, AsyncOperation and Invoke timers, run by the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float waitTime;
        double until = -1;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtime + waitTime;
                bool wait = Time.realtime < until - 1e-6;
                if (!wait) until = -1;
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal Action onActivate;
        internal int startFrame = Time.frameCount;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Only stored here; in Unity it sets the order in which pending async operations run.
        /// </summary>
        public int priority { get; set; }
        /// <summary>
        /// A handler added after completion never runs here, while Unity calls it at once when the
        /// operation is already done.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            if (isDone) return;
            progress = 1; isDone = true;
            onActivate?.Invoke();
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int kind, frame, stamp;
        internal double until;
        internal bool done;
    }

    internal static class Coroutines
    {
        // kinds of wait: next frame, scaled time, custom instruction, end of frame, fixed update, another coroutine, async operation
        const int Next = 0, Timed = 1, Custom = 2, EndOfFrame = 3, Fixed = 4, Other = 5, Async = 6;
        internal static List<Coroutine> all = new List<Coroutine>();
        internal static int stamp;
        class Timer { public MonoBehaviour owner; public string name; public double due, repeat; public int frame; }
        static List<Timer> timers = new List<Timer>();

        internal static void Clear() { all = new List<Coroutine>(); timers = new List<Timer>(); }

        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError($"StartCoroutine on inactive {mb.name}: not started.");
                return null;
            }
            var co = new Coroutine { owner = mb, root = routine };
            co.stack.Push(routine);
            all.Add(co);
            Step(co);
            return co;
        }

        static void Finish(Coroutine co) { co.done = true; co.stack.Clear(); }
        internal static void Stop(Coroutine co) { if (co != null) Finish(co); }
        internal static void Stop(MonoBehaviour mb, IEnumerator e) { foreach (var co in all) if (co.owner == (object)mb && co.root == e) Finish(co); }
        internal static void StopAll(MonoBehaviour mb) { foreach (var co in all) if (co.owner == (object)mb) Finish(co); }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var e = co.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { EngineCore.Report(ex); Finish(co); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = e.Current;
                co.frame = Time.frameCount; co.stamp = stamp; co.wait = y; co.kind = Next;
                switch (y)
                {
                    case WaitForSeconds w: co.kind = Timed; co.until = Time.now + w.seconds; return;
                    case WaitForEndOfFrame _: co.kind = EndOfFrame; return;
                    case WaitForFixedUpdate _: co.kind = Fixed; return;
                    case Coroutine _: co.kind = Other; return;
                    case AsyncOperation _: co.kind = Async; return;
                    case CustomYieldInstruction cy: if (!cy.keepWaiting) continue; co.kind = Custom; return;
                    case IEnumerator sub: co.stack.Push(sub); continue;
                    default: return;
                }
            }
        }

        static bool Ready(Coroutine co, int phase)
        {
            if (co.done || co.stamp >= stamp) return false;
            var o = co.owner;
            if (!Object.Alive(o) || !o.gameObject.activeInHierarchy) { Finish(co); return false; }
            if (phase != Next) return co.kind == phase;
            if (co.frame >= Time.frameCount) return false;
            switch (co.kind)
            {
                case Next: return true;
                case Timed: return Time.now >= co.until - 1e-6;
                case Custom: return !((CustomYieldInstruction)co.wait).keepWaiting;
                case Other: return ((Coroutine)co.wait).done;
                case Async: return ((AsyncOperation)co.wait).isDone;
                default: return false;
            }
        }

        // phase: Next (the pass after Update), EndOfFrame or Fixed
        internal static void Run(int phase)
        {
            stamp++;
            foreach (var co in all.ToArray())
                if (Ready(co, phase)) Step(co);
            all.RemoveAll(c => c.done);
        }
        internal static void RunNext() => Run(Next);
        internal static void RunEndOfFrame() => Run(EndOfFrame);
        internal static void RunFixed() => Run(Fixed);

        internal static void Invoke(MonoBehaviour mb, string name, float delay, float repeat)
            => timers.Add(new Timer { owner = mb, name = name, due = Time.now + delay, repeat = repeat, frame = Time.frameCount });
        internal static void CancelInvoke(MonoBehaviour mb, string name) => timers.RemoveAll(t => t.owner == (object)mb && (name == null || t.name == name));
        internal static bool IsInvoking(MonoBehaviour mb, string name) => timers.Exists(t => t.owner == (object)mb && (name == null || t.name == name));

        internal static void RunInvokes()
        {
            foreach (var t in timers.ToArray())
            {
                if (!timers.Contains(t)) continue;
                if (!Object.Alive(t.owner)) { timers.Remove(t); continue; }
                if (t.frame >= Time.frameCount || Time.now < t.due - 1e-6) continue;
                if (t.repeat > 0) t.due += t.repeat; else timers.Remove(t);
                if (!EngineCore.Call(t.owner, t.name, null, false))
                    Debug.LogError($"Invoke: {t.owner.GetType().Name} has no method {t.name}.");
            }
        }
    }
}
