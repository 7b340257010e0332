/*
 * Card view that adds a name label, strain badges and the player's owned-card record to the face
 * and reverse handling of a card. SetData stores the card and its record, then chooses front and
 * back sprites by rarity from the shared card layouts, or falls back to a flat rarity colour. It
 * then fills in the name and icons and enables the strain label that matches the card. Update
 * flips between the front and back images as the Y rotation of _cardTransform crosses 90 and 270
 * degrees.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
    /// <summary>
    /// Update also runs in edit mode, so rotating the card in the scene previews the reverse side.
    /// </summary>
    [ExecuteInEditMode]
    public class CardView : MonoBehaviour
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
        protected TextMeshProUGUI _nameLabel;

        [SerializeField]
        protected Image[] _icons;

        [SerializeField]
        protected GameObject _sativaLabel;

        [SerializeField]
        protected GameObject _hybridLabel;

        [SerializeField]
        protected GameObject _indicaLabel;

        [SerializeField]
        protected GameObject _allLabel;

        public CardData CardData { get; private set; }
        /// <summary>
        /// Stored exactly as passed to SetData, with no null check.
        /// </summary>
        public UserCardRecord CardLevelData { get; private set; }

        /// <summary>
        /// Tracks the side Update last enabled, so changes happen only when the rotation crosses a
        /// boundary.
        /// </summary>
        protected bool _reverseShowing;

        public void SetIcon(CardData cardData)
        {
            // When the card has no icon, each icon image keeps its old sprite.
            if (_icons != null &&  cardData != null  && cardData.Icon != null)
            {
                foreach (Image item in _icons)
                {
                    item.sprite = cardData.Icon;
                }
            }
        }

        public virtual void SetData(CardData cardData, UserCardRecord pCardLevelData)
        {
            this.CardData = cardData;
            CardLevelData = pCardLevelData;
            // Front and back sprites come as a pair for each rarity. Either image may be
            // unassigned and is then skipped, and a rarity outside the four cases leaves both
            // sprites as they were.
            if (DataManager.instance.cardLayouts != null)
            {
                switch (cardData.Rarety)
                {
                    case Rarety.Common:
                        if (_cardBackground != null)
                        {
                            _cardBackground.sprite = DataManager.instance.cardLayouts.commonCardFront;
                        }

                        if (_cardReverseSide != null)
                        {
                            _cardReverseSide.sprite = DataManager.instance.cardLayouts.commonCardBack;
                        }
                        break;
                    case Rarety.Rare:
                        if (_cardBackground != null)
                        {
                            _cardBackground.sprite = DataManager.instance.cardLayouts.rareCardFront;
                        }

                        if (_cardReverseSide != null)
                        {
                            _cardReverseSide.sprite = DataManager.instance.cardLayouts.rareCardBack;
                        }
                        break;
                    case Rarety.Epic:
                        if (_cardBackground != null)
                        {
                            _cardBackground.sprite = DataManager.instance.cardLayouts.epicCardFront;
                        }

                        if (_cardReverseSide != null)
                        {
                            _cardReverseSide.sprite = DataManager.instance.cardLayouts.epicCardBack;
                        }
                        break;
                    case Rarety.Legendary:
                        if (_cardBackground != null)
                        {
                            _cardBackground.sprite = DataManager.instance.cardLayouts.legendaryCardFront;
                        }

                        if (_cardReverseSide != null)
                        {
                            _cardReverseSide.sprite = DataManager.instance.cardLayouts.legendaryCardBack;
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Without layouts, the rarity's integer value indexes ColorsCategory, and the back
                // copies the front's resulting colour so both sides match.
                if (_cardBackground != null)
                {
                    _cardBackground.color = CdGameManager.Instance.ColorsCategory[(int)cardData.Rarety];
                }

                if (_cardReverseSide != null)
                {
                    _cardReverseSide.color = _cardBackground.color;
                }
            }

            // _nameLabel and the four strain label objects are used here without null checks,
            // unlike the optional background and reverse images.
            _nameLabel.text = cardData.name;
            SetIcon(cardData);

            // One label is shown per strain. A strain value outside these cases leaves the labels
            // as they were, possibly from a previous card.
            switch (cardData.Strain)
            {
                case StrainType.Indica:
                    _sativaLabel.SetActive(false);
                    _hybridLabel.SetActive(false);
                    _indicaLabel.SetActive(true);
                    _allLabel.SetActive(false);
                    break;
                case StrainType.Hybrid:
                    _sativaLabel.SetActive(false);
                    _hybridLabel.SetActive(true);
                    _indicaLabel.SetActive(false);
                    _allLabel.SetActive(false);
                    break;
                case StrainType.Sativa:
                    _sativaLabel.SetActive(true);
                    _hybridLabel.SetActive(false);
                    _indicaLabel.SetActive(false);
                    _allLabel.SetActive(false);
                    break;
                case StrainType.All:
                    _sativaLabel.SetActive(false);
                    _hybridLabel.SetActive(false);
                    _indicaLabel.SetActive(false);
                    _allLabel.SetActive(true);
                    break;
                default:
                    break;
            }
        }

        protected virtual void Update()
        {
            if (_cardReverseSide != null)
            {
                float y = _cardTransform.localEulerAngles.y % 360;
                // Example: y = 200 shows the back; y = 90, 270 or 10 shows the front.
                if ((y > 90f && y < 270f) || (y < -90 && y > -270f))
                {
                    if (_reverseShowing == false)
                    {
                        // As the last sibling, the back draws above the rest of the card; the move
                        // to first sibling below puts it behind again.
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
                        _cardReverseSide.transform.SetAsFirstSibling();
                        _cardReverseSide.enabled = false;
                        _cardBackground.enabled = true;
                        _reverseShowing = false;
                    }
                }
            }
        }
    }
}
