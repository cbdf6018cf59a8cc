// Stand-in hooks for DOTween: the player loop advances the tweens; Reset drops them all.
namespace UnityEngine
{
    public static partial class StandIn
    {
        static partial void TweenUpdate(float deltaTime, float unscaledDeltaTime) => DG.Tweening.Tween.UpdateAll(deltaTime, unscaledDeltaTime);

        static partial void ResetTweens()
        {
            DG.Tweening.Tween.all.Clear();
            DG.Tweening.ShortcutExtensions.rng = new System.Random(0);
        }
    }
}
