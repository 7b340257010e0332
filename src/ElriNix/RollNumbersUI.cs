/*
 * Counts a displayed number from a start value to a target over _time seconds, shapes the progress
 * with the _rollRate curve, then fires OnDone. RollNumbers sets up the roll, and Update advances
 * it each frame on scaled time. The value is written either as one formatted string in _fullText
 * or split into up to four single-character texts, from the units digit leftward. In the split
 * mode, Update plays the GrowUI of the tens, hundreds or thousands text whenever that place
 * changes during a frame.
 */
using UnityEngine;
using TMPro;

namespace ElriNix
{
    public class RollNumbersUI : MonoBehaviour
    {
        #region Private Properties

        [Header("Simple Rolling Number References")]
        [SerializeField]
        protected TextMeshProUGUI _fullText = null;
        [Header("Popping Character References")]
        [SerializeField]
        protected TextMeshProUGUI _firstDigitText = null;
        [SerializeField]
        protected TextMeshProUGUI _secondDigitText = null;
        [SerializeField]
        protected TextMeshProUGUI _thirdDigitText = null;
        [SerializeField]
        protected TextMeshProUGUI _fourthDigitText = null;
        [SerializeField]
        protected GrowUI _secondDigitGrow = null;
        [SerializeField]
        protected GrowUI _thirdDigitGrow = null;
        [SerializeField]
        protected GrowUI _fourthDigitGrow = null;
        [SerializeField]
        protected float _time = 0.5f;
        [SerializeField]
        protected AnimationCurve _rollRate = null;

        protected bool _rolling = false;
        /// <summary>
        /// Defaults to true, so before any RollNumbers call Update returns early unless
        /// _firstDigitText is assigned.
        /// </summary>
        protected bool _popCharacters = true;
        protected float _startValue = 0;
        protected float _currentValue = 0;
        protected float _previousValue = 0;
        protected float _targetValue = 0;
        protected float _elapsed = 0;
        protected float _range = 0;

        private EtSafeAction _onDone = new EtSafeAction();

        #endregion

        #region Public Properties

        public EtSafeAction OnDone
        {
            get { return _onDone; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Does nothing unless the text objects for the chosen mode exist. Otherwise the display
        /// switches to the start value at once.
        /// </summary>
        public void RollNumbers(float current, float target, bool interuptCurrentRoll = false, bool popCharacters = true)
        {
            if (popCharacters && _firstDigitText == null)
            {
                return;
            }
            else if (!popCharacters && _fullText == null)
            {
                return;
            }

            // Reset start value
            if (!_rolling || interuptCurrentRoll)
            {
                _startValue = current;
            }
            else if (_rolling)
            {
                _startValue = _currentValue;
            }

            _rolling = true;
            _currentValue = _startValue;
            _targetValue = target;
            // Signed, so a target below the start counts down.
            _range = _targetValue - _startValue;
            _elapsed = 0;
            _popCharacters = popCharacters;

            if (_popCharacters)
            {
                SetText(Mathf.FloorToInt(_startValue).ToString());
            }
            else
            {
                SetText(FormattingUtilities.GetFormattedNumber(Mathf.FloorToInt(_startValue), true, true).ToString(), false);
            }
        }

        /// <summary>
        /// Fills the digit texts from the rightmost character: "1234" puts 4 in the first, 3 in the
        /// second, 2 in the third and 1 in the fourth, and "57" leaves the third and fourth empty.
        /// Characters beyond four are not shown. Only _firstDigitText is null-checked, so the other
        /// three must be assigned for the split mode. Each mode clears the other mode's texts.
        /// </summary>
        public void SetText(string text, bool individualCharacterPop = true)
        {
            if (individualCharacterPop && _firstDigitText == null)
            {
                return;
            }
            else if (!individualCharacterPop && _fullText == null)
            {
                return;
            }

            if (individualCharacterPop)
            {
                if (_fullText != null)
                {
                    _fullText.text = string.Empty;
                }

                if (text.Length > 0)
                {
                    _firstDigitText.text = text[text.Length - 1].ToString();

                    if (text.Length <= 1)
                    {
                        _secondDigitText.text = string.Empty;
                        _thirdDigitText.text = string.Empty;
                        _fourthDigitText.text = string.Empty;
                    }
                }
                else
                {
                    _firstDigitText.text = string.Empty;
                }

                if (text.Length > 1)
                {
                    _secondDigitText.text = text[text.Length - 2].ToString();

                    if (text.Length <= 2)
                    {
                        _thirdDigitText.text = string.Empty;
                        _fourthDigitText.text = string.Empty;
                    }
                }
                else
                {
                    _secondDigitText.text = string.Empty;
                }

                if (text.Length > 2)
                {
                    _thirdDigitText.text = text[text.Length - 3].ToString();

                    if (text.Length <= 3)
                    {
                        _fourthDigitText.text = string.Empty;
                    }
                }
                else
                {
                    _thirdDigitText.text = string.Empty;
                }

                if (text.Length > 3)
                {
                    _fourthDigitText.text = text[text.Length - 4].ToString();
                }
                else
                {
                    _fourthDigitText.text = string.Empty;
                }
            }
            else
            {
                if (_firstDigitText != null)
                {
                    _firstDigitText.text = string.Empty;
                    _secondDigitText.text = string.Empty;
                    _thirdDigitText.text = string.Empty;
                    _fourthDigitText.text = string.Empty;
                }

                _fullText.text = text;
            }
        }

        private void Update()
        {
            // Update does nothing without _firstDigitText when popping characters.
            if (_popCharacters && _firstDigitText == null)
            {
                return;
            }

            if (_rolling)
            {
                if (_elapsed < _time)
                {
                    // Clamps elapsed at _time, so the final curve lookup is at 1.
                    _elapsed = Mathf.MoveTowards(_elapsed, _time, Time.deltaTime);

                    _previousValue = _currentValue;
                    // Example: start 0, target 200, _time 0.5 and elapsed 0.25 evaluate the curve
                    // at 0.5, and a curve value of 0.5 gives 100.
                    _currentValue = _startValue + (_range * _rollRate.Evaluate(_elapsed / _time));

                    if (_popCharacters)
                    {
                        if (_targetValue > _startValue)
                        {
                            // The tens place changed if the remainder wrapped to a smaller value
                            // or the value moved by 10 or more in one frame. Example: 19.6 to 21.3
                            // gives remainders 9.6 and 1.3, so the tens text pops. The hundreds
                            // and thousands checks follow the same rule.
                            if ((_currentValue > _previousValue) && ((_currentValue % 10f) < (_previousValue % 10f) || (_currentValue - _previousValue) >= 10f))
                            {
                                // GrowUI.Play stops a running pop first, so a digit that changes
                                // on consecutive frames restarts its pop each time.
                                _secondDigitGrow.Play();
                            }

                            if ((_currentValue > _previousValue) && ((_currentValue % 100f) < (_previousValue % 100f) || (_currentValue - _previousValue) >= 100f))
                            {
                                _thirdDigitGrow.Play();
                            }

                            if ((_currentValue > _previousValue) && ((_currentValue % 1000f) < (_previousValue % 1000f) || (_currentValue - _previousValue) >= 1000f))
                            {
                                _fourthDigitGrow.Play();
                            }
                        }
                        else
                        {
                            // Counting down mirrors the test: 20.4 to 18.9 gives remainders 0.4
                            // and 8.9, so the tens text pops. An equal start and target also land
                            // here but never pop, because the value doesn't change.
                            if ((_currentValue < _previousValue) && ((_currentValue % 10f) > (_previousValue % 10f) || (_previousValue - _currentValue) >= 10f))
                            {
                                _secondDigitGrow.Play();
                            }

                            if ((_currentValue < _previousValue) && ((_currentValue % 100f) > (_previousValue % 100f) || (_previousValue - _currentValue) >= 100f))
                            {
                                _thirdDigitGrow.Play();
                            }

                            if ((_currentValue < _previousValue) && ((_currentValue % 1000f) > (_previousValue % 1000f) || (_previousValue - _currentValue) >= 1000f))
                            {
                                _fourthDigitGrow.Play();
                            }
                        }
                    }
                    
                    if (_popCharacters)
                    {
                        SetText(Mathf.FloorToInt(_currentValue).ToString());
                    }
                    else
                    {
                        SetText(FormattingUtilities.GetFormattedNumber(Mathf.FloorToInt(_currentValue), true, true).ToString(), false);
                    }
                }
                else
                {
                    // Runs on the frame after elapsed reaches _time and writes the exact target,
                    // which also covers a curve that does not end at 1. A _time of zero or less
                    // finishes on the first Update.
                    _rolling = false;

                    _currentValue = _targetValue;

                    if (_popCharacters)
                    {
                        SetText(Mathf.FloorToInt(_targetValue).ToString());
                    }
                    else
                    {
                        SetText(FormattingUtilities.GetFormattedNumber(Mathf.FloorToInt(_targetValue), true, true).ToString(), false);
                    }

                    OnDone.Fire();
                }
            }
        }

        #endregion
    }
}
