/*
 * Fills the detail dialog for a hydro card with its current bonus and the gain its next level
 * would add, turning the card's per-level multiplier into a percentage. Show works from the card
 * and record passed in, while Refresh reads the ones the base dialog already holds and also sets
 * the strain icons. Both finish by calling the base method.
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
	public class HydroDetailedView : CardDetailsDialog 
	{
		[SerializeField]
		private TextMeshProUGUI _typeLabel = null;

		[SerializeField]
		private TextMeshProUGUI _currentBonusLabel = null;

		[SerializeField]
		private TextMeshProUGUI _nextLevelBonusIncreaseLabel = null;

		[SerializeField]
		protected Image _strainType = null;

		[SerializeField]
		protected Image _bonusIcon = null;

		/// <summary>
		/// Indexed by the numeric value of the card's strain, so the array order must follow the
		/// strain enum's order; a strain past the end of the array leaves both images as they were.
		/// </summary>
		[SerializeField]
		protected Sprite[] _strainTypeIcons = null;

		public override void Show(CardData cardData, UserCardRecord cardRecord)
		{
			HydroData hydroCardData = cardData as HydroData;
			if (_typeLabel != null)
			{
				_typeLabel.text = hydroCardData.ImpactedStrainAsString;
			}
			// A multiplier of 1.25 gives (1.25 - 1) * 100 = 25 percent; if the next level gives
			// 1.40, the increase label shows 40 - 25 = 15. A card that cannot be upgraded shows
			// --- instead.
			float currentMult = (hydroCardData.GetValue(cardRecord.level) - 1) * 100f;
			_currentBonusLabel.text = FormattingUtilities.GetFormattedPercents(currentMult);

			if (CardManager.IsCardUpgradable(_cardData, _userCardRecord))
			{
				float upgradedMult = (hydroCardData.GetValue(cardRecord.level + 1) - 1) * 100f;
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
			HydroData hydroCardData = _cardData as HydroData;
			if (_typeLabel != null)
			{
				_typeLabel.text = hydroCardData.ImpactedStrainAsString;
			}

			if (_strainTypeIcons != null)
			{
				// The same sprite goes to both the strain image and the bonus image.
				int strainIndex = (int)hydroCardData.Strain;
				if (strainIndex < _strainTypeIcons.Length)
				{
					if (_strainType != null)
					{
						_strainType.sprite = _strainTypeIcons[strainIndex];
					}
					if (_bonusIcon != null)
					{
						_bonusIcon.sprite = _strainTypeIcons[strainIndex];
					}
				}
			}

			float currentMult = (hydroCardData.GetValue(_userCardRecord.level) - 1) * 100f;
			_currentBonusLabel.text = FormattingUtilities.GetFormattedPercents(currentMult);

			if (CardManager.IsCardUpgradable(_cardData, _userCardRecord))
			{
				float upgradedMult = (hydroCardData.GetValue(_userCardRecord.level + 1) - 1) * 100f;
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
