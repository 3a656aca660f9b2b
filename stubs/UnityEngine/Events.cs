// Stand-in for Unity: UnityEvent, UnityEvent<T> and UnityAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// Only runtime listeners: listeners wired in the inspector are the host's AddListener calls.
    [Serializable]
    public abstract class UnityEventBase
    {
        /// Runtime listeners are not copied by Instantiate, as in Unity.
        [NonSerialized]
        private List<Delegate> listeners;

        protected void Add(Delegate listener)
        {
            (listeners ??= new List<Delegate>()).Add(listener);
        }

        /// A copy, so listeners added during Invoke take effect from the next Invoke.
        protected Delegate[] Snapshot()
        {
            return listeners == null ? Array.Empty<Delegate>() : listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in Snapshot())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Snapshot())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
