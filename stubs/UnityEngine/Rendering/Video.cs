// Stand-in for Unity's VideoPlayer and VideoClip: a playing video runs to its clip's length (unscaled time), then ends.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length;
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public VideoClip clip;
        public RenderTexture targetTexture;
        public event EventHandler loopPointReached;

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; private set; }

        /// <summary>
        /// Marks the player prepared at once, where Unity prepares asynchronously.
        /// </summary>
        public void Prepare() => isPrepared = true;

        public void Play() => isPrepared = isPlaying = true;

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            time = 0;
        }

        void Update()
        {
            if (!isPlaying) return;
            time += Time.unscaledDeltaTime;
            if (time < (clip != null ? clip.length : 0)) return;
            time = 0;
            isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}
