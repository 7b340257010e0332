/*
 * Shows one hireable manager card as a slot, with its name, level, hiring cost, a state label
 * (ACTIVE, HIRE or LOCKED), a backing colour and a checked icon. SetData stores the card and its
 * record, fills the labels, wires the button to hire the card, and then calls RefreshState with
 * the current game-currency amount. While the view is enabled, wallet cash changes and the
 * trimmer-hired event of each plant controller both lead back to RefreshState. That keeps the
 * button's clickability in step with the player's cash. RefreshState does nothing until SetData
 * has stored a card that has a record.
 */
using System;
using TMPro;
using ElriNix;
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
	public class TrimmerButtonView : MonoBehaviour
	{
		[SerializeField]
		protected Button _button;

		[SerializeField]
		protected Image _icon;

		[SerializeField]
		protected TextMeshProUGUI _nameLabel;

		[SerializeField]
		protected TextMeshProUGUI _levelLabel = null;

		[SerializeField]
		protected TextMeshProUGUI _hiringCostLabel;

		[SerializeField]
		protected TextMeshProUGUI _hiringStateLabel;

		[SerializeField]
		protected TextMeshProUGUI _descriptionLabel;

		[SerializeField]
		protected GameObject _checkedIcon = null;

		[SerializeField]
		protected Image _slotBacking;

		[SerializeField]
		protected Color _availableBackingColor = Color.white;

		[SerializeField]
		protected Color _lockedBackingColor = Color.grey;

		[SerializeField]
		protected Color _activeBackingColor = Color.green;


		private PlantManagerData _plantManagerCardData;
		private UserCardRecord _plantManagerRecord;

        /// <summary>
        /// If either argument is null, the call returns at once and the view keeps whatever card it
        /// showed before.
        /// </summary>
        public void SetData (PlantData plantData, PlantManagerData managerCard)
        {
			if (managerCard == null)
				return;

			if (plantData == null)
				return;

			_plantManagerCardData = managerCard;
			_plantManagerRecord = managerCard.record;

			if (_icon != null)
				_icon.sprite = managerCard.Icon;

			if (_hiringCostLabel != null)
				_hiringCostLabel.text = FormattingUtilities.GetFormattedNumber (managerCard.HiringCost ());

			if (_hiringStateLabel != null)
			{
				if (managerCard.isHired ())
					_hiringStateLabel.text = "ACTIVE";
				else if (managerCard.isAvailable ())
					_hiringStateLabel.text = "HIRE";
				else
					_hiringStateLabel.text = "LOCKED";
			}

			if (_descriptionLabel != null)
			{
				// The description uses the level of the user's owned copy, looked up by card name,
				// and is blank when the user owns no copy.
				var cardLevelData = CdGameManager.Instance.userData.ownedCards.GetData(managerCard.name);

				if (cardLevelData != null)
					_descriptionLabel.text = managerCard.GetCapacitiesDescription(cardLevelData.level);
				else
					_descriptionLabel.text = string.Empty;
			}

			if (_button != null)
			{
				// Clearing the listeners first means a view that is reused through several SetData
				// calls runs Hire once per click, not once for each earlier call.
				_button.onClick.RemoveAllListeners ();
				_button.onClick.AddListener (HandleHireManagerButtonClicked);
			}

			// RefreshState may overwrite the state label and cost set above. The values written
			// here only remain when RefreshState returns early, for example when the card has no
			// record or there is no slot backing.
			var cash = CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.Game);
			RefreshState (cash);
		}

		protected virtual void OnEnable()
		{
			// Only the controllers listed at enable time are subscribed, and OnDisable
			// unsubscribes the controllers listed at that point.
			CdGameManager.instance.userData.wallet.onCashChanged += HandleCashChanged;

			foreach (var controller in CdGameManager.instance.plantControllers)
				controller.onTrimmerHired += OnTrimmerHiredHandler;
		}

		protected virtual void OnDisable()
		{
			CdGameManager.instance.userData.wallet.onCashChanged -= HandleCashChanged;

			foreach (var controller in CdGameManager.instance.plantControllers)
				controller.onTrimmerHired -= OnTrimmerHiredHandler;
		}

		private void OnTrimmerHiredHandler (PlantController plantController)
		{
			var cash = CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.Game);
			RefreshState (cash);
		}

		/// <summary>
		/// Uses the amount carried by the event instead of reading the wallet again.
		/// </summary>
		private void HandleCashChanged (float amount)
		{
			RefreshState (amount);
		}

        private void HandleHireManagerButtonClicked ()
		{
			if (_plantManagerCardData == null)
				return;

			_plantManagerCardData.Hire ();

			var cash = CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.Game);
			RefreshState (cash);
		}

		/// <summary>
		/// Three display states: unlocked and not hired (hire button), unlocked and hired (checked
		/// icon, button hidden), and not unlocked (locked colour, button disabled).
		/// </summary>
		private void RefreshState(float availableCash)
		{
			if (_plantManagerCardData == null)
				return;

			// Without a slot backing, nothing below runs, so the labels keep what SetData wrote.
			if (_slotBacking == null)
				return;

			if (_plantManagerRecord == null)
				return;

			try
			{
				if (_plantManagerRecord.isUnlocked)
				{
					if (_nameLabel != null)
						_nameLabel.text = _plantManagerCardData.name;

					if (_levelLabel != null)
						_levelLabel.text = "LVL " + _plantManagerRecord.level.ToString ();

					if (_plantManagerCardData.isHired () == false)
					{
						float hiringCost = _plantManagerCardData.HiringCost ();
						bool isAvailable = _plantManagerCardData.isAvailable ();

						if(_hiringStateLabel != null)
						{
							if(isAvailable)
								_hiringStateLabel.text = "HIRE";
							else
								_hiringStateLabel.text = "LOCKED";
						}

						if (_slotBacking != null)
							_slotBacking.color = _availableBackingColor;

						if(_hiringCostLabel != null)
						{
							_hiringCostLabel.text = FormattingUtilities.GetFormattedNumber (hiringCost);
						}

						if(_button != null)
						{
							_button.gameObject.SetActive (true);

							// Clickable only when the card is available and affordable. For
							// example, with a cost of 500, cash of 500 enables the button, while
							// 499 disables it. An unavailable card stays disabled at any cash
							// amount.
							_button.interactable = isAvailable && availableCash >= hiringCost;
						}

						if (_checkedIcon != null)
							_checkedIcon.SetActive (false);
					}
					else
					{
						if (_slotBacking != null)
							_slotBacking.color = _activeBackingColor;

						if (_hiringStateLabel != null)
							_hiringStateLabel.text = "ACTIVE";

						if(_button != null)
							_button.gameObject.SetActive (false);

						if (_checkedIcon != null)
							_checkedIcon.SetActive (true);
					}
				}
				else // not unlocked
				{
					if (_slotBacking != null)
						_slotBacking.color = _lockedBackingColor;

					if (_nameLabel != null)
						_nameLabel.text = string.Empty;

					if (_levelLabel != null)
					{
						// The player level is stored as a wallet currency and truncated to int.
						// With level 7 and UnlockLevel 8 this shows "UNLOCK LVL 8"; at level 8 it
						// shows the card level.
						var playerLevel = (int)CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.PlayerLevel);

						if (playerLevel >= _plantManagerCardData.UnlockLevel)
							_levelLabel.text = "LVL " + _plantManagerRecord.level.ToString ();
						else
							_levelLabel.text = "UNLOCK LVL " + _plantManagerCardData.UnlockLevel;
					}

					var hiringCost = _plantManagerCardData.HiringCost ();

					if (_hiringCostLabel != null)
					{
						_hiringCostLabel.text = FormattingUtilities.GetFormattedNumber (hiringCost);
					}

					if (_hiringStateLabel != null)
						_hiringStateLabel.text = "LOCKED";

					if(_button != null)
					{
						_button.gameObject.SetActive (true);
						// A locked card keeps its button visible but not clickable, unlike a hired
						// card, whose button is hidden.
						_button.interactable = false;	
					}

					if (_checkedIcon != null)
						_checkedIcon.SetActive (false);
				}
			}
			catch (Exception exception)
			{
				// The exception is logged and not rethrown, so a failure partway through leaves
				// the widgets partly updated.
				Debug.LogError ("TrimmerButtonView.RefreshState throw an exception: " + exception);
			}
		}
	}
}
