/*
 * A designer-made asset filtering one contraption card input; it adds three read-only criteria to
 * the inherited requiredAmount, which stays the number of copies taken.
 */
using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// A card input matched by card type, rarity and strain; Undefined matches any.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Contraption Input/Card")]
    public class ContraptionCardInputData : ContraptionBaseInputData
    {
        #region Fields

        /// <summary>
        /// All three criteria start at Undefined, so a newly created asset filters on nothing until
        /// the designer picks values.
        /// </summary>
        [SerializeField]
        private CardType _cardType = CardType.Undefined;

        [SerializeField]
        private Rarety _rarety = Rarety.Undefined;

        [SerializeField]
        private StrainType _strainType = StrainType.Undefined;

        #endregion

        #region Accessors

        public CardType cardType { get { return _cardType; } }
        public Rarety rarety { get { return _rarety; } }
        public StrainType strainType { get { return _strainType; } }

        #endregion
    }
}
