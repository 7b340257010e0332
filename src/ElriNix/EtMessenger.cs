/*
 * Keeps a global, string-keyed event bus in which each event name maps to one combined delegate in
 * a static dictionary. Every AddListener overload feeds AddListenerInternal, which creates the
 * entry on first use and chains the handler with Delegate.Combine. Every RemoveListener overload
 * unchains it with Delegate.Remove. Fire overloads pack up to four arguments into an object array
 * and call the chain through DynamicInvoke, so argument types are checked only at run time.
 */
using System;
using System.Collections.Generic;

namespace ElriNix
{
    public static class EtMessenger
    {
        /// <summary>
        /// A key stays after its last handler is removed and holds null; entries are never taken
        /// out of the dictionary.
        /// </summary>
        private static readonly Dictionary<string, Delegate> _events = new Dictionary<string, Delegate>();

        #region Listener managing
        private static void AddListenerInternal(string pEventType, Delegate pCallback)
        {
            if (_events.ContainsKey(pEventType) == false)
            {
                UnityEngine.Debug.Log("EtMessenger subscripton: " + pEventType);
                // Seeded with null; Combine(null, handler) returns the handler itself.
                _events.Add(pEventType, null);
            }

            // Combine throws if the new handler's delegate type differs from the one already
            // stored, e.g. an Action<int> added after an Action under the same name.
            _events[pEventType] = Delegate.Combine(_events[pEventType], pCallback);
        }

        public static void AddListener(string pEventType, Action pHandler)
        {
            AddListenerInternal(pEventType, pHandler);
        }

        public static void AddListener<T>(string pEventType, Action<T> pHandler)
        {
            AddListenerInternal(pEventType, pHandler);
        }

        public static void AddListener<T1, T2>(string pEventType, Action<T1, T2> pHandler)
        {
            AddListenerInternal(pEventType, pHandler);
        }

        public static void AddListener<T1, T2, T3>(string pEventType, Action<T1, T2, T3> pHandler)
        {
            AddListenerInternal(pEventType, pHandler);
        }

        public static void AddListener<T1, T2, T3, T4>(string pEventType, Action<T1, T2, T3, T4> pHandler)
        {
            AddListenerInternal(pEventType, pHandler);
        }

        public static void RemoveListenerInternal(string pEventType, Delegate pCallback)
        {
            if (_events.ContainsKey(pEventType) == false)
            {
                return;
            }

            // Remove takes out the last matching occurrence; a handler that is not in the chain
            // leaves it unchanged.
            _events[pEventType] = Delegate.Remove(_events[pEventType], pCallback);
        }

        public static void RemoveListener(string pEventType, Action pHandler)
        {
            RemoveListenerInternal(pEventType, pHandler);
        }

        public static void RemoveListener<T>(string pEventType, Action<T> pHandler)
        {
            RemoveListenerInternal(pEventType, pHandler);
        }

        public static void RemoveListener<T1, T2>(string pEventType, Action<T1, T2> pHandler)
        {
            RemoveListenerInternal(pEventType, pHandler);
        }

        public static void RemoveListener<T1, T2, T3>(string pEventType, Action<T1, T2, T3> pHandler)
        {
            RemoveListenerInternal(pEventType, pHandler);
        }

        public static void RemoveListener<T1, T2, T3, T4>(string pEventType, Action<T1, T2, T3, T4> pHandler)
        {
            RemoveListenerInternal(pEventType, pHandler);
        } 
        #endregion

        #region Fire event
        private static void FireInternal(string pEventType, params object[] pArgs)
        {
            if (_events.ContainsKey(pEventType) == false)
            {
                return;
            }

            Delegate callback = _events[pEventType];

            if (callback == null)
            {
                return;
            }

            // Handlers whose parameters don't match the fired arguments fail here at run time, and
            // an exception thrown inside a handler arrives wrapped in TargetInvocationException.
            _events[pEventType].DynamicInvoke(pArgs);
        }

        public static void Fire(string pEventType)
        {
            // With no extra arguments the params array is empty, which matches a parameterless
            // Action.
            FireInternal(pEventType);
        }

        public static void Fire<T>(string pEventType, T pArg1)
        {
            FireInternal(pEventType, pArg1);
        }

        public static void Fire<T1, T2>(string pEventType, T1 pArg1, T2 pArg2)
        {
            FireInternal(pEventType, pArg1, pArg2);
        }

        public static void Fire<T1, T2, T3>(string pEventType, T1 pArg1, T2 pArg2, T3 pArg3)
        {
            FireInternal(pEventType, pArg1, pArg2, pArg3);
        }

        public static void Fire<T1, T2, T3, T4>(string pEventType, T1 pArg1, T2 pArg2, T3 pArg3, T4 pArg4)
        {
            FireInternal(pEventType, pArg1, pArg2, pArg3, pArg4);
        }
        #endregion
    }
}
