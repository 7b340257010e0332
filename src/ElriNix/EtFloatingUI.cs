/*
 * Moves a UI element from its resting anchored position toward a target anchored position while
 * fading its CanvasGroup alpha. Awake records the starting position and alpha. Stop restores them,
 * and every Play stops any running animation first, so each run begins from the same state. The
 * Animate coroutine interpolates both values on unscaled time, so it keeps running while the time
 * scale is zero, then either starts over when looping or fires OnDone. The object needs both a
 * CanvasGroup and a RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace ElriNix
{
    public class EtFloatingUI : MonoBehaviour
    {
        #region Private Properties

        [SerializeField]
        private float _duration = 1.0f;
        [SerializeField]
        private Vector2 _destination = Vector2.zero;
        [SerializeField]
        private float _alphaDestination = 0f;
        [SerializeField]
        private Text _text;
        [SerializeField]
        private bool _autoPlay;
        [SerializeField]
        private bool _loop;

        private RectTransform _rectTransform = null;
        private Vector2 _startPosition = Vector2.zero;
        private float _alphaStart = 0f;
        private CanvasGroup _canvasGroup = null;
        private Coroutine _animationCoroutine = null;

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
            _canvasGroup = this.GetComponent<CanvasGroup>();
            _rectTransform = this.GetComponent<RectTransform>();
            _startPosition = _rectTransform.anchoredPosition;
            _alphaStart = _canvasGroup.alpha;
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

        /// <summary>
        /// Sets the label before starting, so the new string shows from the first animated frame;
        /// _text must be assigned.
        /// </summary>
        public Coroutine Play(string text)
        {
            Stop();

            _text.text = text;

            Play();

            return _animationCoroutine;
        }

        public Coroutine Play()
        {
            Stop();

            _animationCoroutine = StartCoroutine(Animate());

            return _animationCoroutine;
        }

        public void Stop()
        {
            if (_animationCoroutine != null)
            {
                StopCoroutine(_animationCoroutine);
            }

            Init();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Puts back the recorded start position and alpha. The lookup when _rectTransform is null
        /// covers Stop or Play being called before Awake has run.
        /// </summary>
        private void Init()
        {
            if (_rectTransform == null)
            {
                _canvasGroup = this.GetComponent<CanvasGroup>();
                _rectTransform = this.GetComponent<RectTransform>();
                _startPosition = _rectTransform.anchoredPosition;
                _alphaStart = _canvasGroup.alpha;
            }

            _rectTransform.anchoredPosition = _startPosition;
            _canvasGroup.alpha = _alphaStart;
        }

        #endregion

        #region Events

        IEnumerator Animate()
        {
            Init();

            float time = _duration;

            while (time > 0)
            {
                // t falls from 1 to 0, so the values begin at the recorded start and end at the
                // destination. Example: duration 1, start y 0, destination y 100, with 0.25 s
                // left, gives y 75.
                _rectTransform.anchoredPosition = Vector2.Lerp(_destination, _startPosition, time / _duration);
                _canvasGroup.alpha = Mathf.Lerp(_alphaDestination, _alphaStart, time / _duration);

                time -= Time.unscaledDeltaTime;

                yield return new WaitForEndOfFrame();
            }

            // Sets the exact end values, since the last frame's t is rarely exactly 0. With a zero
            // duration the loop is skipped and only this applies.
            _rectTransform.anchoredPosition = _destination;
            _canvasGroup.alpha = _alphaDestination;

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
