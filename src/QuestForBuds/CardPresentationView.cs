/*
 * Shows a card's face and reverse side, with no levels or text. SetData picks the front sprite and
 * the not-found tint from the shared card layouts by rarity, or a flat rarity colour when no
 * layouts exist, then copies the card icon into every icon image. Update watches the Y rotation of
 * _cardTransform and swaps which of the two images is enabled and drawn on top.
 * FlipCardToReversedSide and FlipCardToFaceSide snap the rotation, while StartCardRevelation
 * animates it back to zero over unscaled time and sets revelationCompleted when it finishes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace QuestForBuds
{
    /// <summary>
    /// Update also runs in the editor, so turning _cardTransform in the scene swaps the visible
    /// side without entering play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class CardPresentationView : MonoBehaviour
    {
        [SerializeField]
        protected Image _cardBackground;

        [SerializeField]
        [Tooltip("If set, the card will show its reverse side when it is flipped.")]
        protected Image _cardReverseSide;

        [SerializeField]
        [Tooltip("Transform of object that is rotated to show reverse side of the card.")]
        protected Transform _cardTransform;

        [SerializeField]
        protected Image[] _icons;
        
        [SerializeField]
        protected Image _notFoundIcon;

        public CardData CardData { get; private set; }

        /// <summary>
        /// Remembers which side Update last enabled, so sibling order and enabled flags change only
        /// when the rotation crosses the 90 or 270 degree boundaries, not on every frame.
        /// </summary>
        protected bool _reverseShowing;

        /// <summary>
        /// Gets a flag indicating if the revelation is completed.
        /// </summary>
        public bool revelationCompleted { get; private set; }

        public void SetIcon(CardData cardData)
        {
            // When the card has no icon, the images keep whatever sprite they already had.
            if (_icons != null &&  cardData != null  && cardData.Icon != null)
            {
                foreach (Image item in _icons)
                {
                    item.sprite = cardData.Icon;
                }
            }
        }

        public virtual void SetData(CardData cardData)
        {
            this.CardData = cardData;
            // When layouts exist, the rarity chooses a sprite and the background colour is left
            // alone, and a rarity outside the four cases changes nothing. Without layouts, the
            // rarity's integer value indexes ColorsCategory, so the colour order must follow the
            // enum order.
            if (DataManager.instance.cardLayouts != null)
            {
                switch (cardData.Rarety)
                {
                    case Rarety.Common:
                        _cardBackground.sprite = DataManager.instance.cardLayouts.commonCardFront;
                        // _notFoundIcon is optional and is tinted to the rarity's not-found colour
                        // only when it is assigned.
                        if (_notFoundIcon != null)
                        {
                            _notFoundIcon.color = DataManager.instance.cardLayouts.commonCardNotFound;
                        }
                        break;
                    case Rarety.Rare:
                        _cardBackground.sprite = DataManager.instance.cardLayouts.rareCardFront;
                        if (_notFoundIcon != null)
                        {
                            _notFoundIcon.color = DataManager.instance.cardLayouts.rareCardNotFound;
                        }
                        break;
                    case Rarety.Epic:
                        _cardBackground.sprite = DataManager.instance.cardLayouts.epicCardFront;
                        if (_notFoundIcon != null)
                        {
                            _notFoundIcon.color = DataManager.instance.cardLayouts.epicCardNotFound;
                        }
                        break;
                    case Rarety.Legendary:
                        _cardBackground.sprite = DataManager.instance.cardLayouts.legendaryCardFront;
                        if (_notFoundIcon != null)
                        {
                            _notFoundIcon.color = DataManager.instance.cardLayouts.legendaryCardNotFound;
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                _cardBackground.color = CdGameManager.Instance.ColorsCategory[(int)cardData.Rarety];
            }
            SetIcon(cardData);
        }

        protected virtual void Update()
        {
            if (_cardReverseSide != null)
            {
                // Example: y = 180 lies inside the open range 90..270 and shows the reverse side;
                // y = 90 or y = 300 shows the face.
                float y = _cardTransform.localEulerAngles.y % 360;
                if ((y > 90f && y < 270f) || (y < -90 && y > -270f))
                {
                    if (_reverseShowing == false)
                    {
                        // Moving the reverse image to the last sibling draws it above its siblings
                        // while the background is hidden.
                        _cardReverseSide.transform.SetAsLastSibling();
                        _cardReverseSide.enabled = true;
                        _cardBackground.enabled = false;
                        _reverseShowing = true;
                    }
                }
                else
                {
                    if (_reverseShowing == true)
                    {
                        // Sending it back to the first sibling puts it behind the rest of the card
                        // again.
                        _cardReverseSide.transform.SetAsFirstSibling();
                        _cardReverseSide.enabled = false;
                        _cardBackground.enabled = true;
                        _reverseShowing = false;
                    }
                }
            }
        }

        /// <summary>
        /// Flip the view to the reverse side
        /// </summary>
        public void FlipCardToReversedSide()
        {
            // A 180 degree turn lands in the reverse range, so the next Update shows the back.
            // revelationCompleted is cleared so callers can wait for a fresh revelation.
            SetCardRotation(180f);
            revelationCompleted = false;
        }

        /// <summary>
        /// Flip the view to the face side
        /// </summary>
        public void FlipCardToFaceSide()
        {
            // Leaves revelationCompleted untouched.
            SetCardRotation(0);
        }

        private void SetCardRotation(float angle)
        {
            // Only Y is replaced; X and Z keep their current values.
            Vector3 tmp = _cardTransform.localEulerAngles;
            tmp.y = angle;
            _cardTransform.localEulerAngles = tmp;
        }

        /// <summary>
        /// Start revealing the card. This is basically a flipping animation of the card from the current side by also considering the
        /// current rotation angle. The revelationCompleted is set to true at the end of the method.
        /// </summary>
        /// <param name="duration">Duration of the card revelation animation</param>
        public void StartCardRevelation(float duration)
        {
            // The coroutine runs on this behaviour; polling revelationCompleted is how a caller
            // learns that the animation has finished.
            StartCoroutine(StartRevelationAnimation(duration));
        }

          /// <summary>
        /// Starts the card animation
        /// </summary>
        /// <param name="duration">Duration of the card animation</param>
        private IEnumerator StartRevelationAnimation(float duration)
        {
            // With a non-positive duration or no transform, the angle is not touched and the flag
            // is set on the first step.
            if (duration > 0 && _cardTransform != null)
            {
                float time = 0;
                float normalizedTime = 0.0f;
                // Example: starting at 180 with a duration of 0.5, after 0.25 s normalizedTime is
                // 0.5 and Y is 90, the face boundary.
                float initialValue = _cardTransform.localEulerAngles.y;
                Vector3 currentAngle = Vector3.zero;

                while (time < duration)
                {
                    // Unscaled time keeps the flip running while Time.timeScale is zero.
                    time += Time.unscaledDeltaTime;
                    normalizedTime = Mathf.Clamp01(time / duration);

                    currentAngle = _cardTransform.localEulerAngles;
                    currentAngle.y = Mathf.Lerp(initialValue, 0, normalizedTime);
                    _cardTransform.localEulerAngles = currentAngle;
                    yield return new WaitForEndOfFrame();
                }
            }
            revelationCompleted = true;
            yield return null;
        }
    }
}
