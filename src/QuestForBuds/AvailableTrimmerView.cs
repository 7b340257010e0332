/*
 * Shows one trimmer card in a hiring list and keeps its hire button, labels and slot tint in step
 * with the player's game-currency balance. SetData casts the card to PlantManagerData and fills
 * the description, affected-plants text and strain backing. It then calls RefreshState with the
 * current balance and wires the hire button. Once subscriptions are added, onCashChanged re-runs
 * RefreshState with the new amount, and OnEnable does the same. RefreshState picks one of three
 * layouts: unlocked and not hired, unlocked and hired, or locked.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;
using ElriNix;

namespace QuestForBuds
{
	public class AvailableTrimmerView: UpgradableCardView 
	{
		[Header("Available Trimmer Card View Settings")]
		[SerializeField] protected Button _hireButton;
		[SerializeField] protected TextMeshProUGUI _hiringStateLabel;
		[SerializeField] protected TextMeshProUGUI _hiringCostLabel;
		[SerializeField] protected GameObject _checkedIcon;

		[SerializeField] protected TextMeshProUGUI _descriptionLabel;
		[SerializeField] protected TextMeshProUGUI _affectedPlantsLabel;

		[SerializeField] protected GameObject _sativaBacking;
		[SerializeField] protected GameObject _hybridBacking;
		[SerializeField] protected GameObject _indicaBacking;
		[SerializeField] protected GameObject _allStrainsBacking;

		[SerializeField] protected Color _availableBackingColor = Color.white;
		[SerializeField] protected Color _lockedBackingColor = Color.grey;
		[SerializeField] protected Color _activeBackingColor = Color.green;

		[SerializeField] protected Image _slotBacking;

		/// <summary>
		/// Set by SetData and null for any card that is not PlantManagerData; every other method
		/// then returns early, so the view does nothing.
		/// </summary>
		PlantManagerData _trimmerCardData = null;

		public override void SetData (CardScreen pController, CardData pCardData, UserCardRecord pCardLevelData)
		{
			// The cast runs before base.SetData, so a non-trimmer card clears any earlier trimmer
			// data and returns without updating the base view.
			_trimmerCardData = pCardData as PlantManagerData;

			if(_trimmerCardData == null)
			{
				return;
			}
			
			base.SetData(pController, pCardData, pCardLevelData);

			if (_descriptionLabel != null)
			{
				if (pCardLevelData != null)
				{
					// The capacities text depends on the recorded card level; with no record the
					// description is blanked, so text from a previously shown card does not
					// remain.
					_descriptionLabel.text = _trimmerCardData.GetCapacitiesDescription(pCardLevelData.level);
				}
				else
				{
					_descriptionLabel.text = string.Empty;
				}
			}

			if (_affectedPlantsLabel != null)
			{
				_affectedPlantsLabel.text = _trimmerCardData.GetAffectedPlantsDescription();
			}

			SetStrainBacking();

			// The first refresh uses the balance read here, so the view is correct before any
			// cash-change event arrives.
			float amount = CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.Game);
			RefreshState(amount);
				
			if(_hireButton != null)
			{
				// Removing all listeners first keeps exactly one hire handler registered when
				// SetData is called again on a reused view.
				_hireButton.onClick.RemoveAllListeners();
				_hireButton.onClick.AddListener(OnHireButtonClickedHandler);
			}
		}

		protected override void AddSubscriptions()
		{
			base.AddSubscriptions();

			// Subscribing needs both trimmer data and a card record; RemoveSubscriptions checks
			// the same two conditions, so each remove matches an add.
			if(_trimmerCardData == null)
			{
				return;
			}

			if(CardLevelData == null)
			{
				return;
			}

			try
			{
				CdGameManager.Instance.userData.wallet.onCashChanged   += HandleCashChanged;
			}
			catch (Exception e)
			{
				Debug.LogError("AvailableTrimmerView.AddSubscriptions throw an exception: " + e);
			}
		}

		protected override void RemoveSubscriptions()
		{
			base.RemoveSubscriptions();

			if(_trimmerCardData == null)
			{
				return;
			}

			if(CardLevelData == null)
			{
				return;
			}

			// Manager, user data and wallet are each checked, so unsubscribing does nothing
			// instead of throwing when any of them is null.
			if(EtSingletonComponent<CdGameManager>.instance == null)
			{
				return;
			}

			if(EtSingletonComponent<CdGameManager>.instance.userData == null)
			{
				return;
			}

			if(EtSingletonComponent<CdGameManager>.instance.userData.wallet == null)
			{
				return;
			}

			try
			{
				CdGameManager.Instance.userData.wallet.onCashChanged   -= HandleCashChanged;
			}
			catch (Exception e)
			{
				Debug.LogError("AvailableTrimmerView.RemoveSubscriptions throw an exception: " + e);
			}
		}

		private void SetStrainBacking()
		{
			if (_trimmerCardData == null)
			{
				return;
			}

			// A known strain shows exactly one of the four backings, and any other value leaves
			// them as they were. All four backing fields are used without null checks, so each
			// must be assigned.
			switch (_trimmerCardData.Strain)
			{
				case StrainType.Indica:
					_sativaBacking.SetActive(false);
					_hybridBacking.SetActive(false);
					_indicaBacking.SetActive(true);
					_allStrainsBacking.SetActive(false);
					break;
				
				case StrainType.Hybrid:
					_sativaBacking.SetActive(false);
					_hybridBacking.SetActive(true);
					_indicaBacking.SetActive(false);
					_allStrainsBacking.SetActive(false);
					break;

				case StrainType.Sativa:
					_sativaBacking.SetActive(true);
					_hybridBacking.SetActive(false);
					_indicaBacking.SetActive(false);
					_allStrainsBacking.SetActive(false);
					break;
				
				case StrainType.All:
					_sativaBacking.SetActive(false);
					_hybridBacking.SetActive(false);
					_indicaBacking.SetActive(false);
					_allStrainsBacking.SetActive(true);
					break;

				default:
					break;
			}
		}

		private void OnHireButtonClickedHandler()
		{
			if(_trimmerCardData == null)
			{
				return;
			}

			if(CardLevelData == null)
			{
				return;
			}

			// These checks repeat the conditions RefreshState uses to disable the button, so a
			// click on an out-of-date button does nothing.
			if(_trimmerCardData.isHired())
			{
				return;
			}

			if(!_trimmerCardData.isAvailable())
			{
				return;
			}

			_trimmerCardData.Hire();
		}

		private void HandleCashChanged(float amount)
		{
			RefreshState(amount);
		}

		protected override void OnEnable()
		{
			base.OnEnable ();

			if(_trimmerCardData == null)
			{
				return;
			}

			// The view refreshes from the current balance each time it is enabled, but only after
			// SetData has supplied a trimmer card and a record.
			if(CardLevelData == null)
			{
				return;
			}

			float amount = CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.Game);
			RefreshState(amount);
		}

		private void RefreshState(float availableCash)
		{
			if (_trimmerCardData == null)
			{
				return;
			}

			if (CardLevelData == null)
			{
				return;
			}

			try
			{
				if(CardLevelData.isUnlocked)
				{
					// The name is filled, and UpdateData is called, only when the label is empty,
					// so labels blanked by the locked layout are restored after unlocking.
					if (_nameLabel != null && string.IsNullOrEmpty(_nameLabel.text))
					{
						_nameLabel.text = _trimmerCardData.name;
					}

					if(_levelLabel != null && string.IsNullOrEmpty(_levelLabel.text))
					{
						UpdateData();
					}

					if(_unlockLevelText != null)
					{
						_unlockLevelText.text = "LVL";
					}

					if(!_trimmerCardData.isHired())
					{
						// The card is not hired

						float hireCost = _trimmerCardData.HiringCost();
						bool isAvailble = _trimmerCardData.isAvailable();

						if(_hiringStateLabel != null)
						{
							if(isAvailble)
							{
								_hiringStateLabel.text = "HIRE";
							}
							else
							{
								_hiringStateLabel.text = "LOCKED";
							}
						}

						if(_slotBacking != null)
						{
							_slotBacking.color = _availableBackingColor;
						}

						if(_hiringCostLabel != null)
						{
							_hiringCostLabel.text = FormattingUtilities.GetFormattedNumber(hireCost);
						}

						if(_hireButton != null)
						{
							_hireButton.gameObject.SetActive(true);
							// The button stays visible but is clickable only when the trimmer is
							// available and the cash covers the cost; for example, a cost of 500
							// with 499 cash leaves it disabled.
							_hireButton.interactable = isAvailble && availableCash >= hireCost ;
						}

						if(_checkedIcon != null)
						{
							_checkedIcon.SetActive(false);
						}
					}
					else
					{
						// A hired trimmer gets the active tint and the check icon, and its hire
						// button is hidden.
						if(_slotBacking != null)
						{
							_slotBacking.color = _activeBackingColor;
						}

						if(_hireButton != null)
						{
							_hireButton.gameObject.SetActive(false);
						}

						if(_checkedIcon != null)
						{
							_checkedIcon.SetActive(true);
						}
					}
				}
				else
				{
					// Card is locked

					if(_slotBacking != null)
					{
						_slotBacking.color = _lockedBackingColor;
					}

					// Hide the details

					if (_nameLabel != null)
					{
						_nameLabel.text = string.Empty;
					}
		
					if(_levelLabel != null)
					{
						// Player level is stored as a wallet amount and truncated to an int. The
						// level label is filled once that level reaches UnlockLevel and blanked
						// otherwise; for example, level 7 against an UnlockLevel of 8 blanks it.
						int userLevel = (int)CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.PlayerLevel);

						if(userLevel >= _trimmerCardData.UnlockLevel)
						{
							if(string.IsNullOrEmpty(_levelLabel.text))
							{
								UpdateData();
							}

							if(_unlockLevelText != null)
							{
								_unlockLevelText.text = "LVL";
							}
						}
						else
						{
							_levelLabel.text = string.Empty;
						}
					}

					// A locked card still shows its hiring cost, with the button shown, labelled
					// LOCKED and not clickable.
					float hireCost = _trimmerCardData.HiringCost();

					if(_hiringCostLabel != null)
					{
						_hiringCostLabel.text = FormattingUtilities.GetFormattedNumber(hireCost);
					}

					if(_hiringStateLabel != null)
					{
						_hiringStateLabel.text = "LOCKED";
					}

					if(_hireButton != null)
					{
						_hireButton.gameObject.SetActive(true);
						_hireButton.interactable = false;
					}

					if(_checkedIcon != null)
					{
						_checkedIcon.SetActive(false);
					}
				}
			}
			catch (Exception e)
			{
				// Exceptions are logged and not rethrown, so a failure leaves whichever labels
				// were already set and does not reach the caller of SetData or the cash event.
				Debug.LogError("AvailableTrimmerView.RefreshState throw an exception: " + e);
			}
		}

		public Transform GetHireButtonTransform()
		{
			if(_hireButton == null)
			{
				return null;
			}

			return _hireButton.transform;
		}
	}
}
