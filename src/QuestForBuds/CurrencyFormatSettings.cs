using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// Suffixes of large amounts, one per power of a thousand from 1 (short "K", long " thousand"),
    /// and the text shown past the last one.
    /// </summary>
    [CreateAssetMenu(menuName = "Settings/Currency Format")]
    public class CurrencyFormatSettings : ScriptableObject
    {
        public string amountLimitedText;
        public string[] currencyAmountShortNames = new string[0];
        public string[] currencyAmountLongNames = new string[0];
    }
}
