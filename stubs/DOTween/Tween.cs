// Stand-in for DOTween's Tween, Tweener and Sequence: timelines with delay, ease, loops and callbacks, advanced by the player loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    /// <summary>
    /// Only five eases exist here, and Eval treats any value past the four named cases as OutQuad;
    /// DOTween's Ease has many more, such as the cubic, back and elastic families, which are absent
    /// from this stub.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, InOutSine, OutQuad }
    /// <summary>
    /// DOTween's UpdateType also has Manual, which is missing here.
    /// </summary>
    public enum UpdateType { Normal, Late, Fixed }
    /// <summary>
    /// DOTween's RotateMode also has WorldAxisAdd and LocalAxisAdd; only the two modes that Rotate
    /// handles exist here.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal static readonly List<Tween> all = new List<Tween>();
        public bool active = true;
        internal float duration, delay, waited, pos, at;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal bool playing = true, started, complete, unscaled, nested;
        internal object target, id;
        internal TweenCallback onStart, onUpdate, onComplete, onKill, onStepComplete;

        internal Tween(float duration, Ease ease)
        {
            this.duration = duration;
            this.ease = ease;
            all.Add(this);
        }

        internal int Loops => duration <= 0 || loops == 0 || nested && loops < 0 ? 1 : loops < 0 ? int.MaxValue : loops;
        internal float Span => duration * (loops > 1 ? loops : 1);
        internal bool Dead => target is UnityEngine.Object o && o == null;

        internal abstract void Startup();
        internal abstract void Apply(float loopPos, int loop);
        internal abstract void Rewind();

        internal static float Eval(Ease e, float t)
        {
            if (t >= 1) return 1;
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return (1 - (float)Math.Cos(t * Math.PI)) / 2;
                default: return t * (2 - t);
            }
        }

        // Moves the tween to a time on its timeline (delay excluded), firing callbacks on the way.
        internal void GoTo(float to)
        {
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
            }
            int n = Loops;
            bool end = n != int.MaxValue && to >= duration * n;
            if (end) to = duration * n;
            int before = complete ? n : duration > 0 ? (int)(pos / duration) : 0;
            int done = end ? n : (int)(to / duration);
            pos = to;
            for (int k = before; k < done; k++)
            {
                Apply(duration, k);
                onStepComplete?.Invoke();
                if (!active) return;
            }
            if (!end) Apply(to - done * duration, done);
            onUpdate?.Invoke();
            if (end && !complete)
            {
                complete = true;
                onComplete?.Invoke();
            }
            else if (!end) complete = false;
        }

        internal void Advance(float dt)
        {
            if (waited < delay)
            {
                waited += dt;
                if (waited < delay) return;
                dt = waited - delay;
            }
            GoTo(pos + dt);
            if (complete && active) Kill();
        }

        internal static void UpdateAll(float dt, float unscaledDt)
        {
            foreach (Tween t in all.ToArray())
            {
                if (!t.active || t.nested) continue;
                if (t.Dead) t.Kill();
                else if (t.playing) t.Advance(t.unscaled ? unscaledDt : dt);
            }
            all.RemoveAll(t => !t.active || t.nested);
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete)
            {
                Complete();
                if (!active) return;
            }
            active = playing = false;
            onKill?.Invoke();
            if (this is Sequence s) foreach (Tween c in s.items) c.Kill();
        }

        public void Complete()
        {
            if (!active || nested || Loops == int.MaxValue) return;
            waited = delay;
            GoTo(duration * Loops);
            if (active) Kill();
        }

        public bool IsPlaying() => active && playing && !complete;
        /// <summary>
        /// Returns a CustomYieldInstruction polled until the tween completes or is killed, where
        /// DOTween returns a YieldInstruction.
        /// </summary>
        public CustomYieldInstruction WaitForCompletion() => new Wait { t = this };

        sealed class Wait : CustomYieldInstruction
        {
            internal Tween t;
            public override bool keepWaiting => t.active && !t.complete;
        }
    }

    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float> set = _ => { };

        internal Tweener(float duration) : base(duration, Ease.OutQuad) { }

        internal override void Startup() => startup?.Invoke();

        internal override void Apply(float loopPos, int loop)
        {
            float x = duration > 0 ? loopPos / duration : 1;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) x = 1 - x;
            x = Eval(ease, x);
            set(loopType == LoopType.Incremental ? x + loop : x);
        }

        internal override void Rewind()
        {
            if (started) set(0);
            pos = 0;
            complete = false;
        }

        internal static Tweener Make<T>(Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp, object target)
        {
            T from = default;
            var t = new Tweener(duration) { target = target };
            t.startup = () => from = get();
            t.set = p => set(lerp(from, end, p));
            return t;
        }
    }

    public sealed class Sequence : Tween
    {
        internal List<Tween> items = new List<Tween>();
        float last, lastAt;
        int lastLoop;

        internal Sequence() : base(0, Ease.Linear) { }

        Sequence Add(float time, Tween t)
        {
            t.nested = true;
            lastAt = time;
            t.at = time + t.delay;
            items.Add(t);
            duration = Math.Max(duration, t.at + t.Span);
            return this;
        }

        public Sequence Append(Tween t) => Add(duration, t);
        public Sequence Join(Tween t) => Add(lastAt, t);
        public Sequence Insert(float atPosition, Tween t) => Add(atPosition, t);
        public Sequence AppendCallback(TweenCallback callback) => Add(duration, new Tweener(0) { onComplete = callback });

        public Sequence AppendInterval(float interval)
        {
            lastAt = duration;
            duration += interval;
            return this;
        }

        internal override void Startup() => items = items.OrderBy(i => i.at).ToList();

        internal override void Apply(float loopPos, int loop)
        {
            if (loop != lastLoop && loopType != LoopType.Yoyo) RewindItems();
            lastLoop = loop;
            float x = duration > 0 ? loopPos / duration : 1;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) x = 1 - x;
            float t = Eval(ease, x) * duration;
            bool back = t < last;
            last = t;
            for (int j = 0; j < items.Count; j++)
            {
                Tween c = items[back ? items.Count - 1 - j : j];
                float local = Math.Min(Math.Max(t - c.at, 0), c.Span);
                if (!c.active || c.Dead || t < c.at && !c.started || c.complete && local >= c.Span) continue;
                c.GoTo(local);
                if (!active) return;
            }
        }

        void RewindItems()
        {
            for (int i = items.Count - 1; i >= 0; i--) items[i].Rewind();
            last = 0;
        }

        internal override void Rewind()
        {
            RewindItems();
            pos = lastLoop = 0;
            complete = false;
        }
    }
}
