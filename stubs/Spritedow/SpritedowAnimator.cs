// Stand-in for Spritedow Animator: frame animations advanced in Update (scaled time); onFinish fires at each end.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Elendow.SpritedowAnimator
{
    public class SpriteAnimation : ScriptableObject
    {
        public List<Sprite> frames = new List<Sprite>();
        public int fps = 30;

        // One frame at least: a blank animation still lasts a frame.
        internal float Duration => Mathf.Max(1, frames.Count) / (float)Mathf.Max(1, fps);
    }

    public abstract class BaseAnimator : MonoBehaviour
    {
        public List<SpriteAnimation> animations = new List<SpriteAnimation>();
        public UnityEvent onFinish = new UnityEvent();

        private bool oneShot, backwards;
        private LoopType loopType;
        private float elapsed;
        private int cycle;

        public SpriteAnimation CurrentAnimation { get; private set; }
        public bool IsPlaying { get; private set; }

        // An animation missing from the list is a blank placeholder of that name.
        public void Play(string animationName, bool playOneShot = false, bool backwards = false, LoopType loopType = LoopType.Restart)
        {
            SpriteAnimation found = animations.Find(a => a != null && a.name == animationName);
            if (found == null)
            {
                found = ScriptableObject.CreateInstance<SpriteAnimation>();
                found.name = animationName;
            }
            Play(found, playOneShot, backwards, loopType);
        }

        public void Play(SpriteAnimation animation, bool playOneShot = false, bool backwards = false, LoopType loopType = LoopType.Restart)
        {
            CurrentAnimation = animation;
            oneShot = playOneShot;
            this.backwards = backwards;
            this.loopType = loopType;
            elapsed = 0f;
            cycle = 0;
            IsPlaying = true;
            ShowFrame();
        }

        public void PlayRandom(bool playOneShot = false, bool backwards = false)
        {
            if (animations.Count == 0) Play("", playOneShot, backwards);
            else Play(animations[Random.Range(0, animations.Count)], playOneShot, backwards);
        }

        public void Stop() => IsPlaying = false;

        public void Resume() => IsPlaying = CurrentAnimation != null;

        protected abstract void SetSprite(Sprite sprite);

        // The component the animator drives, added when missing as RequireComponent would.
        protected T Required<T>() where T : Component
        {
            T c = GetComponent<T>();
            return c != null ? c : gameObject.AddComponent<T>();
        }

        void ShowFrame()
        {
            List<Sprite> frames = CurrentAnimation.frames;
            if (frames.Count == 0) return;
            int i = Mathf.Clamp(Mathf.FloorToInt(elapsed * CurrentAnimation.fps), 0, frames.Count - 1);
            bool reverse = backwards ^ (loopType == LoopType.Yoyo && cycle % 2 == 1);
            SetSprite(frames[reverse ? frames.Count - 1 - i : i]);
        }

        void Update()
        {
            if (!IsPlaying || CurrentAnimation == null) return;
            elapsed += Time.deltaTime;
            float duration = CurrentAnimation.Duration;
            while (IsPlaying && elapsed >= duration)
            {
                elapsed -= duration;
                cycle++;
                if (oneShot)
                {
                    IsPlaying = false;
                    elapsed = duration;
                }
                onFinish.Invoke();
                if (this == null) return;
            }
            ShowFrame();
        }
    }

    public class SpriteAnimator : BaseAnimator
    {
        public SpriteRenderer SpriteRenderer => Required<SpriteRenderer>();
        public Bounds SpriteBounds => SpriteRenderer.bounds;

        protected override void SetSprite(Sprite sprite) => SpriteRenderer.sprite = sprite;
    }

    public class UIAnimator : BaseAnimator
    {
        public Image ImageRenderer => Required<Image>();

        protected override void SetSprite(Sprite sprite) => ImageRenderer.sprite = sprite;
    }
}
