// Stand-in for FMOD's Unity integration: event references, the runtime manager (instances, one-shots, banks, buses) and [BankRef].
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public string Path;

        public bool IsNull => string.IsNullOrEmpty(Path);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class BankRefAttribute : Attribute { }

    // Silent: every event exists, one-shots leave no trace; instances, parameters, bus volumes and loaded banks keep their state.
    public static class RuntimeManager
    {
        internal static readonly HashSet<string> banks = new HashSet<string>();

        public static FMOD.Studio.System StudioSystem => default;

        public static EventInstance CreateInstance(EventReference eventReference) => CreateInstance(eventReference.Path);

        public static EventInstance CreateInstance(string path)
        {
            var h = new Instance();
            Instance.live.Add(h);
            return new EventInstance { h = h };
        }

        /// <summary>
        /// These bodies are empty, so nothing is created or played; FMOD's RuntimeManager creates,
        /// starts and releases an instance for each one-shot.
        /// </summary>
        public static void PlayOneShot(EventReference eventReference, Vector3 position = default) { }
        public static void PlayOneShot(string path, Vector3 position = default) { }
        public static void PlayOneShotAttached(EventReference eventReference, GameObject gameObject) { }
        public static void PlayOneShotAttached(string path, GameObject gameObject) { }
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, bool nonRigidbodyVelocity = false) { }
        public static EventReference PathToEventReference(string path) => new EventReference { Path = path };
        public static EventDescription GetEventDescription(EventReference eventReference) => default;
        public static Bus GetBus(string path) => new Bus { path = path };
        public static void LoadBank(string bankName, bool loadSamples = false) => banks.Add(bankName);
        public static void UnloadBank(string bankName) => banks.Remove(bankName);
        public static bool HasBankLoaded(string loadedBank) => banks.Contains(loadedBank);
    }
}
