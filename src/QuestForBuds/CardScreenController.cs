/*
 * Extends the card collection screen with a deck panel that shows one character's deck at a time.
 * On each OnScreenEnter the displayed character is reset to the player's current grow op. The
 * previous and next buttons step through QuestManager's acquired characters with wrap-around, and
 * the current-deck button jumps back. For the current character the panel shows the cards actually
 * planted in each slot; for any other character it shows the cards that character's deck rules
 * select. Slot views are StrainCardView children of _deckSlotsPanel indexed by DeckSlot value, and
 * closing a detail dialog rebuilds both the collection and the deck panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace QuestForBuds
{
	public class CardScreenController : CardScreen
	{
        /// <summary>
        /// Browse direction that the three deck buttons pass to BrowseDeck.
        /// </summary>
        private enum Navigation {
            NEXT,
            PREVIOUS,
            CURRENT_DECK
        }

        [SerializeField]
        protected Transform _deckSlotsPanel;

        [SerializeField]
        protected TextMeshProUGUI _growOpLabel;

        [SerializeField]
        protected Image _growOpIcon;
        
        [SerializeField]
        protected TextMeshProUGUI _deckLabelText;

        [SerializeField]
        protected TextMeshProUGUI[] _slotLabels;

        [SerializeField]
        protected Button _deckRulesDescriptionButton;

        [SerializeField]
        protected Button _switchToPreviousDeckButton;

        [SerializeField]
        protected Button _switchToCurrentDeckButton;

        [SerializeField]
        protected Button _switchToNextDeckButton;

        /// <summary>
        /// Character whose deck the panel shows. It stays null until OnScreenEnter or browsing sets
        /// it, and RefreshDecksDisplay does nothing while it is null.
        /// </summary>
        private CharacterData _displayedCharacterGrowOp;
        
        public override void Initialize()
		{
			// The base initialization builds the collection grid first.
			base.Initialize ();

            if (_deckRulesDescriptionButton != null) {
                _deckRulesDescriptionButton.onClick.AddListener(() =>  {
                    // The rules popup appears only when the displayed character has rules with a
                    // non-empty description; otherwise the tap is ignored.
                    if (_displayedCharacterGrowOp == null) {
                        return;
                    }

                    if (_displayedCharacterGrowOp.deckRules == null) {
                        return;
                    }

                    if (String.IsNullOrEmpty(_displayedCharacterGrowOp.deckRules.Description)) {
                        return;
                    }

                    BasicDialog d = ScreenManager.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup");
                    d.Initialize("Deck Rules", _displayedCharacterGrowOp.deckRules.Description, null, null, true, false, "Ok");
                });
           }

            if (_switchToPreviousDeckButton != null) {
                _switchToPreviousDeckButton.onClick.AddListener(() =>  BrowseDeck(Navigation.PREVIOUS));
           }

           if (_switchToCurrentDeckButton != null) {
                _switchToCurrentDeckButton.onClick.AddListener(() =>  BrowseDeck(Navigation.CURRENT_DECK));
           }

           if (_switchToNextDeckButton != null) {
                _switchToNextDeckButton.onClick.AddListener(() =>  BrowseDeck(Navigation.NEXT));
           }

            // Returns at once while no character is displayed; the panel is filled by
            // OnScreenEnter.
            RefreshDecksDisplay();

            _deckSlotsPanel.gameObject.SetActive(true);
		}

        private void BrowseDeck(Navigation navigation) {
            // The tap sound plays even when the guards below leave the display unchanged.
            AudioManager.instance.PlaySound("ButtonTapped");

            if (_displayedCharacterGrowOp == null) {
                return;
            }

            // A displayed character that is missing from the acquired list stops all browsing,
            // including the jump to the current deck.
            int index = QuestManager.instance.acquiredCharacters.IndexOf(_displayedCharacterGrowOp);
            if (index == -1) {
                return;
            }

            switch (navigation) {
                default:
                break;

                case Navigation.NEXT:
                {
                    // Example: with 3 acquired characters, NEXT from index 2 wraps to 0, and
                    // PREVIOUS from index 0 wraps to 2.
                    index += 1;
                    if (index >= QuestManager.instance.acquiredCharacters.Count) {
                        index = 0;
                    }

                    _displayedCharacterGrowOp = QuestManager.instance.acquiredCharacters[index];
                }
                break;

                case Navigation.PREVIOUS:
                {
                    index -= 1;
                    if (index < 0) {
                        index = QuestManager.instance.acquiredCharacters.Count - 1;
                    }

                    _displayedCharacterGrowOp = QuestManager.instance.acquiredCharacters[index];
                }
                break;

            case Navigation.CURRENT_DECK:
                _displayedCharacterGrowOp = CdGameManager.instance.userData.growop.GetCharacter();
                break;
            }

            RefreshDecksDisplay();
        }

        private void RefreshDecksDisplay() {
            if (_displayedCharacterGrowOp == null) {
                return;
            }

            if (_displayedCharacterGrowOp.deckRules == null) {
                return;
            }

            if (_growOpLabel != null) {
                _growOpLabel.text = _displayedCharacterGrowOp.growopName;
            }

            if (_growOpIcon != null) {
                _growOpIcon.sprite = _displayedCharacterGrowOp.growOpIcon;
            }

            // A reference comparison with the player's grow op decides between showing the real
            // deck and a preview.
            if (_displayedCharacterGrowOp == CdGameManager.instance.userData.growop.GetCharacter()) {
                _deckLabelText.gameObject.SetActive(true);
                // Hidden because the current deck is already on screen.
                _switchToCurrentDeckButton.gameObject.SetActive(false);

                foreach (DeckSlot deckSlot in System.Enum.GetValues(typeof(DeckSlot))) {
                    PlantData p = CdGameManager.instance.userData.PlantBySlot(deckSlot);
                    // An empty slot hides its view, which may still show another character's card.
                    if (p != null && p.strainCardData != null) {
                        SetData(p.strainCardData, deckSlot);
                    } else {
                        _deckSlotsPanel.GetChild((int)deckSlot).gameObject.SetActive(false);
                    }
                }
            } else {
                _deckLabelText.gameObject.SetActive(false);
                _switchToCurrentDeckButton.gameObject.SetActive(true);

                // Only the slots named in the result are filled; other slot views keep their
                // previous state.
                List<KeyValuePair<DeckSlot, CardData>> results = _displayedCharacterGrowOp.deckRules.SelectCardsForDeck();
                foreach (KeyValuePair<DeckSlot, CardData> kvp in results) {
                    SetData (kvp.Value, kvp.Key);
                }
            }

            // A label is set for each DeckSlot value that has an entry in _slotLabels; slots
            // beyond the array's length are skipped.
            if (_slotLabels != null) {
                TextMeshProUGUI label = null;

                foreach (DeckSlot deckSlot in System.Enum.GetValues(typeof(DeckSlot))) {
                    int index = (int)deckSlot;

                    if (index < _slotLabels.Length) {
                        label = _slotLabels[index];
                        if (label != null) {
                            label.text = _displayedCharacterGrowOp.deckRules.GetSlotLabel(deckSlot);
                        }
                    }
                }
            }
        }

        public override void OnScreenEnter()
        {
            // Resets to the current character and fills the panel before base.OnScreenEnter
            // refreshes the collection.
            _displayedCharacterGrowOp = CdGameManager.instance.userData.growop.GetCharacter();
            RefreshDecksDisplay();

            base.OnScreenEnter();
        }

        private void SetData(CardData pCard, DeckSlot deckSlot)
        {
            if (pCard == null)
            {
                Debug.LogError("CardScreenController.SetData: card data argument is null.");
                return;
            }

            if (_deckSlotsPanel == null)
            {
                Debug.LogError("CardScreenController.SetData: transform argument is null.");
                return;
            }

            if (string.IsNullOrEmpty(pCard.name))
            {
                Debug.LogError("CardScreenController.SetData: card argument [" + pCard.ToString() + "] has no name.");
                return;
            }

            // Slot values above 4 are rejected, and the panel must have at least five children, so
            // slot n maps to child n for n from 0 to 4.
            int slotIndex = (int) deckSlot;
            
            if (slotIndex > 4)
            {
                Debug.LogError("CardScreenController.SetData: deckSlot[" + deckSlot.ToString() + "] has an unexpected integer value[" + slotIndex + "].");
                return;
            }

            if (_deckSlotsPanel.childCount < 5)
            {
                Debug.LogError("CardScreenController.SetData: transform[" + _deckSlotsPanel.name + "] has " + _deckSlotsPanel.childCount + " child(ren), expecting at least 5");
                return;
            }

            StrainCardView view = _deckSlotsPanel.GetChild(slotIndex).GetComponent<StrainCardView>();
            if (view == null)
            {
                Debug.LogError("CardScreenController.SetData: cant retrieve StrainCardView script component in transform[" + _deckSlotsPanel.GetChild(slotIndex).name + "]");
                return;
            }

            // Level data comes from the player's owned-card store, even for cards picked by
            // another character's rules.
            UserCardRecord cardLevelData = CdGameManager.Instance.userData.ownedCards.GetData(pCard.name);
            view.SetData(this, pCard, cardLevelData);
            // Activating the view here undoes a hide made by RefreshDecksDisplay or
            // ModifyDeckCardVisibility.
            view.gameObject.SetActive(true);
        }

        protected override void HandleDetailsDialogClosed(DialogBase dialog) {
            // The base call refreshes the collection, then the deck panel is rebuilt so the slot
            // views pick up the current owned-card records too.
            base.HandleDetailsDialogClosed(dialog);
            RefreshDecksDisplay();
        }

        public Transform GetDeckSlotTransform(DeckSlot deckSlot) {
            // Returns null when the panel is unset or has no child at the slot's index.
            return GetDeckSlotTransform(deckSlot, _deckSlotsPanel);
        }

        private Transform GetDeckSlotTransform(DeckSlot deckSlot, Transform deckContainer) {
            if (deckContainer == null) {
                return null;
            }

            int index = (int)deckSlot;
            if (index < deckContainer.childCount) {
                return deckContainer.GetChild(index);
            }

            return null;
        }

        public void ModifyDeckCardVisibility(DeckSlot deckSlot, bool visibility) {
            // An unknown slot or a missing panel makes this a no-op.
            Transform slotTransform = GetDeckSlotTransform(deckSlot, _deckSlotsPanel);

            if (slotTransform != null) {
                slotTransform.gameObject.SetActive(visibility);
            }
        }

        /// <summary>
        /// Only the previous and next buttons are toggled; the current-deck button keeps its state.
        /// </summary>
        public void ModifySwitchDeckButtonVisibility(bool visibility) {
            if (_switchToPreviousDeckButton != null) {
                _switchToPreviousDeckButton.gameObject.SetActive(visibility);
            }

            if (_switchToNextDeckButton != null) {
                _switchToNextDeckButton.gameObject.SetActive(visibility);
            }
        }
	}
}
