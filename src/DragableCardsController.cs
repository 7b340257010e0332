/*
 * Builds the scrollable list of card views from the card database and the player's card records,
 * and coordinates selection and slot placement among them. Initialize must run before Refresh or
 * any card interaction: it wraps each target slot transform in a Slot record and hooks the
 * optional touch-to-cancel region. Card views call back into HandleSelectCard, HandleDeselectCard,
 * HandleSwapCards and HandleRemoveCard. The controller keeps a single selectedCard and a card
 * reference per Slot, and raises its three delegates for outside listeners. Clear empties the
 * slots and destroys every view created by the last Refresh.
 */
using System.Collections.Generic;
using ElriNix;
using QuestForBuds;
using UnityEngine;
using UnityEngine.UI;

public class DragableCardsController : MonoBehaviour
{
    public delegate void CardSelectedEvent(CardData card);
    public delegate void CardDeselectedEvent();

    /// <summary>
    /// Raised with the card's data whenever a card is placed in a slot.
    /// </summary>
    public CardSelectedEvent OnCardSelected;
    /// <summary>
    /// Raised when a card is dropped out of range of the slot it held.
    /// </summary>
    public CardDeselectedEvent OnCardDeselected;
    /// <summary>
    /// Raised when the touch-to-cancel region reports a touch-up.
    /// </summary>
    public CardDeselectedEvent OnCardSelectCancelled;

    public DragableCardView selectedCard { get; private set; }
    /// <summary>
    /// One Slot per _targetCardSlots entry, in the same order, built in Initialize.
    /// </summary>
    public List<Slot> targetSlots { get; private set; }

    /// <summary>
    /// Mirrors whether the touch-to-cancel region is active. It can only change when that region is
    /// assigned.
    /// </summary>
    public bool isFocus { get; private set; }
    
    [Header("References")]
    [SerializeField]
    private GameObject _cardViewPrefab;
    [SerializeField]
    private Transform[] _targetCardSlots;
    [SerializeField]
    private Transform _cardMovementLayer;
    [SerializeField, Tooltip("Turned on when card is selected as an alternative way to deselect the card.")]
    private Touchable _touchToCancelRegion;
    [SerializeField]
    private ScrollRect _scrollRect;
    [SerializeField]
    private Text _noCardsAvailableText;

    [Header("Behaviour Settings")]
    [SerializeField, Tooltip("If true, then when a card is deselected the touch-to-cancel region will be turned off.")]
    private bool _deselectCardRemovesFocus;

#region Debug members

    /// <summary>
    /// These inspector fields are the filter used to build the list when Refresh gets no
    /// contraption input.
    /// </summary>
    [Header("Available Cards")]

    [SerializeField]
    private CardType _cardType = CardType.PuffPuff;
    [SerializeField]
    private Rarety _rarety;
    [SerializeField]
    private StrainType _strain = StrainType.Undefined;
    [SerializeField]
    private bool _ignoreRarety = true;
    [SerializeField]
    private bool _ignoreStrain = true;
    [SerializeField]
    private bool _ignoreCardType = false;
    [SerializeField]
    private bool _onlyOwnedCards = true;

#endregion

    /// <summary>
    /// Views created by the last CreateAvailableCards call. Clear destroys them.
    /// </summary>
    private List<DragableCardView> _availableCards;

    public void Initialize()
    {
        targetSlots = new List<Slot>();
        foreach (Transform slot in _targetCardSlots)
        {
            targetSlots.Add(new Slot(slot));
        }

        if (_touchToCancelRegion != null)
        {
            _touchToCancelRegion.OnTouchUp += HandleTouchUpEvent;
            // Starts unfocused, so the cancel region is hidden until a card is selected.
            SetFocus(false);
        }
    }

    public void Refresh(ContraptionCardInputData contraptionInput = null)
    {
        // Move scroll rect content back to the left position to avoid errors
        _scrollRect.content.transform.localPosition = new Vector2(0, _scrollRect.content.transform.localPosition.y);

        CreateAvailableCards(contraptionInput);

        if (_availableCards.Count == 0)
        {
            _noCardsAvailableText.gameObject.SetActive(true);
        }
        else
        {
            _noCardsAvailableText.gameObject.SetActive(false);
        }
    }

    private void CreateAvailableCards(ContraptionCardInputData contraptionInput)
    {
        _availableCards = new List<DragableCardView>();

        // With no contraption input the list is built from the inspector filter fields, with a
        // required count of one copy.
        if (contraptionInput == null)
        {
            CreateCardViews(_cardType, _rarety, _strain, 1, _ignoreCardType, _ignoreRarety, _ignoreStrain, _onlyOwnedCards);
        }
    }

    private void CreateCardViews(CardType cardType, Rarety rarety, StrainType strain, int requiredAmount, bool ignoreCardType = false, bool ignoreRarety = false, bool ignoreStrain = false, bool onlyOwnedCards = false)
    {
        List<CardData> cardDatas = new List<CardData>();

        // Ignoring the card type gathers the Strain, Hydro and PuffPuff tables instead of the one
        // requested type.
        if (ignoreCardType)
        {
            cardDatas.AddRange(EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards(CardType.Strain).Values.ConvertAll<CardData>(x => x as CardData));
            cardDatas.AddRange(EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards(CardType.Hydro).Values.ConvertAll<CardData>(x => x as CardData));
            cardDatas.AddRange(EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards(CardType.PuffPuff).Values.ConvertAll<CardData>(x => x as CardData));
        }
        else
        {
            cardDatas.AddRange(EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetAllCards(cardType).Values.ConvertAll<CardData>(x => x as CardData));
        }
        
        if (!ignoreRarety)
        {
            // The filters run in turn on the same list. Here only cards whose Rarety equals the
            // given value survive.
            cardDatas.RemoveAll(x => x.Rarety != rarety);
        }

        if (!_ignoreStrain)
        {
            cardDatas.RemoveAll(x => x.Strain != strain);
        }

        if (onlyOwnedCards)
        {
            // Drops cards the player holds fewer than requiredAmount copies of, or whose record is
            // not unlocked. With requiredAmount 1, a card with 0 copies is removed even if it is
            // unlocked.
            cardDatas.RemoveAll(x => EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetCardCount(x.name) < requiredAmount || !EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(x.name).isUnlocked);
        }

        foreach (CardData cardData in cardDatas)
        {
            // Each prefab instance goes into the scroll content with unit scale. Its
            // DragableCardView may sit on a child object, hence GetComponentInChildren.
            GameObject cardViewObject = Instantiate(_cardViewPrefab);
            cardViewObject.transform.SetParent(_scrollRect.content);
            cardViewObject.transform.localScale = Vector3.one;

            DragableCardView cardView = cardViewObject.GetComponentInChildren<DragableCardView>();
            UserCardRecord cardRecord = EtSingletonComponent<CdGameManager>.Instance.userData.ownedCards.GetData(cardData.name);

            // Every view gets the same slot transforms and movement layer and reports back to this
            // controller.
            cardView.SetData(cardData, cardRecord, _targetCardSlots, _cardMovementLayer, this);
            _availableCards.Add(cardView);
        }
    }

    public void SetFocus(bool focus)
    {
        // Without a cancel region, focus stays false and this call does nothing.
        if (_touchToCancelRegion != null)
        {
            isFocus = focus;

            _touchToCancelRegion.gameObject.SetActive(isFocus);
        }
    }

    public bool HandleSelectCard(DragableCardView card)
    {
        // Switching to another card deselects the previous one first. Reselecting the same card
        // just fires its Select trigger again.
        if (selectedCard != null && selectedCard != card)
        {
            selectedCard.Deselect();
        }

        selectedCard = card;
        selectedCard.Select();
        SetFocus(true);

        // Returns true in every case.
        return true;
    }

    // INVOKE this from external input (mouse a la Instrument script, touch screen or hardware buttons) 
    // if you want a hard deselect (and want to force _deselectCardRemovesFocus behaviour)
    public bool HandleDeselectCard()
    {
        if (selectedCard != null)
        {
            selectedCard.Deselect();
            selectedCard = null;

            // Focus drops here only when _deselectCardRemovesFocus is set. Otherwise the cancel
            // region stays up after a drop or a tap-to-deselect.
            if (_deselectCardRemovesFocus)
            {
                SetFocus(false);
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    // ALWAYS use this to completely remove selection focus - this will force deselection
    private void HandleTouchUpEvent(UnityEngine.EventSystems.PointerEventData data)
    {
        // Deselects first, then clears focus whatever the flag says, and only then notifies
        // listeners.
        HandleDeselectCard();

        SetFocus(false);

        if (OnCardSelectCancelled != null)
        {
            OnCardSelectCancelled();
        }
    }

    public void HandleSwapCards(DragableCardView card, Transform targetSlotTranform)
    {
        Slot selectedSlot = null;
        // Find the Slot that wraps the dropped-on transform. A different card already in it is
        // sent home, while dropping a card back onto its own slot leaves the slot as it is.
        foreach (Slot slot in targetSlots)
        {
            if (slot.transform == targetSlotTranform)
            {
                // If we want to add card to the slot that was previously added, remove the card
                if (slot.card != null && slot.card != card)
                {
                    slot.card.RemoveFromSlot();
                }

                selectedSlot = slot;
                break;
            }
        }

        // If no Slot wraps the transform, nothing changes and no event is raised.
        if (selectedSlot != null)
        {
            foreach (Slot slot in targetSlots)
            {
                // Clear the card from any other slot, so moving a card from slot A to slot B
                // leaves A empty. The displaced card's entry is overwritten by the assignment
                // below.
                if (slot != selectedSlot && slot.card == card)
                {
                    slot.card = null;
                }
            }

            selectedSlot.card = card;

            if (OnCardSelected != null)
            {
                // Raised even when the card was dropped back onto the slot it already held.
                OnCardSelected(card.CardData);
            }
        }
    }

    public void HandleRemoveCard(DragableCardView card)
    {
        foreach (Slot slot in targetSlots)
        {
            // Only the first slot holding the card is cleared. The card tweens home and listeners
            // are told. A card that holds no slot raises nothing.
            if (slot.card != null && slot.card == card)
            {
                slot.card.RemoveFromSlot();
                slot.card = null;

                if (OnCardDeselected != null)
                {
                    OnCardDeselected();
                }

                break;
            }
        }
    }

    public bool IsAllSlotsFilled()
    {
        // Starts true and is cleared by any empty slot, so with no slots at all the result is
        // true.
        bool result = true;
        foreach (Slot slot in targetSlots)
        {
            if (slot.card == null)
            {
                result = false;
            }
        }

        return result;
    }

    public void Clear()
    {
        foreach (Slot slot in targetSlots)
        {
            // Slots are emptied before the views are destroyed. Each view's Destroy also removes
            // its home parent.
            slot.Clear();
        }

        foreach (DragableCardView card in _availableCards)
        {
            card.Destroy();
        }
        _availableCards.Clear();
    }

    /// <summary>
    /// Pairs a slot transform with the card currently placed there. The card is null while the slot
    /// is empty.
    /// </summary>
    public class Slot
    {
        public Transform transform;
        public DragableCardView card;

        public Slot(Transform slotTransform)
        {
            this.transform = slotTransform;
        }

        public void Clear()
        {
            this.card = null;
        }
    }
}
