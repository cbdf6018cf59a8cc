// Stand-in for DOTween's shortcut extensions (DO* on Transform, RectTransform, UI graphics, sprites, canvas groups).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only these shortcuts exist here; DOTween's others, such as DOJump, DOPunchScale or DOPath,
    /// are absent from this stub.
    /// </summary>
    public static class ShortcutExtensions
    {
        internal static System.Random rng = new System.Random(0);

        internal static Tweener F(Func<float> get, Action<float> set, float end, float d, object target, bool snap = false) =>
            Tweener.Make(get, v => set(snap ? Mathf.Round(v) : v), end, d, (a, b, p) => a + (b - a) * p, target);

        internal static Tweener V3(Func<Vector3> get, Action<Vector3> set, Vector3 end, float d, object target, bool snap = false) =>
            Tweener.Make(get, v => set(snap ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v), end, d, (a, b, p) => a + (b - a) * p, target);

        internal static Tweener V2(Func<Vector2> get, Action<Vector2> set, Vector2 end, float d, object target, bool snap = false) =>
            Tweener.Make(get, v => set(snap ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v), end, d, (a, b, p) => a + (b - a) * p, target);

        internal static Tweener C(Func<Color> get, Action<Color> set, Color end, float d, object target) =>
            Tweener.Make(get, set, end, d, (a, b, p) => new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p), target);

        internal static Tweener Alpha(Func<Color> get, Action<Color> set, float end, float d, object target) =>
            F(() => get().a, a => { Color c = get(); c.a = a; set(c); }, end, d, target);

        // Offsets jump to random directions (about half a turn apart, give or take randomness degrees) vibrato times a second,
        // shrinking to nothing by the end when fadeOut, and the value is back at its start when the tween ends.
        internal static Tweener Shake(Func<Vector3> get, Action<Vector3> set, float d, float strength, int vibrato, float randomness, bool snap, bool fadeOut, object target)
        {
            Vector3 from = default;
            Vector3[] pts = null;
            var t = new Tweener(d) { target = target, ease = Ease.Linear };
            t.startup = () =>
            {
                from = get();
                int n = Math.Max(2, (int)(vibrato * d) + 1);
                pts = new Vector3[n + 1];
                double a = rng.NextDouble() * 360;
                for (int i = 1; i < n; i++)
                {
                    a += 180 + (rng.NextDouble() * 2 - 1) * randomness;
                    float k = strength * (fadeOut ? 1 - (float)i / n : 1), r = (float)(a * Math.PI / 180);
                    pts[i] = new Vector3(k * (float)Math.Cos(r), k * (float)Math.Sin(r), 0);
                }
            };
            t.set = p =>
            {
                float f = Mathf.Clamp01(p) * (pts.Length - 1);
                int i = Math.Min((int)f, pts.Length - 2);
                Vector3 v = from + pts[i] + (pts[i + 1] - pts[i]) * (f - i);
                set(snap ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), v.z) : v);
            };
            return t;
        }

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            V3(() => t.position, v => t.position = v, endValue, duration, t, snapping);

        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            F(() => t.position.x, x => { Vector3 v = t.position; v.x = x; t.position = v; }, endValue, duration, t, snapping);

        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            F(() => t.position.y, y => { Vector3 v = t.position; v.y = y; t.position = v; }, endValue, duration, t, snapping);

        public static Tweener DOMoveZ(this Transform t, float endValue, float duration, bool snapping = false) =>
            F(() => t.position.z, z => { Vector3 v = t.position; v.z = z; t.position = v; }, endValue, duration, t, snapping);

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            V3(() => t.localPosition, v => t.localPosition = v, endValue, duration, t, snapping);

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            F(() => t.localPosition.x, x => { Vector3 v = t.localPosition; v.x = x; t.localPosition = v; }, endValue, duration, t, snapping);

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            F(() => t.localPosition.y, y => { Vector3 v = t.localPosition; v.y = y; t.localPosition = v; }, endValue, duration, t, snapping);

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            V3(() => t.localScale, v => t.localScale = v, endValue, duration, t);

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform t, float endValue, float duration) =>
            F(() => t.localScale.x, x => { Vector3 v = t.localScale; v.x = x; t.localScale = v; }, endValue, duration, t);

        public static Tweener DOScaleY(this Transform t, float endValue, float duration) =>
            F(() => t.localScale.y, y => { Vector3 v = t.localScale; v.y = y; t.localScale = v; }, endValue, duration, t);

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(() => t.eulerAngles, v => t.eulerAngles = v, endValue, duration, mode, t);

        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(() => t.localEulerAngles, v => t.localEulerAngles = v, endValue, duration, mode, t);

        // Fast turns the short way round; FastBeyond360 turns by the plain difference (0 to 360 is a full turn).
        static Tweener Rotate(Func<Vector3> get, Action<Vector3> set, Vector3 end, float d, RotateMode mode, object target)
        {
            Vector3 from = default, by = default;
            var t = new Tweener(d) { target = target };
            t.startup = () =>
            {
                from = get();
                by = end - from;
                if (mode == RotateMode.Fast) by = new Vector3(Mathf.DeltaAngle(from.x, end.x), Mathf.DeltaAngle(from.y, end.y), Mathf.DeltaAngle(from.z, end.z));
            };
            t.set = p => set(from + by * p);
            return t;
        }

        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            Shake(() => t.localPosition, v => t.localPosition = v, duration, strength, vibrato, randomness, snapping, fadeOut, t);
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            ShortcutExtensions.Alpha(() => target.color, c => target.color = c, endValue, duration, target);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            ShortcutExtensions.F(() => target.alpha, a => target.alpha = a, endValue, duration, target);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            ShortcutExtensions.C(() => target.color, c => target.color = c, endValue, duration, target);

        public static Tweener DOFillAmount(this Image target, float endValue, float duration) =>
            ShortcutExtensions.F(() => target.fillAmount, f => target.fillAmount = f, Mathf.Clamp01(endValue), duration, target);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            ShortcutExtensions.V2(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, target, snapping);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            ShortcutExtensions.F(() => target.anchoredPosition.x, x => { Vector2 v = target.anchoredPosition; v.x = x; target.anchoredPosition = v; }, endValue, duration, target, snapping);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            ShortcutExtensions.F(() => target.anchoredPosition.y, y => { Vector2 v = target.anchoredPosition; v.y = y; target.anchoredPosition = v; }, endValue, duration, target, snapping);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            ShortcutExtensions.V2(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, target, snapping);

        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            ShortcutExtensions.Shake(() => target.anchoredPosition, v => target.anchoredPosition = v, duration, strength, vibrato, randomness, snapping, fadeOut, target);
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            ShortcutExtensions.Alpha(() => target.color, c => target.color = c, endValue, duration, target);

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration) =>
            ShortcutExtensions.C(() => target.color, c => target.color = c, endValue, duration, target);
    }
}
