/*
 * Pulses an object's uniform scale between its resting size and _maxScale a set number of times,
 * then either waits and starts over or fires OnDone. Awake stores the x scale as the resting size
 * and creates the EtCoroutine that runs Animate. Play always stops first, and Stop writes the
 * resting size back to all three axes. Each pulse grows, holds, shrinks and then waits the
 * intermediate delay, all counted on unscaled time so it runs while the time scale is zero.
 */
using UnityEngine;
using System.Collections;

namespace ElriNix
{
    public class EtPulseUI : MonoBehaviour
    {
        #region Private Properties

        [SerializeField]
        private float _intermediateDelay = 0.0f;
        [SerializeField]
        private float _growDuration = 1.0f;
        [SerializeField]
        private float _waitDuration = 1.0f;
        [SerializeField]
        private float _shrinkDuration = 1.0f;
        [SerializeField]
        private float _delay = 0.0f;
        [SerializeField]
        private int _pulseCount = 1;
        [SerializeField]
        private bool _autoPlay = false;
        [SerializeField]
        private bool _loop = false;
        [SerializeField]
        private bool _waitOnStart = false;
        [SerializeField]
        private float _maxScale = 1.0f;

        private float _normalSize = 1.0f;
        private EtCoroutine _animationCoroutine = null;

        private EtSafeAction _onDone = new EtSafeAction();

        #endregion

        #region Public Properties

        public EtSafeAction OnDone
        {
            get { return _onDone; }
        }

        #endregion

        #region Init

        private void Awake()
        {
            // Only x is read, so a non-uniform starting scale becomes uniform once Stop or Animate
            // applies it.
            _normalSize = this.transform.localScale.x;
            _animationCoroutine = new EtCoroutine(this);
        }

        private void OnEnable()
        {
            if (_autoPlay)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        #endregion

        #region Public Methods

        public void Play()
        {
            // Force stop if already playing.
            Stop();

            _animationCoroutine.Start(Animate(), _loop);
        }

        public void Stop()
        {
            _animationCoroutine.Stop();
            this.transform.localScale = Vector3.one * _normalSize;
        }

        #endregion

        #region Events

        IEnumerator Animate()
        {
            this.transform.localScale = Vector3.one * _normalSize;

            float time = 0;

            // With both _waitOnStart and _loop set, the loop branch below waits _delay and then
            // Play reruns this wait, so cycles are separated by two delays.
            if (_waitOnStart)
            {
                time = _delay;

                while (time > 0)
                {
                    time -= Time.unscaledDeltaTime;

                    yield return new WaitForEndOfFrame();
                }
            }
            
            // A zero or negative _pulseCount skips straight to the loop or OnDone step.
            for (int pulse = 0; pulse < _pulseCount; pulse++)
            {
                time = _growDuration;

                while (time > 0)
                {
                    // t falls from 1 to 0, so the scale goes from the resting size to _maxScale;
                    // the shrink phase below swaps the ends. Example: resting 1, max 1.5, half the
                    // grow time left, gives 1.25.
                    this.transform.localScale = Vector3.one * Mathf.Lerp(_maxScale, _normalSize, time / _growDuration);

                    time -= Time.unscaledDeltaTime;

                    yield return new WaitForEndOfFrame();
                }

                // Sets the exact peak, since the last frame rarely lands on t of 0.
                this.transform.localScale = Vector3.one * _maxScale;

                time = _waitDuration;

                while (time > 0)
                {
                    time -= Time.unscaledDeltaTime;

                    yield return new WaitForEndOfFrame();
                }

                time = _shrinkDuration;

                while (time > 0)
                {
                    this.transform.localScale = Vector3.one * Mathf.Lerp(_normalSize, _maxScale, time / _shrinkDuration);

                    time -= Time.unscaledDeltaTime;

                    yield return new WaitForEndOfFrame();
                }

                this.transform.localScale = Vector3.one * _normalSize;

                time = _intermediateDelay;

                while (time > 0)
                {
                    time -= Time.unscaledDeltaTime;

                    yield return new WaitForEndOfFrame();
                }
            }

            if (_loop)
            {
                time = _delay;

                while (time > 0)
                {
                    time -= Time.unscaledDeltaTime;

                    yield return new WaitForEndOfFrame();
                }

                Play();
            }
            else
            {
                OnDone.Fire();
            }
        }

        #endregion
    }
}
