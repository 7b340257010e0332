using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// A card input that takes one given card.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Contraption Input/Explicit Card")]
    public class ContraptionExplicitCardInputData : ContraptionBaseInputData
    {
        #region Fields

        [SerializeField]
        private CardData _explicitCard;

        #endregion

        #region Accessors

        public CardData explicitCard { get { return _explicitCard; } }

        #endregion
    }
}
