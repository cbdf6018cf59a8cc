// Stand-in for the Input System's ReadOnlyArray, and the namespaces the game imports without using their types.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] items;
        internal ReadOnlyArray(TValue[] items) => this.items = items;
        public int Count => items?.Length ?? 0;
        public TValue this[int index] => items[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(items ?? new TValue[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

// An internal type makes each namespace exist for the game's `using`.
namespace UnityEngine.InputSystem.Users { internal static class Placeholder { } }
namespace UnityEngine.InputSystem.UI { internal static class Placeholder { } }
namespace UnityEngine.InputSystem.LowLevel { internal static class Placeholder { } }
