// Stand-in for Unity's PlayableDirector and Timeline assets: a director plays for its asset's duration, then stops.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0;
    }

    public class PlayableDirector : Behaviour
    {
        public bool playOnAwake = true;
        public PlayableAsset playableAsset;
        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> stopped;

        public PlayState state { get; private set; }
        /// <summary>
        /// Read-only here, while Unity lets callers set the time to seek.
        /// </summary>
        public double time { get; private set; }
        public double duration => playableAsset != null ? playableAsset.duration : 0;

        public void Play()
        {
            state = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Stop()
        {
            if (state != PlayState.Playing) return;
            state = PlayState.Paused;
            time = 0;
            stopped?.Invoke(this);
        }

        public Object GetGenericBinding(Object key) => key != null && bindings.TryGetValue(key, out Object v) ? v : null;
        public void SetGenericBinding(Object key, Object value) => bindings[key] = value;

        // At Start rather than Awake, so a scene built in code is complete before played is raised.
        void Start()
        {
            if (playOnAwake) Play();
        }

        // Scaled game time, as the director's default update mode.
        void Update()
        {
            if (state != PlayState.Playing) return;
            time += Time.deltaTime;
            if (time >= duration) Stop();
        }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    public class TrackAsset : PlayableAsset
    {
    }

    public class AnimationTrack : TrackAsset
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public class TimelineAsset : PlayableAsset
    {
        public double fixedDuration;
        private readonly List<TrackAsset> tracks = new List<TrackAsset>();

        /// <summary>
        /// Always the fixed duration, whatever the tracks hold; Unity's TimelineAsset derives its
        /// duration from its clips unless its duration mode is set to a fixed length.
        /// </summary>
        public override double duration => fixedDuration;

        public IEnumerable<TrackAsset> GetOutputTracks() => tracks;

        public T CreateTrack<T>(string name) where T : TrackAsset, new()
        {
            var track = new T { name = name };
            tracks.Add(track);
            return track;
        }
    }
}
