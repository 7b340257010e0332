/*
 * Runs the strain card detail dialog, which shows either live figures from the plant growing that
 * strain or static per-level figures. When the card is in the current deck, Show looks up the
 * plant's controller and listens to its tick for the harvest timer and to hires for the worker
 * list; OnClosed detaches both. RefreshStrainDetails fills every label, and RefreshWorkers keeps
 * one button per eligible plant manager in the workers container. A one-time tutorial sequence
 * plays on the first opening after the tutorial is complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ElriNix;
using SoltaVex.PlotPoints;
using TMPro;
using SoltaVex;

namespace QuestForBuds
{
	public class StrainDetailedView : CardDetailsDialog 
	{
		[SerializeField]
		private TextMeshProUGUI _ePSLabel = null;

		[SerializeField]
		private TextMeshProUGUI _growPayout = null;
		
		[SerializeField]
		private TextMeshProUGUI _hydroBonus = null;

		[SerializeField]
		private TextMeshProUGUI _puffpuffBonus = null;

		[SerializeField]
		private TextMeshProUGUI _payoutLevelUpIncrease = null;

		[SerializeField]
		private TextMeshProUGUI _harvestTimeLeftLabel = null;

		[SerializeField]
		private TextMeshProUGUI _harvestCycleDurationLabel = null;

		[SerializeField]
		protected Image _harvestTimeLeftFillingImage = null;

		[SerializeField]
		protected Transform _workersContainer = null;

		[Header("Tutorial sequence(s)")]
		[SerializeField]
		private PlotPointSequenceData _firstTimeDisplayingStrainDetailsSequence = null;

		/// <summary>
		/// Assigned in Show only when the shown strain is in the current deck. The live branch of
		/// RefreshStrainDetails needs both that deck check and this field to be non-null.
		/// </summary>
		private PlantController _plantController = null;

		/// <summary>
		/// Buttons already built, keyed by manager data, so each refresh adds only newly eligible
		/// managers and destroys the buttons of managers that are no longer eligible, instead of
		/// rebuilding the whole list.
		/// </summary>
		private Dictionary<PlantManagerData, TrimmerButtonView> _filteredTrimmerDictionary = new Dictionary<PlantManagerData, TrimmerButtonView>();
		
		public override void Show(CardData cardData, UserCardRecord cardRecord)
		{
			StrainData strainCardData = cardData as StrainData;
			if (CardManager.instance.IsCardInCurrentRegistered(strainCardData.name))
			{
				_plantController = PlantController.GetControllerFromData(strainCardData);
				if (_plantController != null)
				{
					_plantController.OnTick.AddListener(RefreshTime);
					_plantController.onTrimmerHired += OnTrimmerHiredHandler;
				}
			}
			RefreshStrainDetails(strainCardData, cardRecord);

			base.Show(cardData, cardRecord);

			if(!CdGameManager.instance.isTutorialComplete)
				return;

			AutoTriggerSequence();
		}

		private void AutoTriggerSequence()
		{
			if(!CdGameManager.instance.isTutorialComplete)
				return;

			// The sequence is marked as displayed before it is shown, so it plays only once per
			// user even if the dialog is reopened.
			if(_firstTimeDisplayingStrainDetailsSequence != null && !CdGameManager.instance.userData.isOneShotSequenceAlreadyDisplayed(_firstTimeDisplayingStrainDetailsSequence))
			{
				CdGameManager.instance.userData.MarkSequenceAsDisplayed(_firstTimeDisplayingStrainDetailsSequence);
				PlotPointDialog.ShowOverlaySequence(_firstTimeDisplayingStrainDetailsSequence, null);
			}
		}


		protected override void OnClosed(DialogBase dialog)
		{
			base.OnClosed(dialog);
			// Detaches the same two handlers that Show attached, so a closed dialog is no longer
			// refreshed by the plant's ticks or hires.
			if (_plantController != null)
			{
				_plantController.OnTick.RemoveListener(RefreshTime);
				_plantController.onTrimmerHired -= OnTrimmerHiredHandler;
			}
		}

		/// <summary>
		/// A hire redraws all details, including the worker buttons, through RefreshStrainDetails.
		/// It stops if the dialog holds no strain card or no record.
		/// </summary>
		private void OnTrimmerHiredHandler(PlantController plantController)
		{
			StrainData strainCardData = _cardData as StrainData;
			UserCardRecord levelData = _userCardRecord;
			if (strainCardData == null || levelData == null)
			{
				return;
			}
			RefreshStrainDetails(strainCardData, levelData);
		}

		public override void Refresh(int requiredCountToUpgrade, int requiredCostToUpgrade)
		{
			StrainData strainCardData = _cardData as StrainData;
			UserCardRecord levelData = _userCardRecord;
			RefreshStrainDetails(strainCardData, levelData);
			base.Refresh(requiredCountToUpgrade, requiredCostToUpgrade);
		}

		private void RefreshStrainDetails(StrainData strainCardData, UserCardRecord levelData)
		{
			if (CardManager.instance.IsCardInCurrentRegistered(strainCardData.name)
				&& _plantController != null)
			{
				int progression = _plantController.plantData.progression;
				_ePSLabel.text = FormattingUtilities.GetFullNumberWithComma(_plantController.plantData.GetEffectiveEps(progression, levelData.level, true), true);

				// A ratio of -1 is shown as an empty bar, and any time left at or below zero reads
				// 'ready!'.
				float completionRatio =  _plantController.GetHarvestCompletionRatio();
				if (completionRatio == -1f)
					completionRatio = 0f;

				if (_harvestTimeLeftFillingImage != null)
					_harvestTimeLeftFillingImage.fillAmount = completionRatio;

				float secondsLeft = _plantController.GetSecondsLeftBeforeHarvest();
				if (secondsLeft <= 0f)
					secondsLeft = 0f;
				
				if (_harvestTimeLeftLabel != null)
					_harvestTimeLeftLabel.text = secondsLeft > 0 ? FormattingUtilities.GetFormattedDigitalTime(secondsLeft) : "ready!";

				if (_harvestCycleDurationLabel != null)
					_harvestCycleDurationLabel.text = "/ " + FormattingUtilities.GetFormattedFriendlyTime(_plantController.growDuration);

				// The payout is truncated to a whole number, so 12.9 shows as 12.
				_growPayout.text = ((int)_plantController.plantData.GetEffectivePayout(progression, true)).ToString();

				RefreshWorkers();
			}
			else
			{
				// When the plant is not growing, values are taken at progression 1 for the
				// record's level, and the full cycle duration is shown as the time left, with an
				// empty bar.
				float durationTime = strainCardData.GetDurationPerLevel(levelData.level);

				_ePSLabel.text = FormattingUtilities.GetFullNumberWithComma(strainCardData.GetEps(1, levelData.level), true);
				_growPayout.text = ((int)strainCardData.GetPayout(1)).ToString();

				if (_harvestTimeLeftLabel != null)
					_harvestTimeLeftLabel.text = FormattingUtilities.GetFormattedDigitalTime(TimeSpan.FromSeconds(durationTime), false);

				if (_harvestTimeLeftFillingImage != null)
					_harvestTimeLeftFillingImage.fillAmount = 0f;

				if (_harvestCycleDurationLabel != null)
					_harvestCycleDurationLabel.text = "/ " + FormattingUtilities.GetFormattedFriendlyTime(durationTime);
			}

			// Hydro bonus
			float currentHydroMult = (CardManager.Instance.GetGlobalHydroBonusMultiplier(strainCardData.Strain) - 1) * 100f;
			// A global multiplier of 1.2 for this strain shows as 20 percent; the ascension
			// multiplier below is converted the same way.
			_hydroBonus.text = FormattingUtilities.GetFormattedPercents(currentHydroMult);

			// Ascension bonus
			float currentAscensionMult = (CdGameManager.Instance.AscensionPowerMultiplier - 1) * 100f;
			_puffpuffBonus.text = FormattingUtilities.GetFormattedPercents(currentAscensionMult);

			if (CardManager.IsCardUpgradable(_cardData, _userCardRecord))
			{
				// Shows the time the next level saves. A 120-second cycle now and 100 seconds at
				// the next level gives a 20-second offset; the int cast drops fractions, so 20.7
				// becomes 20.
				float durationOffset = strainCardData.GetDurationPerLevel(levelData.level) - strainCardData.GetDurationPerLevel(levelData.level + 1);
				System.TimeSpan offset = new System.TimeSpan(0, 0, (int)durationOffset);
				_payoutLevelUpIncrease.text = "-" + FormattingUtilities.GetFormattedFriendlyTime(offset, true, false);
			}
			else
			{
				_payoutLevelUpIncrease.text = "---";
			}
		}

		/// <summary>
		/// Tick handler: it applies the same -1 and zero rules as the live branch to the bar and
		/// the timer label, and leaves every other label as it is.
		/// </summary>
		private void RefreshTime(PlantController plantController, float completionRatio, float secondsLeft)
		{
			if (completionRatio == -1f)
				completionRatio = 0f;

			if (_harvestTimeLeftFillingImage != null)
				_harvestTimeLeftFillingImage.fillAmount = completionRatio;

			if(secondsLeft <= 0f)
				secondsLeft = 0f;

			if (_harvestTimeLeftLabel != null)
				_harvestTimeLeftLabel.text = secondsLeft >0 ? FormattingUtilities.GetFormattedDigitalTime(secondsLeft) : "ready!";
		}

		private void RefreshWorkers()
		{
			// A missing controller, container or button prefab leaves the existing buttons
			// untouched.
			if (_plantController == null)
			{
				return;
			}

			if (_workersContainer == null)
			{
				return;
			}

			GameObject uiChoiceTrimmerPrefab = DataManager.instance.workerButtonPrefab;
			if (uiChoiceTrimmerPrefab == null)
			{
				return;
			}

			// Aggregate all potential trimmers
			List<PlantManagerData> allTrimmers = new List<PlantManagerData>();

			// Convert the managers
			List<PlantManagerData> managers = CdDatabaseDataProvider.instance.GetAllCards(CardType.PlantManager).Values.ConvertAll(x => x as PlantManagerData);

			// Filter the managers, first by remove the locked ones
			managers.RemoveAll(x => (int)CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.PlayerLevel) < x.UnlockLevel ||
									!CdGameManager.Instance.userData.ownedCards.GetData(x.name).isUnlocked);
			foreach (var m in managers)
			{
				// A manager fits when it serves all strains or this plant's strain, and when it
				// either manages any rarity (null) or exactly this plant's rarity.
				if (m.Strain == StrainType.All || m.Strain == _plantController.plantData.strainCardData.Strain)
				{
					Rarety? managerRarety = m.GetManagedPlantRarety();
					if (managerRarety == null || _plantController.plantData.strainCardData.Rarety == (Rarety)managerRarety)
					{
						allTrimmers.Add(m);
					}
				}
			}

			// End of the aggregation
			// Now display them in potential trimmers model
			foreach (var m in allTrimmers)
			{
				if (!_filteredTrimmerDictionary.ContainsKey(m))
				{
					GameObject uiChoice = GameObject.Instantiate(uiChoiceTrimmerPrefab, Vector3.zero, Quaternion.identity);
					if (uiChoice != null)
					{
						TrimmerButtonView uiChoiceTrimmer = uiChoice.GetComponent<TrimmerButtonView>();
						if (uiChoiceTrimmer != null)
						{
							uiChoiceTrimmer.SetData(_plantController.plantData, m);
							// SetParent keeps the world scale by default, which can give the
							// button a different local scale under the container, so the local
							// scale is reset to one afterwards.
							uiChoiceTrimmer.transform.SetParent(_workersContainer);
							uiChoiceTrimmer.transform.localScale = Vector3.one;

							_filteredTrimmerDictionary.Add(m, uiChoiceTrimmer);
						}
					}
				}
			}

			// Then update the dictinary in order to destroy the manager which are no more active
			List<PlantManagerData> toRemove = new List<PlantManagerData>();
			// Keys are collected in toRemove and removed after the loop, because removing from a
			// Dictionary while enumerating it throws.
			foreach (var kvp in _filteredTrimmerDictionary)
			{
				if (!allTrimmers.Contains(kvp.Key))
				{
					TrimmerButtonView view;
					if (_filteredTrimmerDictionary.TryGetValue(kvp.Key, out view))
					{
						GameObject.Destroy(view.gameObject);
					}
					toRemove.Add(kvp.Key);
				}
			}

			// And finally clean our dictionay
			foreach(var r in toRemove)
			{
				_filteredTrimmerDictionary.Remove(r);
			}
		}
	}
}
