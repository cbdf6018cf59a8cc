// Stand-in for Unity's Animator and animation assets: parameters and the state last played are kept; no clips run.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Motion : Object
    {
    }

    public class AnimationClip : Motion
    {
        // Placeholder clips last 1 s unless a length is given.
        public float length { get; set; } = 1f;
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        // Pairs of (original clip, override or null), in the order the originals were first named.
        private readonly List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();

        public int overridesCount => overrides.Count;

        int IndexOf(string name)
        {
            int i = overrides.FindIndex(p => p.Key.name == name);
            if (i >= 0) return i;
            // The controller's clips are not available: an original clip is stood in by name on first use.
            overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(new AnimationClip { name = name }, null));
            return overrides.Count - 1;
        }

        // The override when set, else the original clip.
        public AnimationClip this[string name]
        {
            get
            {
                var p = overrides[IndexOf(name)];
                return p.Value ?? p.Key;
            }
            set
            {
                int i = IndexOf(name);
                overrides[i] = new KeyValuePair<AnimationClip, AnimationClip>(overrides[i].Key, value);
            }
        }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            overrides.AddRange(this.overrides);
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var p in overrides)
            {
                int i = this.overrides.FindIndex(q => ReferenceEquals(q.Key, p.Key));
                if (i >= 0) this.overrides[i] = p;
                else this.overrides.Add(p);
            }
        }

        internal AnimationClip Find(string name)
        {
            var p = overrides.Find(q => q.Key.name == name);
            return p.Key == null ? null : p.Value ?? p.Key;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public float length;

        public bool IsName(string name) => name == this.name || name == "Base Layer." + this.name;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        private string state = "";

        // Triggers are bools that stay set until reset (GetBool reads them, as in Unity).
        public void SetTrigger(string name) => bools[name] = true;
        public void ResetTrigger(string name) => bools[name] = false;
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool b) && b;
        public void SetInteger(string name, int value) => ints[name] = value;
        public int GetInteger(string name) => ints.TryGetValue(name, out int i) ? i : 0;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int dot = stateName.LastIndexOf('.');
            state = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
        }

        public void Update(float deltaTime)
        {
        }

        // The clip of the current state: the override controller's clip of that name, else a 1 s placeholder.
        AnimationClip CurrentClip()
        {
            return (runtimeAnimatorController as AnimatorOverrideController)?.Find(state) ?? new AnimationClip { name = state };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { name = state, length = CurrentClip().length };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return new[] { new AnimatorClipInfo { clip = CurrentClip() } };
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        // Not driven: no state machine runs in the stand-in.
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, Animations.AnimatorControllerPlayable controller)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, Animations.AnimatorControllerPlayable controller)
        {
        }
    }
}

namespace UnityEngine.Animations
{
    public struct AnimatorControllerPlayable
    {
    }
}
