// Stand-in for the Input System's InputAction: value from its bindings' controls, phases, callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    internal enum Phase { Started, Performed, Canceled }

    public class InputAction
    {
        internal static readonly List<InputAction> live = new List<InputAction>();
        internal static int frame;
        internal readonly List<InputBinding> b = new List<InputBinding>();
        internal string type, interactions;
        internal object val;
        bool pressed, muted, going;
        int pressFrame = -1, releaseFrame = -1, performFrame = -1;

        internal InputAction(string name, string type, Guid id, string interactions)
        {
            this.name = name;
            this.type = type ?? "Value";
            this.id = id;
            this.interactions = interactions ?? "";
        }

        public string name { get; }
        public Guid id { get; }
        public InputActionMap actionMap { get; internal set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(b.ToArray());
        public ReadOnlyArray<InputControl> controls => new ReadOnlyArray<InputControl>(Controls().ToArray());
        public bool enabled => live.Contains(this);
        public bool triggered => performFrame == frame;
        public event Action<CallbackContext> started, performed, canceled;

        public bool IsPressed() => enabled && pressed;
        public bool WasPressedThisFrame() => pressFrame == frame;
        public bool WasReleasedThisFrame() => releaseFrame == frame;
        public T ReadValue<T>() where T : struct => InputValue.As<T>(val);
        public override string ToString() => actionMap?.name + "/" + name + "[" + string.Join(",", Controls().Select(c => c.path)) + "]";

        public void Enable()
        {
            if (enabled)
                return;
            live.Add(this);
            // A button held while enabling acts only from its next press; values are checked on the next update.
            pressed = muted = type == "Button" && Measure().m >= 0.5f;
        }

        public void Disable()
        {
            if (!live.Remove(this))
                return;
            val = null;
            pressed = muted = false;
            if (going)
            {
                going = false;
                Fire(Phase.Canceled);
            }
        }

        // The controls of the bindings that the control scheme lets through, in binding order.
        IEnumerable<InputControl> Controls() => b.Where(x => !x.isComposite && Passes(x))
            .Select(x => InputSystem.Resolve(x.effectivePath)).Where(c => c != null).Distinct();

        bool Passes(InputBinding x)
        {
            string mask = actionMap?.asset?.mask;
            return string.IsNullOrEmpty(x.groups) || mask == null
                || x.groups.Split(';').Contains(mask, StringComparer.OrdinalIgnoreCase);
        }

        // The value of the most actuated binding (a 2DVector composite counts as one).
        (object v, float m) Measure()
        {
            object best = null;
            float top = 0;
            for (int i = 0; i < b.Count; i++)
            {
                object v = null;
                float m = 0;
                if (b[i].isComposite)
                {
                    Vector2 d = Vector2.zero;
                    for (; i + 1 < b.Count && b[i + 1].isPartOfComposite; i++)
                    {
                        InputControl c = Passes(b[i + 1]) ? InputSystem.Resolve(b[i + 1].effectivePath) : null;
                        float f = c?.magnitude ?? 0;
                        switch (b[i + 1].name?.ToLower())
                        {
                            case "up": d.y += f; break;
                            case "down": d.y -= f; break;
                            case "left": d.x -= f; break;
                            case "right": d.x += f; break;
                        }
                    }
                    m = d.magnitude;
                    v = m > 1 ? d / m : d;
                    m = Math.Min(m, 1);
                }
                else if (!b[i].isPartOfComposite && Passes(b[i]) && InputSystem.Resolve(b[i].effectivePath) is InputControl c)
                {
                    v = c.value;
                    m = c.magnitude;
                }
                if (m > top)
                {
                    best = v;
                    top = m;
                }
            }
            return (best, top);
        }

        internal static void EvaluateAll()
        {
            foreach (InputAction a in live.ToArray())
                if (a.enabled)
                    a.Evaluate();
        }

        void Evaluate()
        {
            (object v, float m) = Measure();
            bool was = pressed;
            pressed = m >= 0.5f;
            if (muted)
            {
                muted = pressed;
                return;
            }
            if (pressed != was)
            {
                if (pressed)
                    pressFrame = frame;
                else
                    releaseFrame = frame;
            }
            // The only interaction read is the Press behavior setting. Other interactions such as
            // Hold or Tap are not simulated, unlike in the Input System.
            if (type == "Button")
            {
                if (pressed && !was)
                {
                    val = v;
                    going = true;
                    Fire(Phase.Started);
                    // Press(behavior=1) performs on release only; behavior=2 on press and on release.
                    if (!interactions.Contains("behavior=1"))
                        Fire(Phase.Performed);
                }
                else if (!pressed && was)
                {
                    val = v;
                    if (interactions.Contains("behavior="))
                        Fire(Phase.Performed);
                    val = null;
                    going = false;
                    Fire(Phase.Canceled);
                }
            }
            else if (!Equals(v, val))
            {
                val = v;
                if (m > 0)
                {
                    if (!going)
                    {
                        going = true;
                        Fire(Phase.Started);
                    }
                    Fire(Phase.Performed);
                }
                else if (going)
                {
                    going = false;
                    Fire(Phase.Canceled);
                }
            }
        }

        void Fire(Phase ph)
        {
            if (ph == Phase.Performed)
                performFrame = frame;
            var ctx = new CallbackContext { a = this, ph = ph };
            (ph == Phase.Started ? started : ph == Phase.Performed ? performed : canceled)?.Invoke(ctx);
            PlayerInput.Dispatch(this, ph);
        }

        internal static void Reset()
        {
            live.Clear();
            frame = 0;
        }

        public struct CallbackContext
        {
            internal InputAction a;
            internal Phase ph;
            public InputAction action => a;
            public bool started => a != null && ph == Phase.Started;
            public bool performed => a != null && ph == Phase.Performed;
            public bool canceled => a != null && ph == Phase.Canceled;
            public T ReadValue<T>() where T : struct => InputValue.As<T>(a?.val);
        }
    }
}
