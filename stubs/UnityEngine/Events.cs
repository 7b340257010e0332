// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent and UnityEvent<T0>, whose runtime listeners
// (AddListener/RemoveListener/RemoveAllListeners) are called by Invoke in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized: an Instantiate copy starts with none, as in Unity.
        [NonSerialized] readonly List<Delegate> m_Calls;

        protected UnityEventBase() { m_Calls = new List<Delegate>(); }

        protected void AddCall(Delegate call) { if (call != null) m_Calls.Add(call); }
        protected void RemoveCall(Delegate call) { m_Calls.RemoveAll(d => d.Equals(call)); }
        /// <summary>The listeners as they stand when Invoke starts; ones added during the call wait for the next.</summary>
        protected Delegate[] Calls() { return m_Calls.ToArray(); }
        public void RemoveAllListeners() { m_Calls.Clear(); }
        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { foreach (UnityAction c in Calls()) c(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls()) c(arg0); }
    }
}
