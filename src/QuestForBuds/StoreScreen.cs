/*
 * Runs the store screen. Initialize creates the timer coroutine, wires the promo tiles, subscribes
 * to user-data changes and to billing events that trigger Refresh, publishes the free-crate badge
 * count and selects the Guano tab. Refresh updates every store item, shows a promo tile only while
 * its promo can be bought, and switches between a layout of promo plus mini free-crate panel and a
 * layout of extended free-crate panel alone. While the screen is entered, a per-frame coroutine
 * updates the store countdown, the free-crate timers and which free-crate slots are visible.
 * Initialize must run before OnScreenEnter, which starts the coroutine Initialize creates.
 */
using System;
using System.Collections;
using System.ComponentModel;
using ElriNix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
    public class StoreScreen : NavigationScreen
    {
		/// <summary>
		/// Each value maps to one of the three tab toggles set by SetTab.
		/// </summary>
		public enum TabType
		{
			Gem,
			Guano,
			Crate
		}

		#region General references
		[Header("References")]
		[SerializeField] private TextMeshProUGUI _shopTimeLabel;
		[SerializeField] private Toggle _gemTab;
		[SerializeField] private Toggle _guanoTab;
		[SerializeField] private Toggle _crateTab;
		[SerializeField] private StoreItemViewBase[] _storeItems;
		#endregion

		#region Extended Free Crate references
		[Header("Extended Free Crate References")]
		[SerializeField] private GameObject _extendedFreeCratePanel;
		[SerializeField] private TextMeshProUGUI _extendedFreeCrateTimeLabel;
		[SerializeField] private StoreItemViewBase[] _extendedFreeCrateItems;
		#endregion

		#region Mini Free Crate references
		[Header("Mini Free Crate References")]
		[SerializeField] private GameObject _miniFreeCratePanel;
		[SerializeField] private TextMeshProUGUI _miniFreeCrateTimeLabel;
		[SerializeField] private StoreItemViewBase[] _miniFreeCrateItems;
		#endregion

		#region Promo Crate references
		[Header("Promo References")]
        [SerializeField] private GameObject _promoPanel;
		[SerializeField] private PromoPackageView[] _promoItems;
		#endregion

		// coroutines
		EtCoroutine _updateTimeLeftCoroutine;
		
		#region NavigationScreen Methods
		
		public override void Initialize()
		{
			base.Initialize();
			
			// initialize coroutines
			_updateTimeLeftCoroutine = new EtCoroutine(this);
			

			if (_promoItems != null)
			{
				foreach (PromoPackageView promoPackage in _promoItems) 
				{
					promoPackage.Initialize();
				}
			}

			CdGameManager.Instance.userData.onPropertyChanged += OnUserDataPropertyChangedHandler;
			BillingPlugin.instance.OnPromoTimerChanged += Refresh; // refresh ui on timer change
			// Lambdas adapt billing events that carry arguments to the argument-free Refresh and
			// ignore the values they receive.
			BillingPlugin.OnPurchaseProduct += (product, transactionId, error) => { this.Refresh(); };
			BillingPlugin.OnRequestProducts += (error) => { this.Refresh(); };

			// The badge count is the number of stacked free crates.
			FireNotificationsChangedEvent(GetBadgeNotificationCount());

			SetTab(TabType.Guano);
		}

		public override void ForceNotificationsRefresh ()
		{
			base.ForceNotificationsRefresh();

			FireNotificationsChangedEvent(GetBadgeNotificationCount());
		}

		#endregion


		#region General methods
		/// <summary>
		/// Switches the other two toggles off, then switches the chosen one on.
		/// </summary>
		public void SetTab(TabType tab)
		{
			switch(tab)
			{
			case TabType.Gem:
				_guanoTab.isOn = false;
				_crateTab.isOn = false;
				_gemTab.isOn = true;
				break;
			case TabType.Guano:
				_gemTab.isOn = false;
				_crateTab.isOn = false;
				_guanoTab.isOn = true;
				break;
			case TabType.Crate:
				_gemTab.isOn = false;
				_guanoTab.isOn = false;
				_crateTab.isOn = true;
				break;
			}
		}
		#endregion
		
		#region Mini/Extended Crate methods
		private int GetBadgeNotificationCount()
		{
			return CdGameManager.Instance.userData.stackedFreeCratesCount;
		}
		
		private void OnUserDataPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			// The property name must match this string exactly, or the badge stops updating.
			if (e.PropertyName == "stackedFreeCratesCount")
			{
				FireNotificationsChangedEvent(GetBadgeNotificationCount());
			}
		}

		#endregion
      
        #region NavigationScreen Life Cycle

        /// <summary>
        /// Starts the coroutine created in Initialize each time the screen is entered, then
        /// refreshes.
        /// </summary>
        public override void OnScreenEnter()
        {
            base.OnScreenEnter();
            
            // start coroutines
			_updateTimeLeftCoroutine.Start(CheckNewDrawAsync());

			// refresh
			Refresh();
		}

        public override void Refresh()
        {
            base.Refresh();

			// update item components that display its data
			for (int i = 0; i < _storeItems.Length; i++)
			{
				_storeItems[i].Refresh();
			}
			
			// Every promo tile is refreshed whether or not it is shown, and any one available
			// promo switches the layout.
			bool promoAvailalbleForDisplay = false;
			if (_promoItems != null)
			{
				foreach (PromoPackageView promoPackage in _promoItems) 
				{
					if (promoPackage.promoAvailableForPurchase())
					{
						promoPackage.Refresh();
						promoPackage.gameObject.SetActive(true);
						promoAvailalbleForDisplay = true;
					}
					else
					{
						promoPackage.Refresh();
						promoPackage.gameObject.SetActive(false);
					}
				}
			}
			

			// With a promo showing, the mini free-crate panel replaces the extended one, and only
			// the items of the active panel are refreshed.
			if (promoAvailalbleForDisplay) 
			{
				//SHOW SALE PANEL
				//NO EXTENDEDCRATE PANEL
				_promoPanel.SetActive(true);
				_miniFreeCratePanel.SetActive(true);
				_extendedFreeCratePanel.SetActive(false);
				
				for (int i = 0; i < _miniFreeCrateItems.Length; i++)
				{
					_miniFreeCrateItems[i].Refresh();
				}
			}
			else
			{
				// NO SALE PANEL
				// SHOW EXTENDEDCRATE PANEL
				
				_promoPanel.SetActive(false);
				_miniFreeCratePanel.SetActive(false);
				_extendedFreeCratePanel.SetActive(true);
				
				for (int i = 0; i < _extendedFreeCrateItems.Length; i++)
				{
					_extendedFreeCrateItems[i].Refresh();
				}
			}
		}
		#endregion

		#region CoRoutines
		private IEnumerator CheckNewDrawAsync()
		{
			while (true)
			{
				//Update the large shop timer
				TimeSpan timeLeft = CdGameManager.Instance.userData.nextStoreRefresh - DateTime.Now;
				_shopTimeLabel.text = FormattingUtilities.GetFormattedDigitalTime(timeLeft); 

				for (int i = 0; i < _miniFreeCrateItems.Length; i++)
				{
					// Slot i is visible only while i is below the stacked free-crate count. With 2
					// stacked crates and 3 slots, the first two are shown.
					_miniFreeCrateItems[i].gameObject.SetActive(i < CdGameManager.Instance.userData.stackedFreeCratesCount);
				}

				for (int i = 0; i < _extendedFreeCrateItems.Length; i++)
				{
					_extendedFreeCrateItems[i].gameObject.SetActive(i < CdGameManager.Instance.userData.stackedFreeCratesCount);
				}

				//If users has the maximum amount
				if (CdGameManager.Instance.userData.stackedFreeCratesCount >= CdGameManager.Instance.stackedFreeCratesLimit)
				{
					// Once the stacked count reaches the limit, both labels read "READY!" in place
					// of a countdown to nextFreeCrateTime.
					_miniFreeCrateTimeLabel.text = "READY!";
					_extendedFreeCrateTimeLabel.text = "READY!";
				}
				else
				{
					TimeSpan freeCrateTimeLeft = CdGameManager.Instance.userData.nextFreeCrateTime - DateTime.Now;
					_miniFreeCrateTimeLabel.text = FormattingUtilities.GetFormattedDigitalTime(freeCrateTimeLeft);
					_extendedFreeCrateTimeLabel.text = FormattingUtilities.GetFormattedDigitalTime(freeCrateTimeLeft);
				}

				// Yielding null resumes on the next frame, so the timers update every frame.
				yield return null;
			}
		}
		#endregion
    }
}
