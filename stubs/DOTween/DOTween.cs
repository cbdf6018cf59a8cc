// Stand-in for DOTween's entry points: DOTween.To/Sequence/Kill/KillAll and the chained settings of a tween.
using System.Linq;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    internal struct ControlPoint { }
}

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Tweener.Make(() => getter(), x => setter(x), endValue, duration, (a, b, p) => a + (b - a) * p, null);

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            To(() => startValue, setter, endValue, duration);

        public static int KillAll(bool complete = false) => Kill(t => true, complete);

        public static int Kill(object targetOrId, bool complete = false) =>
            Kill(t => Equals(t.target, targetOrId) || Equals(t.id, targetOrId), complete);

        static int Kill(System.Func<Tween, bool> match, bool complete)
        {
            Tween[] hit = Tween.all.Where(t => t.active && !t.nested && match(t)).ToArray();
            foreach (Tween t in hit) t.Kill(complete);
            return hit.Length;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }

        // Fixed updates come once per simulated frame with the scaled step, so they run with the normal scaled update.
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween => t.SetUpdate(isIndependentUpdate);

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t.Kill(complete);
        public static bool IsPlaying(this Tween t) => t.IsPlaying();
        // As DOTween: false for a null tween too.
        public static bool IsActive(this Tween t) => t != null && t.active;

        public static T Play<T>(this T t) where T : Tween
        {
            t.playing = t.active;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.playing = false;
            return t;
        }
    }
}
