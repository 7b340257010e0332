/*
 * Drives an Image's alpha through attack, decay, sustain and release phases, with delays before
 * and after, then either starts over or fires OnDone. Awake finds the Image, derives the sustain
 * time and creates the EtCoroutine that runs Animate. Play always stops first, and Stop writes
 * back the alpha saved in _original. Every phase counts down unscaled time, so the glow runs while
 * the time scale is zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace ElriNix
{
    public class GlowUI : MonoBehaviour
    {
        #region Private Properties

        [Header("Alpha values")]
        [SerializeField]
        private float _initial = 0.0f;
        [SerializeField]
        private float _peak = 1.0f;
        [SerializeField]
        private float _sustain = 0.8f;
        [Header("Timings")]
        [SerializeField]
        private float _totalDuration = 1.0f;
        [SerializeField]
        private float _initialDelay = 1.0f; // initial waiting time before reaching full glow
        [SerializeField]
        private float _attackDuration = 1.0f; // time to reach full glow
        [SerializeField]
        private float _decayDuration = 0.0f; // time to drop down to the sustain level
        private float _sustainDuration = 0.0f;
        [SerializeField]
        private float _releaseDuration = 0.0f; // time to go back to background
        [SerializeField]
        private float _finalDelay = 0.0f; // delay before looping
        [Header("General settings")]
        [SerializeField]
        private bool _autoPlay = false;
        [SerializeField]
        private bool _loop = false;

        /// <summary>
        /// Captured only in OnEnable when _autoPlay is set; otherwise it keeps 0, and Stop writes
        /// that to the image.
        /// </summary>
        private float _original = 0.0f;
        private Image _image = null;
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
            _image = this.GetComponent<Image>();
            // Sustain fills whatever part of _totalDuration the other phases leave, and it is
            // computed only once, here. Example: the defaults give 1 - 1 - 1 - 0 - 0 - 0 = -1, so
            // the sustain loop is skipped and a run lasts 2 s, longer than the total.
            _sustainDuration = _totalDuration - _initialDelay - _attackDuration - _decayDuration - _releaseDuration - _finalDelay;
            _animationCoroutine = new EtCoroutine(this);
        }

        private void OnEnable()
        {
            if (_autoPlay)
            {
                _original = _image.color.a;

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
            Stop();

            // The null check covers Play being called before Awake has created the coroutine.
            if (_animationCoroutine != null)
            {
                _animationCoroutine.Start(Animate(), _loop);
            }
        }

        public void Stop()
        {
            if (_animationCoroutine != null)
            {
                _animationCoroutine.Stop();
            }

            Color color = _image.color;
            color.a = _original;
            _image.color = color;
        }

        #endregion

        #region Events

        IEnumerator Animate()
        {
            float time = 0;
            // Only alpha changes; the RGB taken here is written back on every frame of the run.
            Color color = _image.color;

            // Initial glow
            color.a = _initial;
            _image.color = color;

            // Initial delay
            time = _initialDelay;

            while (time > 0)
            {
                time -= Time.unscaledDeltaTime;

                yield return new WaitForEndOfFrame();
            }

            // Attack
            time = _attackDuration;

            while (time > 0)
            {
                // Time is reduced before the lerp, so the final frame gets t at or below 0, which
                // Mathf.Lerp clamps to give exactly _peak. A zero duration skips the loop and its
                // division.
                time -= Time.unscaledDeltaTime;
                color.a = Mathf.Lerp(_peak, _initial, time / _attackDuration);
                _image.color = color;

                yield return new WaitForEndOfFrame();
            }

            // Decay
            time = _decayDuration;

            while (time > 0)
            {
                time -= Time.unscaledDeltaTime;
                color.a = Mathf.Lerp(_sustain, _peak, time / _decayDuration);
                _image.color = color;

                yield return new WaitForEndOfFrame();
            }

            // Sustain
            time = _sustainDuration;

            while (time > 0)
            {
                time -= Time.unscaledDeltaTime;

                yield return new WaitForEndOfFrame();
            }

            // Release
            time = _releaseDuration;

            while (time > 0)
            {
                time -= Time.unscaledDeltaTime;
                color.a = Mathf.Lerp(_initial, _sustain, time / _releaseDuration);
                _image.color = color;

                yield return new WaitForEndOfFrame();
            }

            // Final delay
            time = _finalDelay;

            while (time > 0)
            {
                time -= Time.unscaledDeltaTime;

                yield return new WaitForEndOfFrame();
            }

            // Looping goes through Play, so Stop resets alpha to _original before the next run
            // sets _initial.
            if (_loop)
            {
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
