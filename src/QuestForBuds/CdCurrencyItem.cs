/*
 * A reward item that grants one currency, with quantity bounds optionally scaled by a multiplier
 * chosen from the player's wallet balance of another currency, used as a level. GiveToPlayer takes
 * the amount computed by the base class, builds MentorInfo only when the currency has a mentor
 * name, and passes both to the user data's currency update.
 */
using UnityEngine;
using ElriNix;

namespace QuestForBuds
{
	[CreateAssetMenu(menuName = "Data/Item/Currency")]
	public class CdCurrencyItem : BaseItem {

		[SerializeField]
		protected LevelBasedMultiplierForCurrencyItems _levelBasedMultipliers;
		[SerializeField]
		private CurrencyType _levelTypeForMultiplier;
		[SerializeField]
		private Sprite _sprite;
		[SerializeField]
		private CurrencyType _currencyType = CurrencyType.Soft;

		public CurrencyType CurrencyType { get { return _currencyType; } set { _currencyType = value; } }

		public override ItemType ItemType { get { return ItemType.Currency; } }

		public override string Name { get { return EnumHelper.GetUserDisplayedCurrency(_currencyType); } }

		public override Sprite Sprite {
			get {
				if (_sprite != null)
					return _sprite;
				// The fallback icon is picked by the enum's integer value, so Icons entries match
				// currency types by position.
				return CdDatabaseDataProvider.Instance.CurrenciesData.Icons[(int)_currencyType];
			}
		}

		public override int QuantityMin { get { return ApplyLevelMultiplier(base.QuantityMin); } }

		public override int QuantityMax { get { return ApplyLevelMultiplier(base.QuantityMax); } }

		private int ApplyLevelMultiplier(int quantity) {
			if (_levelBasedMultipliers == null)
				return quantity;
			// The wallet balance is truncated to int and used as the level. When no multiplier
			// matches, the quantity is unchanged; otherwise the product is truncated, so 7 × 1.5
			// gives 10.
			int level = (int)CdGameManager.instance.userData.wallet.GetAmount(_levelTypeForMultiplier);
			LevelMultiplier levelMultiplier = _levelBasedMultipliers.GetMultiplierByLevel(level);
			if (levelMultiplier != null)
				quantity = (int)(quantity * levelMultiplier.multiplier);
			return quantity;
		}

		public override int GiveToPlayer(string itemSource = null, string itemSubSource = null, string itemName = null) {
			int amountToGive = ComputeAmountGivenToPlayer();

			SoltaVex.Services.Mentor.MentorInfo mentorInfo = null;
			string currencyName = SoltaVex.Services.Mentor.CurrencyEventManager.GetCurrencyName(_currencyType);
			if(!string.IsNullOrEmpty(currencyName)) {
				mentorInfo = new SoltaVex.Services.Mentor.MentorInfo();
				mentorInfo.currencyName = currencyName;
				mentorInfo.amount = amountToGive;
				mentorInfo.source = itemSource;
				mentorInfo.subSource = itemSubSource;
				mentorInfo.itemName = itemName;
				mentorInfo.itemAmount = amountToGive;
			}

			CdGameManager.Instance.userData.UpdateCurrencyAmount(_currencyType, amountToGive, mentorInfo);
			return amountToGive;
		}
	}
}
