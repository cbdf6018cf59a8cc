// Stand-in for the Input System's devices: one simulated Keyboard, Gamepad and Mouse, and the InputSystem class.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public struct InputDeviceDescription
    {
        public string product { get; internal set; }
    }

    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected }

    public class InputDevice : InputControl
    {
        static int ids;
        public string layout { get; }
        public InputDeviceDescription description { get; }
        public int deviceId { get; } = ++ids;

        internal InputDevice(string layout, string buttons, string sticks)
        {
            this.layout = name = displayName = layout;
            description = new InputDeviceDescription { product = layout };
            foreach (string b in buttons.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                Add(new ButtonControl(), b);
            foreach (string s in sticks.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                Add(new Vector2Control(), s);
        }

        // Finds the control at a path below the device, e.g. "leftStick/up".
        internal InputControl Resolve(string p)
        {
            InputControl c = this;
            foreach (string part in p.Split('/'))
                if ((c = c.Child(part)) == null)
                    break;
            return c;
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current => InputSystem.Find<Keyboard>();
        public ButtonControl altKey => (ButtonControl)Child("alt");
        public ButtonControl ctrlKey => (ButtonControl)Child("ctrl");
        // Characters typed on the keyboard, one event each.
        public event Action<char> onTextInput;
        internal void SendText(string text) { foreach (char c in text) onTextInput?.Invoke(c); }

        internal Keyboard() : base("Keyboard", "", "")
        {
            foreach (string n in new[] { "Alt", "Ctrl", "Shift" })
                Add(new EitherKey { a = (AxisControl)Child("left" + n), b = (AxisControl)Child("right" + n) }, n.ToLower());
        }

        // Any key name is a key.
        internal override InputControl Child(string n) => base.Child(n) ?? Add(new ButtonControl(), n);

        // "alt", "ctrl", "shift": pressed while either the left or the right key is.
        class EitherKey : ButtonControl
        {
            internal AxisControl a, b;
            internal override float magnitude => Math.Max(a.v, b.v);
            internal override object value => magnitude;
            internal override void Set(float f) => a.v = f;
        }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current => InputSystem.Find<Gamepad>();
        internal float lowMotor, highMotor;

        internal Gamepad() : base("Gamepad", "buttonSouth buttonEast buttonWest buttonNorth start select leftShoulder rightShoulder "
            + "leftTrigger rightTrigger leftStickPress rightStickPress", "leftStick rightStick dpad") { }

        /// <summary>
        /// The speeds are only stored in lowMotor and highMotor, and no rumble is produced, whereas
        /// the Input System sends them to the gamepad's motors.
        /// </summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowMotor = lowFrequency;
            highMotor = highFrequency;
        }
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position => (Vector2Control)Child("position");
        internal Pointer(string layout, string buttons) : base(layout, buttons, "position") { }
    }

    public class Mouse : Pointer
    {
        public static Mouse current => InputSystem.Find<Mouse>();
        internal Mouse() : base("Mouse", "leftButton rightButton middleButton") { }
    }

    public static class InputSystem
    {
        static readonly List<InputDevice> all = new List<InputDevice>();
        /// <summary>
        /// This event is never raised in this stub, unlike the Input System, which raises it when a
        /// device is added, removed, disconnected or reconnected.
        /// </summary>
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        static InputSystem() => Reset();

        internal static T Find<T>() where T : InputDevice => (T)all.Find(d => d is T);

        public static InputDevice GetDevice(string nameOrLayout) =>
            all.Find(d => string.Equals(d.name, nameOrLayout, StringComparison.OrdinalIgnoreCase)
                || string.Equals(d.layout, nameOrLayout, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The alsoResetDontResetControls argument is ignored, so every control is cleared. In the
        /// Input System, passing false leaves controls marked as not to be reset untouched.
        /// </summary>
        public static void ResetDevice(InputDevice device, bool alsoResetDontResetControls = false)
        {
            device.Clear();
            InputAction.EvaluateAll();
        }

        // Resolves a binding path such as "<Gamepad>/leftStick/up"; null if no device has it.
        internal static InputControl Resolve(string path)
        {
            int k = path?.IndexOf('>') ?? -1;
            if (k < 0 || path[0] != '<' || path.Length < k + 3)
                return null;
            InputDevice d = all.Find(x => string.Equals(x.layout, path.Substring(1, k - 1), StringComparison.OrdinalIgnoreCase));
            return d?.Resolve(path.Substring(k + 2));
        }

        // One simulated event: a control takes a value, then rebinding, scheme switching and actions react.
        internal static void Apply(InputControl c, object value)
        {
            if (value is Vector2 v)
                ((Vector2Control)c).Set(v);
            else
                ((AxisControl)c).Set((float)value);
            if (c.magnitude > 0)
            {
                InputControl pressed = c is ButtonControl ? c : c.kids.Find(k => k.IsPressed());
                if (pressed != null && InputActionRebindingExtensions.RebindingOperation.running.Count > 0)
                    InputActionRebindingExtensions.RebindingOperation.running[0].Take(pressed);
                PlayerInput.DeviceUsed(c.device);
            }
            InputAction.EvaluateAll();
        }

        internal static void Reset()
        {
            all.Clear();
            all.Add(new Keyboard());
            all.Add(new Gamepad());
            all.Add(new Mouse());
            onDeviceChange = null;
            InputAction.Reset();
            PlayerInput.players.Clear();
            InputActionRebindingExtensions.RebindingOperation.running.Clear();
        }
    }
}
