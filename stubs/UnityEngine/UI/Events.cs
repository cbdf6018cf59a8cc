// Stand-in for Unity's UnityEvent family: runtime listeners added, removed and invoked in order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public UnityEngine.Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> calls;

        private List<Delegate> Calls => calls ??= new List<Delegate>();

        protected void Add(Delegate d) => Calls.Add(d);

        protected void Remove(Delegate d) => Calls.RemoveAll(c => c.Equals(d));

        // A snapshot, so listeners added or removed while invoking take effect on the next Invoke.
        protected Delegate[] Snapshot() => Calls.ToArray();

        // Listeners set in the editor (a scene's or prefab's), by target and method name: Instantiate points a copy's at its copies.
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistent(Delegate d) => m_PersistentCalls.Add(new PersistentCall { target = d.Target as UnityEngine.Object, methodName = d.Method.Name });

        // Run before the runtime listeners; a method without parameters takes none of the event's arguments.
        protected void InvokePersistent(params object[] args)
        {
            foreach (var p in m_PersistentCalls.ToArray())
            {
                if (p.target == null) continue;
                var m = p.target.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                    .First(x => x.Name == p.methodName && (x.GetParameters().Length == args.Length || x.GetParameters().Length == 0));
                try { m.Invoke(p.target, m.GetParameters().Length == 0 ? null : args); }
                catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException); }
            }
        }

        public void RemoveAllListeners() => Calls.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction a in Snapshot())
                a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> a in Snapshot())
                a(arg0);
        }
    }
}
