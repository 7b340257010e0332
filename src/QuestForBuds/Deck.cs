/*
 * Holds at most one card per deck slot and raises onDeckChanged whenever a slot gains a card or
 * its card is replaced by a different one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuestForBuds
{
    public class Deck
    {
        public Deck()
        {
        }

        private Dictionary<DeckSlot, CardData> _cardsBySlot = new Dictionary<DeckSlot, CardData>();

        public event Action onDeckChanged;
        
        /// <summary>
        /// Registers each pair in order through RegisterCard, so onDeckChanged may fire once per
        /// changed pair. A null list is ignored, and slots missing from the list keep their cards.
        /// </summary>
        public void SetFromList(List<KeyValuePair<DeckSlot, CardData>> cardsPerSlots)
        {
            if (cardsPerSlots != null)
            {
                foreach (KeyValuePair<DeckSlot, CardData> cardPerSlot in cardsPerSlots)
                {
                    this.RegisterCard(cardPerSlot.Key, cardPerSlot.Value);
                }
            }
        }

        /// <summary>
        /// Equal card data for an occupied slot changes nothing and fires no event.
        /// </summary>
        public void RegisterCard(DeckSlot slot, CardData cardData)
        {
            bool changed = false;

            CardData existingCardData;
            if (_cardsBySlot.TryGetValue(slot, out existingCardData))
            {
                if (existingCardData != cardData)
                {
                    _cardsBySlot[slot] = cardData;
                    changed = true;
                }
            }
            else
            {
                _cardsBySlot.Add(slot, cardData);
                changed = true;
            }

            if (changed)
            {
                if (onDeckChanged != null)
                    onDeckChanged();
            }
        }

        /// <summary>
        /// A slot with no card yields the default value TryGetValue leaves in card.
        /// </summary>
        public CardData GetCard(DeckSlot slot)
        {
            CardData card;
            if (_cardsBySlot.TryGetValue(slot, out card))
            {
                return card;
            }

            return card;
        }

        /// <summary>
        /// Matches by card name across all slots.
        /// </summary>
        public bool IsCardRegistered(string cardName)
        {
            return _cardsBySlot.Values.Where(cardData => cardData.name == cardName).Count() > 0;
        }

        /// <summary>
        /// Complete means five slots have an entry; the card values themselves are not checked.
        /// </summary>
        public bool IsDeckComplete()
        {
            return _cardsBySlot.Keys.Count == 5;
        }
    }
}
