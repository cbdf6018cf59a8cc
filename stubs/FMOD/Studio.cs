// Stand-in for FMOD Studio's handles (studio system, event instances, event descriptions, buses): silent, but keeping their state.
using global::System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    internal sealed class Instance
    {
        internal static readonly HashSet<Instance> live = new HashSet<Instance>();
        internal static readonly Dictionary<string, float> globals = new Dictionary<string, float>(), buses = new Dictionary<string, float>();
        internal readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        internal bool playing;

        internal static RESULT Get(Dictionary<string, float> from, string name, out float value) =>
            from.TryGetValue(name, out value) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
    }

    public struct System
    {
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            Instance.globals[name] = value;
            return RESULT.OK;
        }

        // Labels name values of the FMOD project, which is not here: a label is accepted and not kept.
        public RESULT setParameterByNameWithLabel(string name, string label, bool ignoreseekspeed = false) => RESULT.OK;

        public RESULT getParameterByName(string name, out float value) => Instance.Get(Instance.globals, name, out value);

        // Every event path exists (the banks are not here to say otherwise).
        public RESULT getEvent(string path, out EventDescription _event)
        {
            _event = new EventDescription();
            // Only "event:/" paths pass here; FMOD's getEvent also accepts an event's ID string,
            // which gives ERR_EVENT_NOTFOUND in this stub.
            return path != null && path.StartsWith("event:/") ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }
    }

    public struct EventDescription
    {
        public RESULT loadSampleData() => RESULT.OK;
    }

    public struct EventInstance
    {
        internal Instance h;

        public bool isValid() => h != null && Instance.live.Contains(h);

        RESULT Set(bool playing)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            h.playing = playing;
            return RESULT.OK;
        }

        public RESULT start() => Set(true);
        public RESULT stop(STOP_MODE mode) => Set(false);

        public RESULT release()
        {
            RESULT r = Set(false);
            Instance.live.Remove(h);
            return r;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            // Only PLAYING or STOPPED ever appear, and stop acts at once whatever the mode; FMOD
            // also reports STARTING, and STOPPING while fading out.
            state = isValid() && h.playing ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            h.parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT setParameterByNameWithLabel(string name, string label, bool ignoreseekspeed = false) =>
            isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;

        public RESULT getParameterByName(string name, out float value)
        {
            value = 0;
            return isValid() ? Instance.Get(h.parameters, name, out value) : RESULT.ERR_INVALID_HANDLE;
        }
    }

    public struct Bus
    {
        internal string path;

        public RESULT getVolume(out float volume)
        {
            if (!Instance.buses.TryGetValue(path, out volume)) volume = 1;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            Instance.buses[path] = volume;
            return RESULT.OK;
        }
    }
}
