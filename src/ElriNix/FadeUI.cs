/*
 * Fades the alpha of a set of UI graphics toward a target at a fixed rate per second, and passes
 * each fade request on to nested FadeUI components with the same rate and target. FadeIn and
 * FadeOut either apply the target at once or set flags that Update reads each frame. Update moves
 * every graphic by rate times scaled delta time and clamps at the target. It finishes only once
 * its own graphics have reached the target and no nested component still reports isFading, and
 * then calls onFadedIn or onFadedOut once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ElriNix
{
    public class FadeUI : MonoBehaviour
    {
        #region Private Properties
        // Editor

        [SerializeField]
        protected float _fadeInRate = 10.0f;
        [SerializeField]
        protected float _fadeInTarget = 1.0f;
        [SerializeField]
        protected float _fadeOutRate = 10.0f;
        [SerializeField]
        protected float _fadeOutTarget = 0.0f;

        [SerializeField]
        protected MaskableGraphic[] _uiElements = null;
        [SerializeField]
        protected FadeUI[] _nestedFadeElements = null;

        // Other

        private float _fadeRate = 0.0f;
        private float _fadeTarget = 0.0f;
        /// <summary>
        /// Sets the direction in which Update moves alpha and which callback it raises; only
        /// animated calls change it.
        /// </summary>
        private bool _fadingIn = true;
        private bool _fading = false;

        #endregion

        #region Public Members

        public delegate void FadeEvent();
        public FadeEvent onFadedIn;
        public FadeEvent onFadedOut;

        #endregion

        #region Public Properties

        /// <summary>
        /// Lets a parent FadeUI wait for this component in its own Update.
        /// </summary>
        public bool isFading
        {
            get { return _fading; }
        }

        #endregion

        #region Public Methods

        public void FadeOut()
        {
            FadeOut(true);
        }

        public void FadeOut(bool animate)
        {
            FadeOut(_fadeOutRate, _fadeOutTarget, animate);
        }

        /// <summary>
        /// Nested components receive this call's rate and target rather than their own settings. An
        /// instant fade sets alpha directly and raises no callback, but it still ends any animated
        /// fade in progress on this component.
        /// </summary>
        public void FadeOut(float rate, float target, bool animate = true)
        {
            _fadeRate = rate;
            _fadeTarget = target;

            if (animate)
            {
                _fading = true;
                _fadingIn = false;
            }
            else
            {
                _fading = false;
                for (int i = 0; i < _uiElements.Length; i++)
                {
                    if (_uiElements[i] != null)
                    {
                        Color color = _uiElements[i].color;
                        color.a = _fadeTarget;
                        _uiElements[i].color = color;
                    }
                }
            }

            for (int i = 0; i < _nestedFadeElements.Length; i++)
            {
                if (_nestedFadeElements[i] != null)
                {
                    _nestedFadeElements[i].FadeOut(rate, target, animate);
                }
            }
        }

        public void FadeIn()
        {
            FadeIn(true);
        }

        public void FadeIn(bool animate)
        {
            FadeIn(_fadeInRate, _fadeInTarget, animate);
        }

        public void FadeIn(float rate, float target, bool animate = true)
        {
            _fadeRate = rate;
            _fadeTarget = target;

            if (animate)
            {
                _fading = true;
                _fadingIn = true;
            }
            else
            {
                // Skip animation
                _fading = false;
                for (int i = 0; i < _uiElements.Length; i++)
                {
                    if (_uiElements[i] != null)
                    {
                        Color color = _uiElements[i].color;
                        color.a = _fadeTarget;
                        _uiElements[i].color = color;
                    }
                }
            }

            for (int i = 0; i < _nestedFadeElements.Length; i++)
            {
                if (_nestedFadeElements[i] != null)
                {
                    _nestedFadeElements[i].FadeIn(rate, target, animate);
                }
            }
        }

        // Update only does work while _fading is true, and stops after it's done. This is mainly for performance.
        public void Update()
        {
            if (_fading)
            {
                bool stoppedFading = true;
                Color color;
                float alpha;
                float direction = 1.0f;

                if (!_fadingIn)
                {
                    direction = -1.0f;
                }

                for (int i = 0; i < _uiElements.Length; i++)
                {
                    if (_uiElements[i] != null)
                    {
                        color = _uiElements[i].color;
                        // Example: rate 10 and a 0.016 s frame add 0.16, so a fade from 0 to 1
                        // takes seven frames, with the last one clamped to 1.
                        alpha = color.a + (direction * _fadeRate * Time.deltaTime);

                        if (_fadingIn)
                        {
                            // When fading in, a graphic already above the target drops to it on
                            // the first frame; fading out mirrors this.
                            if (alpha >= _fadeTarget)
                            {
                                alpha = _fadeTarget;
                            }
                            else
                            {
                                stoppedFading = false;
                            }
                        }
                        else
                        {
                            if (alpha <= _fadeTarget)
                            {
                                alpha = _fadeTarget;
                            }
                            else
                            {
                                stoppedFading = false;
                            }
                        }

                        color.a = alpha;

                        _uiElements[i].color = color;
                    }
                }

                // Nested components update on their own, so this one may finish a frame after
                // them.
                for (int i = 0; i < _nestedFadeElements.Length; i++)
                {
                    if (_nestedFadeElements[i] != null && _nestedFadeElements[i].isFading)
                    {
                        stoppedFading = false;

                        break;
                    }
                }

                // Clearing _fading before the callback means each animated fade raises its event
                // once, and a callback can start a new fade.
                if (stoppedFading)
                {
                    _fading = false;

                    if (_fadingIn)
                    {
                        if (onFadedIn != null) onFadedIn();
                    }
                    else
                    {
                        if (onFadedOut != null) onFadedOut();
                    }
                }
            }
        }

        #endregion
    }
}
