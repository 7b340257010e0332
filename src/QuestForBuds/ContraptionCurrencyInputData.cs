/*
 * A designer-made asset naming the currency one contraption input takes; the inherited
 * requiredAmount is the balance it needs.
 */
using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// A currency input: the balance must cover requiredAmount.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Contraption Input/Currency")]
    public class ContraptionCurrencyInputData : ContraptionBaseInputData
    {
        #region Fields

        /// <summary>
        /// Soft currency unless the designer picks another.
        /// </summary>
        [SerializeField]
        private CurrencyType _inputCurrency = CurrencyType.Soft;

        #endregion

        #region Accessors

        public CurrencyType inputCurrency { get { return _inputCurrency; } }

        #endregion
    }
}
