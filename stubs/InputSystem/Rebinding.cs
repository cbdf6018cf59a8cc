// Stand-in for the Input System's binding overrides and interactive rebinding (the next control pressed becomes the binding).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            InputBinding x = action.b[bindingIndex];
            x.overridePath = path;
            action.b[bindingIndex] = x;
        }

        public static void RemoveAllBindingOverrides(this InputActionAsset actions)
        {
            foreach (InputActionMap m in actions.mapList)
                foreach (InputAction a in m.list)
                    for (int i = 0; i < a.b.Count; i++)
                        a.ApplyBindingOverride(i, null);
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) =>
            new RebindingOperation { action = action, index = Math.Max(bindingIndex, 0) };

        public class RebindingOperation : IDisposable
        {
            internal static readonly List<RebindingOperation> running = new List<RebindingOperation>();
            internal InputAction action;
            internal int index;
            Action<RebindingOperation, string> apply;
            Action<RebindingOperation> complete, cancel;
            bool started;

            public RebindingOperation OnApplyBinding(Action<RebindingOperation, string> callback)
            {
                apply = callback;
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                complete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                cancel = callback;
                return this;
            }

            /// <summary>
            /// The operation starts even while the action is enabled, unlike the Input System,
            /// which throws in that case.
            /// </summary>
            public RebindingOperation Start()
            {
                started = true;
                running.Add(this);
                return this;
            }

            public void Cancel()
            {
                if (!started)
                    return;
                started = false;
                running.Remove(this);
                cancel?.Invoke(this);
            }

            public void Dispose() => running.Remove(this);

            // The control pressed while waiting: its path (e.g. "<Keyboard>/k") is applied, then the operation completes.
            internal void Take(InputControl c)
            {
                running.Remove(this);
                if (apply != null)
                    apply(this, c.layoutPath);
                else
                    action.ApplyBindingOverride(index, c.layoutPath);
                if (!started)
                    return;
                started = false;
                complete?.Invoke(this);
            }
        }
    }

    public static class InputActionSetupExtensions
    {
        public static BindingSyntax ChangeBinding(this InputAction action, int index) => new BindingSyntax { action = action, index = index };

        public struct BindingSyntax
        {
            internal InputAction action;
            internal int index;

            // Replaces the binding with the given one; it stays the binding of this action.
            public BindingSyntax To(InputBinding binding)
            {
                binding.action = action.b[index].action;
                action.b[index] = binding;
                return this;
            }
        }
    }
}
