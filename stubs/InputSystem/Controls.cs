// Stand-in for the Input System's controls: values set through StandIn, read by actions and the game.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        internal InputControl parent;
        internal readonly List<InputControl> kids = new List<InputControl>();
        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public InputDevice device => this as InputDevice ?? parent.device;
        public string path => parent?.path + "/" + name;
        // The binding form of the path, e.g. "<Keyboard>/e".
        internal string layoutPath => parent == null ? "<" + device.layout + ">" : parent.layoutPath + "/" + name;
        internal virtual float magnitude => 0;
        internal virtual object value => null;
        public bool IsPressed() => magnitude >= 0.5f;
        public override string ToString() => path;

        internal T Add<T>(T c, string n) where T : InputControl
        {
            c.name = c.displayName = n;
            c.parent = this;
            kids.Add(c);
            return c;
        }

        internal virtual InputControl Child(string n) => kids.Find(k => string.Equals(k.name, n, StringComparison.OrdinalIgnoreCase));

        internal virtual void Clear() => kids.ForEach(k => k.Clear());
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl
    {
        internal float v;
        internal override float magnitude => Math.Abs(v);
        internal override object value => v;
        internal virtual void Set(float f) => v = f;
        internal override void Clear() => v = 0;
    }

    public class ButtonControl : AxisControl
    {
        public bool isPressed => IsPressed();
    }

    // A stick or dpad: its up/down/left/right buttons hold the value.
    public class Vector2Control : InputControl
    {
        /// <summary>
        /// Only up, down, left and right children are made; the Input System's Vector2Control also
        /// has x and y axis children, which Child does not find here.
        /// </summary>
        internal Vector2Control()
        {
            foreach (string n in new[] { "up", "down", "left", "right" })
                Add(new ButtonControl(), n);
        }

        float K(int i) => ((AxisControl)kids[i]).v;
        public Vector2 ReadValue() => new Vector2(K(3) - K(2), K(0) - K(1));
        internal override float magnitude => ReadValue().magnitude;
        internal override object value => ReadValue();

        internal void Set(Vector2 p)
        {
            float[] f = { p.y, -p.y, -p.x, p.x };
            for (int i = 0; i < 4; i++)
                ((AxisControl)kids[i]).v = Math.Max(f[i], 0);
        }
    }
}
