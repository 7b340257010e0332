using System;
using UnityEngine;
using ElriNix;

namespace QuestForBuds
{
    /// <summary>
    /// How a random card pack draws, per rarity (indexed by (int)Rarety): the guaranteed distinct
    /// cards, the copies given per card (X to Y, both included), the weight of drawing that rarity
    /// and the card type it is drawn from (Undefined for any type).
    /// </summary>
    [Serializable]
    public class CdRandomRaretyDrawData
    {
        #region Fields

        [SerializeField]
        private int[] _minimumCards = new int[0];

        [SerializeField]
        private EtPoint[] _numberOfCardsToGive = new EtPoint[0];

        [SerializeField]
        private int[] _raretyWeights = new int[0];

        [SerializeField]
        private CardType[] _cardTypes = new CardType[0];

        #endregion

        #region Accessors

        public int[] MinimumCards
        {
            get { return _minimumCards; }
        }

        public EtPoint[] NumberOfCardsToGive
        {
            get { return _numberOfCardsToGive; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A rarity drawn by weight; Common when no rarity has any weight.
        /// </summary>
        public Rarety PickRarity()
        {
            int total = 0;
            foreach (int weight in _raretyWeights)
            {
                total += weight;
            }
            if (total <= 0)
            {
                return Rarety.Common;
            }
            int roll = UnityEngine.Random.Range(0, total);
            for (int i = 0; i < _raretyWeights.Length; i++)
            {
                roll -= _raretyWeights[i];
                if (roll < 0)
                {
                    return (Rarety)i;
                }
            }
            return Rarety.Common;
        }

        /// <summary>
        /// The card type this rarity is drawn from, or null for any type.
        /// </summary>
        public CardType? PickCardType(Rarety rarety)
        {
            int raretyIndex = (int)rarety;
            if (raretyIndex < 0 || raretyIndex >= _cardTypes.Length || _cardTypes[raretyIndex] == CardType.Undefined)
            {
                return null;
            }
            return _cardTypes[raretyIndex];
        }

        #endregion
    }
}
