/*
 * Player card view that adds info and upgrade buttons, a new-card label, and three mutually
 * exclusive lock visuals: found, to-be-found and locked. The three-argument SetData wires both
 * buttons to open details on the owning CardScreen, then refreshes the upgrade and lock state.
 * While subscribed, player-level changes rerun the lock check and card-count changes rerun the
 * upgrade check. Both refreshes do nothing while the object is inactive in the hierarchy, and
 * OnEnable runs them again.
 */
using System;
using ElriNix;
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
	public class UpgradableCardView : PlayerCardView
    {
		[Header ("Upgradable Card Settings")]
		[SerializeField]
		protected Button _infoButton;

		[SerializeField]
		protected Button _upgradeButton;

		[SerializeField]
		protected GameObject _foundGO;

		[SerializeField]
		protected GameObject _toBeFoundGO;

		[SerializeField]
		protected TMPro.TextMeshProUGUI _unlockLevelText;

		[SerializeField]
		protected GameObject _lockedGO;

		[SerializeField]
		protected GameObject _newCardLabel;


		public event Action<UpgradableCardView, CardData> onClicked;

		/// <summary>
		/// Starts from the found visuals. The info button here only clears the new label and raises
		/// onClicked, and the lock refresh later picks the real visuals.
		/// </summary>
		public override void SetData (CardData pCardData, UserCardRecord pCardLevelData)
        {
			base.SetData (pCardData, pCardLevelData);

			if (_infoButton != null)
			{
				_infoButton.onClick.RemoveAllListeners ();
				_infoButton.onClick.AddListener (OnInfoButtonClickedHandler);
			}

			if (_foundGO != null)
				_foundGO.SetActive (true);

			if (_toBeFoundGO != null)
				_toBeFoundGO.SetActive (false);

			if (_lockedGO != null)
				_lockedGO.SetActive (false);

			// new status
			if (CardLevelData != null)
			{
				if (_newCardLabel != null)
					_newCardLabel.SetActive (CardLevelData.isNewLabelActive);
			}
		}

		public virtual void SetData (CardScreen pController, CardData pCardData, UserCardRecord pCardLevelData)
		{
			// Calls the two-argument overload, which resets the info listener. The info listener
			// is then replaced with one that also opens details. Both lambdas capture pController
			// and pCardData.
			SetData (pCardData, pCardLevelData);

			if (_upgradeButton != null)
			{
				_upgradeButton.onClick.RemoveAllListeners ();
				_upgradeButton.onClick.AddListener (() => 
				{
					if (pController != null)
						pController.ShowDetails (this, pCardData);
				});
			}

			if (_infoButton != null)
			{
				_infoButton.onClick.RemoveAllListeners ();
				_infoButton.onClick.AddListener (() => 
				{
					OnInfoButtonClickedHandler ();

					if (pController != null)
						pController.ShowDetails (this, pCardData);
				});
			}

			// new status
			if (CardLevelData != null)
			{
				if (_newCardLabel != null)
					_newCardLabel.SetActive (CardLevelData.isNewLabelActive);
			}

			RefreshUpgradableState ();
			RefreshLockedState ();
		}

		public void UnsetUpgradeButton ()
		{
			if (_upgradeButton != null)
			{
				_upgradeButton.onClick.RemoveAllListeners ();
				_upgradeButton.gameObject.SetActive (false);
				// Nulling the field makes every later SetData and refresh skip the upgrade button.
				_upgradeButton = null;
			}
		}

		private void OnInfoButtonClickedHandler ()
		{
			if (CardLevelData != null)
			{
				// reset new status
				CardLevelData.isNewLabelActive = false;

				if (_newCardLabel != null)
					_newCardLabel.SetActive (CardLevelData.isNewLabelActive);
			}

			if (onClicked != null)
				onClicked (this, CardData);
		}

		private void HandlePlayerLevelChanged (float playerLevel)
		{
			RefreshLockedState ();
		}

		private void HandleCardCountChanged (UserCardRecord cardRecord, int count)
        {
			RefreshUpgradableState ();
        }

		protected override void OnEnable()
		{
			base.OnEnable ();

			RefreshUpgradableState ();
			RefreshLockedState ();
		}

		protected override void AddSubscriptions ()
        {
            base.AddSubscriptions();

			if (CardData == null)
				return;

			if (CardLevelData == null)
				return;

			try
			{
                CdGameManager.Instance.userData.wallet.onPlayerLevelChanged += HandlePlayerLevelChanged;
				CardLevelData.onCountChanged += HandleCardCountChanged;
			}
			catch(Exception exception)
			{
				Debug.LogError("UpgradableCardView.AddSubscriptions throw an exception: " + exception);
			}
        }

		protected override void RemoveSubscriptions ()
		{
			base.RemoveSubscriptions ();

			if (CardData == null)
				return;

			if (CardLevelData == null)
				return;

			// Returns without unsubscribing when the game manager, its user data or its wallet is
			// null.
			if (CdGameManager.instance == null)
				return;

			if (CdGameManager.instance.userData == null)
				return;

			if (CdGameManager.instance.userData.wallet == null)
				return;

			try
			{
                CdGameManager.Instance.userData.wallet.onPlayerLevelChanged -= HandlePlayerLevelChanged;
				CardLevelData.onCountChanged -= HandleCardCountChanged;
			}
			catch(Exception exception)
			{
				Debug.LogError("UpgradableCardView.RemoveSubscriptions throw an exception: " + exception);
			}
		}

		/// <summary>
		/// The button appears only when the progression stats for the card's type, rarity and level
		/// give a card count above zero that the owned count reaches. For example, with NbCards 10,
		/// owning 12 shows the button and owning 9 hides it. If there is no card type or no stats,
		/// the count stays -1 and the button is hidden.
		/// </summary>
		private void RefreshUpgradableState ()
        {
			if (CardData == null)
				return;

			if (CardLevelData == null)
				return;

			try
			{
				// While inactive nothing changes; OnEnable calls this again once the view is
				// shown.
				if (gameObject.activeInHierarchy)
				{
					// upgradable state
					var upgradable = -1;

					var cardType = CardManager.CardTypeFromCard(CardData);

					if (cardType != null)
					{
						var cardUpgradeStat = CdDatabaseDataProvider.instance.GetCardsProgression(cardType.Value).GetStats (CardData.Rarety, CardLevelData.level); 

						if (cardUpgradeStat != null)
							upgradable = cardUpgradeStat.NbCards;
					}

					if (_upgradeButton != null)
						_upgradeButton.gameObject.SetActive (upgradable > 0 && CardLevelData.count >= upgradable);
				}
			}
			catch(Exception exception)
			{
				Debug.LogError("UpgradableCardView.RefreshUpgradableState throw an exception: " + exception);
			}
        }

		/// <summary>
		/// The card is found if the record is unlocked, to-be-found if the player level has reached
		/// UnlockLevel, and locked otherwise.
		/// </summary>
		private void RefreshLockedState()
		{
			if (CardData == null)
				return;

			if (CardLevelData == null)
				return;

			try
			{
				if (gameObject.activeInHierarchy)
				{
					if (CardLevelData.isUnlocked)
					{
						_nameLabel.text = CardData.name;

						SetIcon (CardData);

						UpdateData ();

						if (_foundGO != null)
							_foundGO.SetActive (true);

						if (_toBeFoundGO != null)
							_toBeFoundGO.SetActive (false);

						if (_lockedGO != null)
							_lockedGO.SetActive (false);

						// Run again after UpdateData, so the upgrade button reflects the data just
						// refreshed.
						RefreshUpgradableState ();
					}
                    else if ((int)CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.PlayerLevel) >= CardData.UnlockLevel) // we can unlock the card
                    {
						if (_foundGO != null)
							_foundGO.SetActive (false);

						if (_toBeFoundGO != null)
							_toBeFoundGO.SetActive (true);

						if (_lockedGO != null)
							_lockedGO.SetActive (false);
					}
					else
					{
						if (_unlockLevelText != null)
							_unlockLevelText.text = "UNLOCKS LVL " + CardData.UnlockLevel;
 
						if (_foundGO != null)
							_foundGO.SetActive (false);

						if (_toBeFoundGO != null)
							_toBeFoundGO.SetActive (false);

						if (_lockedGO != null)
							_lockedGO.SetActive (true);
					}
				}
			}
			catch(Exception exception)
			{
				Debug.LogError("UpgradableCardView.RefreshLockedState throw an exception: " + exception);
			}
		}
    }
}
