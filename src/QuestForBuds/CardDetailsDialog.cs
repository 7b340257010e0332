/*
 * Shows one card's details and performs its upgrade. Show looks up the upgrade cost and required
 * card count for the card's type, rarity and current level. Refresh then fills the name, rarity
 * art, level, progress and upgrade button from those values. Upgrade applies the upgrade, credits
 * player XP and starts the XP loot effect. It then re-reads the requirements for the new level and
 * animates the progress bar before calling Refresh again. The close button or a tap on the touch
 * area closes the dialog, and the tap handler is removed when it closes.
 */
using ElriNix;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

namespace QuestForBuds
{
	/// <summary>
	/// Dialog showing a card's details and letting the player upgrade it.
	/// </summary>
	public class CardDetailsDialog: DialogBase
	{
		#region Private Inspector Fields
		[SerializeField] protected TextMeshProUGUI _nameLabel;
		[SerializeField] protected Image _icon;

		[SerializeField] TextMeshProUGUI _raretyAndTypeLabel;
		[SerializeField] protected Image _raretyBaseLayout;
		/// <summary>
		/// Indexed by the integer value of Rarety; a rarity at or past the array length leaves the
		/// current sprite unchanged.
		/// </summary>
		[SerializeField] protected Sprite[] _raretyLayouts;
		[SerializeField] protected Image _raretyBaseSeparator;
		[SerializeField] protected Image _raretyLegendarySeparator;
		[SerializeField] protected Sprite[] _raretySeparators;

		[SerializeField] protected TextMeshProUGUI _cardLevel;

		[SerializeField] protected TextMeshProUGUI _progressionLabel;
		[SerializeField] protected Image _progressionImage;
		[SerializeField] protected Button _upgradeButton;
		[SerializeField] protected TextMeshProUGUI _upgradePanelLabel;
		[SerializeField] protected TextMeshProUGUI _upgradeCostLabel;
		[SerializeField] protected TextMeshProUGUI _xpRewardLabel;
		[SerializeField] protected Image   _xpRewardIcon;
		/// <summary>
		/// Start point of the XP loot effect; if it is unassigned, getXpLootSource returns zero and
		/// Upgrade uses the dialog's own position.
		/// </summary>
		[SerializeField] protected Transform _xpLootSource;

		[SerializeField] protected Button _closeButton;
		[SerializeField] protected Touchable _closeTouchArea;
		#endregion

		#region Private members
		protected CardData _cardData;
		protected UserCardRecord _userCardRecord;
		#endregion

		#region Public Inspector Fields
		[SerializeField] protected float _upgradeEffectDuration = 1.5f;
		#endregion
		#region Public API
		public Vector2 getXpLootSource()
		{
			if(_xpLootSource != null)
			{
				// The implicit conversion from Vector3 to Vector2 drops the z coordinate.
				return _xpLootSource.position;
			}
			else
			{
				return Vector2.zero;
			}
		}

		public Vector2 getXpLootSize()
		{
			if(_xpRewardIcon != null)
			{
				return new Vector2(_xpRewardIcon.rectTransform.rect.width, _xpRewardIcon.rectTransform.rect.height);
			}
			else
			{
				return Vector2.zero;
			}
		}

		#endregion
		#region EtBehavior overhaul
		/// <summary>
		/// Listeners are added once here, and the object is hidden until Show activates it.
		/// </summary>
		void Awake () {
			_closeButton.onClick.AddListener(Close);
			_upgradeButton.onClick.AddListener(Upgrade);

			if (_closeTouchArea != null)
			{
				_closeTouchArea.OnTouchUp += HandleTouchAreaTapped;
			}

			gameObject.SetActive(false);
		}
		#endregion

		#region Protected Methods
		protected override void OnClosed(DialogBase dialog)
		{
			if (_closeTouchArea != null)
			{
				// The tap handler added in Awake is detached before the base close logic runs.
				_closeTouchArea.OnTouchUp -= HandleTouchAreaTapped;
			}
			base.OnClosed(dialog);
			EtSingletonComponent<AudioManager>.instance.PlaySound("CloseButton", -1);
		}

		public virtual void Show(CardData cardData, UserCardRecord cardRecord)
		{
			// A value of -1 means no progression data. Refresh then shows "count/-" and "---" and
			// keeps the upgrade button disabled.
			int requiredCountToUpgrade = -1;
			int requiredCostToUpgrade = -1;
			_cardData = cardData;
			_userCardRecord = cardRecord; 

			CardType? cardType = CardManager.CardTypeFromCard(cardData);
			if (cardType.HasValue)
			{
				// Stats for the current level give the card count and the soft-currency cost
				// needed to reach the next level.
				var statsData = EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetCardsProgression(cardType.Value).GetStats(cardData.Rarety, cardRecord.level);
				if (statsData != null)
				{
					requiredCostToUpgrade = statsData.Cost;
					requiredCountToUpgrade = statsData.NbCards;
				}
			}
			Refresh(requiredCountToUpgrade, requiredCostToUpgrade);

			gameObject.SetActive(true);
			EtSingletonComponent<AudioManager>.instance.PlaySound("ButtonTapped", -1);
		}

		public void SetIcon(CardData cardData)
		{
			_icon.sprite = cardData.Icon;
		}

		public virtual void Refresh(int requiredCountToUpgrade, int requiredCostToUpgrade)
		{
			// Set title
			_nameLabel.text = _cardData.name;
			SetIcon(_cardData);

			if (_raretyAndTypeLabel != null)
			{
				// Cards for all strains show only the rarity; the others show the rarity, a space
				// and the strain text.
				if (_cardData.Strain == StrainType.All)
				{
					_raretyAndTypeLabel.text = _cardData.Rarety.ToString();
				}
				else
				{
					_raretyAndTypeLabel.text = _cardData.Rarety.ToString() + " " + _cardData.StrainAsString;
				}
			}

			if ((_raretyBaseLayout != null) && (_raretyLayouts != null))
			{
				int rarityIndex = (int)_cardData.Rarety;

				if(rarityIndex < _raretyLayouts.Length)
				{
					_raretyBaseLayout.sprite = _raretyLayouts[rarityIndex];
				}
			}

			if ((_raretyBaseSeparator != null) && (_raretyLegendarySeparator != null) && (_raretySeparators != null))
			{
				int rarityIndex = (int)_cardData.Rarety;
				if (rarityIndex < _raretySeparators.Length)
				{
					// Legendary uses its own separator object, and the other separator is hidden
					// so only one appears.
					if (_cardData.Rarety != Rarety.Legendary)
					{
						_raretyBaseSeparator.sprite = _raretySeparators[rarityIndex];
						_raretyBaseSeparator.gameObject.SetActive(true);
						_raretyLegendarySeparator.gameObject.SetActive(false);
					}
					else
					{
						_raretyLegendarySeparator.sprite = _raretySeparators[rarityIndex];
						_raretyBaseSeparator.gameObject.SetActive(false);
						_raretyLegendarySeparator.gameObject.SetActive(true);
					}
				}
			}

			if (_upgradePanelLabel != null)
			{
				_upgradePanelLabel.text = "Upgrade to level " + (_userCardRecord.level + 1);
			}

			// Set Level
			if(_cardLevel != null)
			{
				_cardLevel.text = _userCardRecord.level.ToString();
			}

			// Get card count
			float upgradeProgress = (float)_userCardRecord.count/(float)requiredCountToUpgrade;
			_progressionImage.fillAmount = upgradeProgress;

			if(_progressionLabel != null)
			{
				if(requiredCountToUpgrade > 0)
				{
					_progressionLabel.text = string.Format("{0}/{1}", _userCardRecord.count, requiredCountToUpgrade);
				}
				else
				{
					_progressionLabel.text = string.Format("{0}/-", _userCardRecord.count);
				}
			}

			// The upgrade needs progression data, a full bar and enough soft currency; for
			// example, 10/10 cards with a cost of 200 and only 150 soft currency leaves the button
			// disabled.
			_upgradeButton.interactable = (requiredCountToUpgrade > 0) && 
				(upgradeProgress >= 1f) && 
				(CdGameManager.instance.userData.GetCurrencyAmount(CurrencyType.Soft) >= requiredCostToUpgrade);

			if(requiredCostToUpgrade > 0)
			{
				_upgradeCostLabel.text = requiredCostToUpgrade.ToString();
				// The XP reward is shown truncated to an int, while Upgrade credits the float
				// value.
				_xpRewardLabel.text = ((int)CardManager.GetUpgradeCardXpReward(_cardData)).ToString();
			}
			else
			{
				_upgradeCostLabel.text = "---";
				_xpRewardLabel.text = "---";
			}
		}

		protected virtual void Upgrade()
		{
			// The button is disabled at once to block a second tap; Refresh at the end of the
			// effect sets its state again.
			_upgradeButton.interactable = false;
			// The count before the upgrade is kept so the label can count down from it to the
			// count left after UpgradeCard.
			int initialCardCount = _userCardRecord.count;

			float xpReward = CardManager.GetUpgradeCardXpReward(_cardData);
			CardManager.UpgradeCard(_cardData);
			CdGameManager.instance.userData.wallet.AddAmount(CurrencyType.PlayerXp, xpReward);

			// Start animation of the transition from xp to new one.
			Vector2 startPosition = getXpLootSource();
			// Zero is treated as having no source transform, so the dialog's own position is used
			// instead.
			if (startPosition == Vector2.zero)
				startPosition = transform.position;
			Vector2 size = getXpLootSize();

			CardManager.instance.StartPlayerXPLootEffect(xpReward, startPosition, size);

			int remainingCardCount = _userCardRecord.count;

			// Must retrieve new upgrade required count & cost.
			int requiredCountToUpgrade = -1;
			int requiredCostToUpgrade = -1;
			CardType? cardType = CardManager.CardTypeFromCard(_cardData);
			if (cardType.HasValue)
			{
				// Stats are read again with the record's level after the upgrade, which gives the
				// requirements for the following level.
				var statsData = EtSingletonComponent<CdDatabaseDataProvider>.Instance.GetCardsProgression(cardType.Value).GetStats(_cardData.Rarety, _userCardRecord.level);
				if (statsData != null)
				{
					requiredCountToUpgrade = statsData.NbCards;
					requiredCostToUpgrade = statsData.Cost;
				}
			}

			StartCoroutine(StartCardUpgradeEffect(initialCardCount, remainingCardCount, requiredCountToUpgrade, requiredCostToUpgrade, _upgradeEffectDuration));
		}

		IEnumerator StartCardUpgradeEffect(int initialCardCount, int remainingCardCount, int newCardCountRequired, int newUpgradeCost, float duration)
		{
			float time = 0;
			float normalizedTime = 0;
			// The bar animates from full down to the new ratio; for example, 4 cards left of 20
			// needed gives 0.2, clamped to the range 0 to 1.
			float targetProgression = Mathf.Clamp01((float)remainingCardCount/(float)newCardCountRequired);

			while (time < duration)
			{
				// Unscaled time keeps the animation running when the time scale is changed,
				// including when it is set to zero.
				time += Time.unscaledDeltaTime;
				normalizedTime = Mathf.Clamp01(time / duration);
				_progressionImage.fillAmount = Mathf.Lerp(1f, targetProgression, normalizedTime);
				// The label counts linearly from the pre-upgrade count to the remaining count and
				// is truncated to an int each frame.
				float currentCardCount = Mathf.Lerp(initialCardCount, remainingCardCount, normalizedTime);
				if(_progressionLabel)
				{
					_progressionLabel.text = string.Format("{0}/{1}", (int)currentCardCount, newCardCountRequired);
				}

				yield return new WaitForEndOfFrame();
			}

			// After the duration, Refresh sets the final bar, label, costs and button state for
			// the new level.
			Refresh(newCardCountRequired, newUpgradeCost);
		}

		private void HandleTouchAreaTapped(PointerEventData pointerData)
		{
			Close();
		}
		#endregion
	}
}
