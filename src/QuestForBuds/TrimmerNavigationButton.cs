/*
 * Toolbar button that shows the cheapest trimmer to hire and fills its icon by how much of the
 * hiring cost the player's game cash covers. Initialization waits for the first
 * RefreshCardNotifications call, then subscribes to trimmer-list changes on the card manager and
 * to wallet cash changes; after that OnEnable refreshes icon and fill.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
    public class TrimmerNavigationButton : ToolbarButton
    {
        [SerializeField] protected Image _backingIcon;
        [SerializeField] protected Image _fillingIcon;

        private bool _isInitialized;

        /// <summary>
        /// Runs once; RefreshCardNotifications calls it only while _isInitialized is false.
        /// </summary>
        private void Initialize()
        {
            if (CardManager.instance != null)
            {
                CardManager.instance.onAvailableTrimmersChanged += RefreshTrimmerIcon;
            }
            if (CdGameManager.instance != null)
            {
                CdGameManager.instance.userData.wallet.onCashChanged += HandleCashChanged;
            }

            RefreshTrimmerIcon();

            _isInitialized = true;
        }
        
        void OnEnable()
        {
            // Before the first notification refresh there is nothing set up, so enabling does
            // nothing.
            if (_isInitialized)
            {
                RefreshTrimmerIcon();
                float cashValue = CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.Game);
                RefreshHiringCompletion(cashValue);
            }
        }

        protected override void RefreshCardNotifications(int count)
        {
            base.RefreshCardNotifications(count);

            if (!_isInitialized)
            {
                Initialize();
            }
        }
        #region Trimmer Icon
        private void RefreshTrimmerIcon()
        {
            // With no cheapest trimmer the sprites keep their last value and only the fill is
            // emptied.
            PlantManagerData cheapestTrimmer = CardManager.instance.cheapestTrimmerToHire;
            if (cheapestTrimmer != null)
            {
                if (_backingIcon != null)
                {
                    _backingIcon.sprite = cheapestTrimmer.Icon;
                }
                if (_fillingIcon != null)
                {
                    _fillingIcon.sprite = cheapestTrimmer.Icon;
                }
                
                float cashValue = CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.Game);
                RefreshHiringCompletion(cashValue);

            }
            else if (_fillingIcon != null)
            {
                _fillingIcon.fillAmount = 0.0f;
            }
        }

        private void HandleCashChanged(float availableCash)
        {
            RefreshHiringCompletion(availableCash);
        }

        /// <summary>
        /// Fill is 0 unless a cheapest trimmer exists and its owned card record is unlocked; then
        /// it is cash over cost, capped at 1. E.g. 150 cash against a cost of 600 gives 0.25, and
        /// 600 or more gives 1.
        /// </summary>
        private void RefreshHiringCompletion(float availableCash)
        {
            if (_fillingIcon == null)
            {
                return;
            }

            float amount = 0.0f;

            PlantManagerData plantManagerData = CardManager.instance.cheapestTrimmerToHire;
            if (plantManagerData != null)
            {
                UserCardRecord userCardRecord = CdGameManager.instance.userData.ownedCards.GetData(plantManagerData.name);
                if (userCardRecord != null && userCardRecord.isUnlocked)
                {
                    float cost = plantManagerData.HiringCost();
                    amount = 1.0f;
                    if (availableCash < cost)
                    {
                        amount = availableCash / cost;
                    }
                }
            }

            _fillingIcon.fillAmount = amount;
        }
        #endregion
        
    }
}
