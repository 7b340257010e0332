/*
 * Animates an object's x and y scale along two AnimationCurves over a fixed duration, then returns
 * to the original scale and either starts over or fires OnDone. Awake stores the starting scale
 * and creates the EtCoroutine that runs Animate. Play always stops first, and Stop restores the
 * stored scale. Time is unscaled, so the animation runs while the time scale is zero.
 */
using UnityEngine;
using System.Collections;

namespace ElriNix
{
    public class GrowUI : MonoBehaviour
    {
        /// <summary>
        /// Scalar multiplies the stored scale by the curve value; Additive adds the curve value to
        /// it.
        /// </summary>
        public enum GrowType
        {
            Scalar,
            Additive
        }

        #region Private Properties

        [SerializeField]
        private GrowType _growType;
        [SerializeField]
        private AnimationCurve _verticalCurve;
        [SerializeField]
        private AnimationCurve _horizontalCurve;
        [SerializeField]
        private float _duration = 1.0f;
        [Header("General settings")]
        [SerializeField]
        private bool _autoPlay = false;
        [SerializeField]
        private bool _loop = false;

        private Vector3 _normalSize = Vector3.zero;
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
            _normalSize = this.transform.localScale;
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

        /// <summary>
        /// Returns false when the component is inactive or disabled, since a coroutine can't start
        /// then, so a caller can try again later.
        /// </summary>
        public bool Play()
        {
            // Force stop if already playing.
            Stop();

            if (_animationCoroutine != null && this.isActiveAndEnabled)
            {
                Coroutine c = _animationCoroutine.Start(Animate(), _loop);
                return c != null;
            }
            else
            {
                // Something went wrong, so tell it to try again.
                return false;
            }
        }

        public void Stop()
        {
            if (_animationCoroutine != null)
            {
                _animationCoroutine.Stop();
            }

            this.transform.localScale = _normalSize;
        }

        #endregion

        #region Events

        IEnumerator Animate()
        {
            this.transform.localScale = _normalSize;

            float time = 0;
            float normalizedTime = 0;

            while (time < _duration)
            {
                time += Time.unscaledDeltaTime;
                // Clamping keeps the last frame's curve lookup at exactly 1 even when time
                // overshoots the duration.
                normalizedTime = Mathf.Clamp01(time / _duration);

                Vector3 localScale = _normalSize;
                
                switch (_growType)
                {
                    case GrowType.Scalar:
                        // Example: a stored scale of 2 and a curve value of 1.5 give 3 here, but
                        // 3.5 in the Additive case. z is left unchanged.
                        localScale.x *= _horizontalCurve.Evaluate(normalizedTime);
                        localScale.y *= _verticalCurve.Evaluate(normalizedTime);
                        break;
                    case GrowType.Additive:
                        localScale.x += _horizontalCurve.Evaluate(normalizedTime);
                        localScale.y += _verticalCurve.Evaluate(normalizedTime);
                        break;
                }

                this.transform.localScale = localScale;

                yield return new WaitForEndOfFrame();
            }

            // The curves' end values are not kept; the object always returns to the stored scale.
            this.transform.localScale = _normalSize;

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
