// Stand-in for the core of the uPromise plug-in that the game vendors in part (src has DeferredState and
// PromiseExtensions): Deferred, Promise with Then, and the two behaviours PromiseExtensions runs coroutines on.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoltaVex.ThirdParty.uPromise
{
    /// <summary>The side that settles a promise: Resolve or Reject once; later calls are ignored.</summary>
    public class Deferred
    {
        readonly List<Action> _onResolved = new List<Action>();
        readonly List<Action> _onRejected = new List<Action>();

        public DeferredState State { get; private set; }

        public void Resolve() { Settle(DeferredState.Resolved, _onResolved); }
        public void Reject() { Settle(DeferredState.Rejected, _onRejected); }

        void Settle(DeferredState state, List<Action> handlers)
        {
            if (State != DeferredState.Pending) return;
            State = state;
            foreach (Action handler in handlers.ToArray()) handler();
            _onResolved.Clear();
            _onRejected.Clear();
        }

        /// <summary>Calls onResolved or onRejected when settled, at once if it already is.</summary>
        internal void Done(Action onResolved, Action onRejected)
        {
            if (State == DeferredState.Resolved) onResolved();
            else if (State == DeferredState.Rejected) onRejected();
            else { _onResolved.Add(onResolved); _onRejected.Add(onRejected); }
        }
    }

    /// <summary>The read side of a Deferred.</summary>
    public class Promise
    {
        readonly Deferred _deferred;

        public Promise(Deferred deferred) { _deferred = deferred; }

        public DeferredState State { get { return _deferred.State; } }

        /// <summary>Once this resolves, runs next (its argument is the value, none here) and settles as the
        /// promise it returns; a rejection passes on without running next.</summary>
        public Promise Then(Func<object, Promise> next)
        {
            var chained = new Deferred();
            _deferred.Done(() => next(null)._deferred.Done(chained.Resolve, chained.Reject), chained.Reject);
            return new Promise(chained);
        }
    }

    /// <summary>A hidden, persistent behaviour to run coroutines that belong to no object.</summary>
    public class GlobalMonoBehaviour : MonoBehaviour
    {
        static GlobalMonoBehaviour _instance;

        public static GlobalMonoBehaviour Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("GlobalMonoBehaviour");
                    go.hideFlags = HideFlags.HideAndDontSave;
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<GlobalMonoBehaviour>();
                }
                return _instance;
            }
        }
    }

    /// <summary>Runs a coroutine on its owner object: onComplete when it ends, onDestroyed when the owner goes
    /// first.</summary>
    public class CoroutineWrapperBehaviour : MonoBehaviour
    {
        Action _onDestroyed;

        public static CoroutineWrapperBehaviour CreateOn(GameObject owner, IEnumerator routine, Action onComplete, Action onDestroyed)
        {
            var wrapper = owner.AddComponent<CoroutineWrapperBehaviour>();
            wrapper._onDestroyed = onDestroyed;
            wrapper.StartCoroutine(wrapper.Run(routine, onComplete));
            return wrapper;
        }

        IEnumerator Run(IEnumerator routine, Action onComplete)
        {
            yield return StartCoroutine(routine);
            _onDestroyed = null;
            if (onComplete != null) onComplete();
            Destroy(this);
        }

        void OnDestroy()
        {
            if (_onDestroyed != null) _onDestroyed();
        }
    }
}
