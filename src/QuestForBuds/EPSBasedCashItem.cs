/*
 * Currency reward whose granted amount is the effective deck EPS multiplied by the amount computed
 * by the base class, then truncated. Mentor info and the wallet update follow the same path as the
 * parent's GiveToPlayer.
 */
using UnityEngine;

namespace QuestForBuds
{
	[CreateAssetMenu(menuName = "Data/Item/EPS-basedCash")]
	public class EPSBasedCashItem : CdCurrencyItem {
		public override string Name { get { return EnumHelper.GetUserDisplayedCurrency(CurrencyType.Game); } }

		public override int GiveToPlayer(string itemSource = null, string itemSubSource = null, string itemName = null) {

			// Truncation drops fractions: EPS 2.5 times a base of 3 grants 7.
			int amountToGive = (int)(CdGameManager.instance.GetEffectiveDeckEPS() * ComputeAmountGivenToPlayer());

			SoltaVex.Services.Mentor.MentorInfo mentorInfo = null;
			string currencyName = SoltaVex.Services.Mentor.CurrencyEventManager.GetCurrencyName(this.CurrencyType);
			if(!string.IsNullOrEmpty(currencyName)) {
				mentorInfo = new SoltaVex.Services.Mentor.MentorInfo();
				mentorInfo.currencyName = currencyName;
				mentorInfo.amount = amountToGive;
				mentorInfo.source = itemSource;
				mentorInfo.subSource = itemSubSource;
				mentorInfo.itemName = itemName;
				mentorInfo.itemAmount = amountToGive;
			}

			CdGameManager.Instance.userData.UpdateCurrencyAmount(this.CurrencyType, 
				amountToGive, 
				mentorInfo);
			return amountToGive;
		}
	}
}
