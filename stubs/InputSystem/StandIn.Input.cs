// Stand-in engine's input side: simulated controls pressed, released and moved by path, applied at the start of the next frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static partial class StandIn
    {
        static readonly List<(InputControl c, object v)> inputQueue = new List<(InputControl, object)>();

        // A button such as "<Keyboard>/e", "<Gamepad>/buttonSouth", "<Mouse>/leftButton" or "<Gamepad>/dpad/up".
        public static void Press(string controlPath) => QueueInput(controlPath, 1f);

        public static void Release(string controlPath) => QueueInput(controlPath, 0f);

        // Press, run one frame, release (the release applies on the following frame).
        public static void Tap(string controlPath)
        {
            Press(controlPath);
            Frame();
            Release(controlPath);
        }

        // A stick, dpad or pointer position such as "<Gamepad>/leftStick" or "<Mouse>/position".
        public static void Move(string controlPath, Vector2 value) => QueueInput(controlPath, value);

        static void QueueInput(string path, object value)
        {
            InputControl c = InputSystem.InputSystem.Resolve(path);
            if (value is Vector2 ? !(c is Vector2Control) : !(c is AxisControl))
                throw new ArgumentException("No simulated " + (value is Vector2 ? "stick" : "button") + " at " + path);
            inputQueue.Add((c, value));
        }

        static partial void InputUpdate()
        {
            InputAction.frame++;
            InputAction.EvaluateAll();
            var events = inputQueue.ToArray();
            inputQueue.Clear();
            foreach (var (c, v) in events)
                InputSystem.InputSystem.Apply(c, v);
        }

        static partial void ResetInput()
        {
            inputQueue.Clear();
            InputSystem.InputSystem.Reset();
        }
    }
}
