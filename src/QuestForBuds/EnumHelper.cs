/*
 * Converts between game enums and other forms. Card data maps to a CardType by its exact runtime
 * type, currencies map to player-facing names, and enum names parse back to CardType or
 * CurrencyType.
 */
using System;

namespace QuestForBuds
{
    public class EnumHelper
    {
        public static CardType GetCardTypeFromCardData(CardData cardData)
        {
            // Types are compared exactly, so a subclass of StrainData or of the other types falls
            // through to the final return; a null cardData throws here.
            Type type = cardData.GetType();

            if (type == typeof(StrainData))
            {
                return CardType.Strain;
            }

            if (type == typeof(CarData))
            {
                return CardType.PuffPuff;
            }
            
            if (type == typeof(HydroData))
            {
                return CardType.Hydro;
            }

            if (type == typeof(PlantManagerData))
            {
                return CardType.PlantManager;
            }

            return CardType.Strain;
        }

		public static string GetUserDisplayedCurrency(CurrencyType currencyType)
		{
			switch (currencyType)
			{
			case CurrencyType.Game:
				return "bud";
			case CurrencyType.Soft:
				return "guano";
			case CurrencyType.Premium:
				return "gem";
			case CurrencyType.Ascension:
				return "puffpuff";
			}

            // default case
			return currencyType.ToString();
		}

        public static CardType GetCardType(string cardTypeName)
        {
            try
            {
                // Enum.Parse here is case-sensitive and also accepts numeric strings, even ones
                // matching no member; null or unknown names throw and end up as Undefined.
                return (CardType)Enum.Parse(typeof(CardType), cardTypeName);
            }
            catch (Exception)
            {
                return CardType.Undefined;
            }
        }

        public static CurrencyType? GetCurrencyType(string currencyTypeName)
        {
            try
            {
                // Same parsing rules, with failure reported as null.
                return (CurrencyType)Enum.Parse(typeof(CurrencyType), currencyTypeName);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
