/*
 * Keeps two parallel arrays read by currency index; the accessors hand out the arrays themselves,
 * so a CurrencyType past either array's end has no entry there.
 */
using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// Icon and background color of each currency, indexed by (int)CurrencyType.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Currencies")]
    public class CurrenciesData : ScriptableObject
    {
        #region Fields

        [SerializeField]
        private Sprite[] _icons = new Sprite[0];

        [SerializeField]
        private Color[] _backgroundColors = new Color[0];

        #endregion

        #region Accessors

        public Sprite[] Icons
        {
            get { return _icons; }
        }

        public Color[] BackgroundColors
        {
            get { return _backgroundColors; }
        }

        #endregion
    }
}
