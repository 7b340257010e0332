/*
 * Stores a shop card's name and how many units remain for purchase, as properties of a generic
 * store object.
 */
using SoltaVex.GenericStore;

namespace QuestForBuds
{
	public class ShopCardRecord : GSObject
	{
		public ShopCardRecord()
		{

		}

		public ShopCardRecord(string pCardName, int pInitialStock)
		{
			CardName = pCardName;
			RemainingForPurchase = pInitialStock;
		}

		public string CardName
		{
			get
			{
				// Kept under the key name, not cardName.
				return GetProperty<string>("name");
			}
			set
			{
				SetProperty<string>(value, "name");
			}
		}

		public int RemainingForPurchase
		{
			get
			{
				return GetProperty<int>(0, "remaining");
			}
			set
			{
				SetProperty<int>(value, "remaining");
			}
		}
	}
}
