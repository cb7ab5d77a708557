// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent / UnityEvent<T0> with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        // Listeners run in the order added; one added or removed while invoking takes effect on the next Invoke.
        internal List<Delegate> m_calls = new List<Delegate>();

        internal void Add(Delegate call) { if (call != null) m_calls.Add(call); }
        internal Delegate[] Calls => m_calls.ToArray();
        /// <summary>
        /// There is no RemoveListener here; Unity's UnityEvent has one.
        /// </summary>
        public void RemoveAllListeners() => m_calls.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() { foreach (var c in Calls) ((UnityAction)c)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) { foreach (var c in Calls) ((UnityAction<T0>)c)(arg0); }
    }
}
