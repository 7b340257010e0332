using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// Group all BonusCard types under this data structure.
    /// They can be impactful on a strain, on all plant or be acceleration boost
    /// </summary>
    [System.Serializable]
    public class CardTypeWeight
    {
        public CardType cardType;
        public int weight;
    }

    [System.Serializable]
    public class CardTypeWeights
    {
        public CardTypeWeight[] cardTypeWeights;
    }

    /// <summary>
    /// Card whose value grows geometrically with its level.
    /// </summary>
    public class BonusCardData : CardData
    {
        /// <summary>
        /// Levels below 1 log a warning and give 0. Example: base 2 and multiplier 1.5 at level 3
        /// gives 2 × 1.5² = 4.5.
        /// </summary>
        public float GetValue(int cardLevel)
        {
            if (cardLevel <= 0)
            {
                Debug.LogWarning("Evaluating bonus value for " + name + " at level " + cardLevel);
                return 0.0f;
            }

            if (cardLevel == 1)
            {
                return _baseValue;
            }

            return _baseValue * Mathf.Pow(_valueMultiplier, cardLevel - 1);
        }
    }
}
