/*
 * Fills the detail dialog for this card with its current bonus and the increase its next level
 * would bring, reading the multiplier from the card data as CarData. Show uses the card and record
 * passed in, Refresh uses the ones the base dialog holds, and both call the base method last.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ElriNix;
using SoltaVex.PlotPoints;
using TMPro;
using SoltaVex;

namespace QuestForBuds
{
	public class PuffPuffCardDetailedView : CardDetailsDialog 
	{
		[SerializeField]
		private TextMeshProUGUI _currentBonusLabel = null;

		[SerializeField]
		private TextMeshProUGUI _nextLevelBonusIncreaseLabel = null;

		public override void Show(CardData cardData, UserCardRecord cardRecord)
		{
			CarData carCardData = cardData as CarData;
			// Multiplier to percent: 1.5 becomes 50, and if the next level gives 1.75 the increase
			// label shows 75 - 50 = 25. A card that cannot be upgraded shows --- instead.
			float currentMult = (carCardData.GetValue(cardRecord.level) - 1) * 100f;
			_currentBonusLabel.text = FormattingUtilities.GetFormattedPercents(currentMult);

			if (CardManager.IsCardUpgradable(_cardData, _userCardRecord))
			{
				float upgradedMult = (carCardData.GetValue(cardRecord.level + 1) - 1) * 100f;
				_nextLevelBonusIncreaseLabel.text = FormattingUtilities.GetFormattedPercents(upgradedMult - currentMult);
			}
			else
			{
				_nextLevelBonusIncreaseLabel.text = "---";
			}
			base.Show(cardData, cardRecord);
		}

		public override void Refresh(int requiredCountToUpgrade, int requiredCostToUpgrade) 
		{
			CarData carCardData = _cardData as CarData;
			float currentMult = (carCardData.GetValue(_userCardRecord.level) - 1) * 100f;
			_currentBonusLabel.text = FormattingUtilities.GetFormattedPercents(currentMult);

			if (CardManager.IsCardUpgradable(_cardData, _userCardRecord))
			{
				float upgradedMult = (carCardData.GetValue(_userCardRecord.level + 1) - 1) * 100f;
				_nextLevelBonusIncreaseLabel.text = FormattingUtilities.GetFormattedPercents(upgradedMult - currentMult);
			}
			else
			{
				_nextLevelBonusIncreaseLabel.text = "---";
			}

			base.Refresh(requiredCountToUpgrade, requiredCostToUpgrade);
		}

	}
}
