/*
 * Runs an IEnumerator one step per frame inside a Unity coroutine on a caller MonoBehaviour, and
 * adds pause, resume and stop through a shared State value. Start stops any earlier driver, stores
 * the enumerator and launches UpdateCoroutine only if the caller is active and enabled. The driver
 * advances the enumerator while Running and idles while Paused. It ends once State becomes Done,
 * whether Stop set it or the sequence finished without Loop.
 */
using System.Collections;
using UnityEngine;

namespace ElriNix
{
    public class EtCoroutine
    {
        #region Fields
        private MonoBehaviour _caller;
        private Coroutine _internalCoroutine;
        #endregion

        public EtCoroutine(MonoBehaviour pCaller)
        {
            _caller = pCaller;
            // Starting as Done makes Pause and Resume do nothing before the first run.
            State = E_EtCoroutineState.Done;
        }

        #region Properties
        public E_EtCoroutineState State { get; private set; }
        public bool IsDone { get; private set; }
        public bool Loop { get; set; }
        #endregion

        #region Methods
        public Coroutine Start(IEnumerator pCoroutine, bool pLoop = false)
        {
            Stop();
            Loop = pLoop;

            _coroutine = pCoroutine;
            _internalCoroutine = null;

            // With a null or inactive caller nothing runs, null is returned and State stays Done.
            if (_caller != null && _caller.isActiveAndEnabled)
            {
                _internalCoroutine = _caller.StartCoroutine(UpdateCoroutine());
            }

            return _internalCoroutine;
        }

        public void Pause()
        {
            if (State == E_EtCoroutineState.Running)
            {
                State = E_EtCoroutineState.Paused;
            }
        }

        public void Resume()
        {
            if (State == E_EtCoroutineState.Paused)
            {
                State = E_EtCoroutineState.Running;
            }
        }

        public void Stop()
        {
            State = E_EtCoroutineState.Done;

            if (_internalCoroutine != null)
            {
                _caller.StopCoroutine(_internalCoroutine);
            }
        }

        private IEnumerator _coroutine;

        private IEnumerator UpdateCoroutine()
        {
            State = E_EtCoroutineState.Running;

            while (State != E_EtCoroutineState.Done)
            {
                if (State == E_EtCoroutineState.Paused)
                {
                    yield return null;
                }
                else if (_coroutine.MoveNext())
                {
                    // Whatever the enumerator yields is discarded, so each step waits exactly one
                    // frame even if it yields a wait instruction.
                    yield return null;
                }
                else
                {
                    if (Loop)
                    {
                        Start(_coroutine);
                    }
                    else
                    {
                        State = E_EtCoroutineState.Done;
                    }
                }
            }
        }
        #endregion
    }
}
