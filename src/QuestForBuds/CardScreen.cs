/*
 * Lists every card of one CardType as UpgradableCardView items grouped by rarity, and keeps them
 * in step with the player's owned-card records. Initialize loads and sorts the cards once, creates
 * one view per card under its rarity container, and subscribes to upgrade-count and XP changes.
 * Refresh then reapplies the latest record to each existing view instead of rebuilding the list.
 * ShowDetails opens a detail dialog that matches the card's data type, and closing that dialog
 * refreshes the list. The upgradable count for the category is published as this screen's
 * notification count.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
    public class CardScreen : NavigationScreen
    {
        /// <summary>
        /// Gets the number of upgradable cards
        /// </summary>
        /// <returns>The upgradable count.</returns>
        public int availableUpgradeCount
        {
            get
            {
                return CdGameManager.Instance.userData.ownedCards.GetUpgrableCountPerCardType(_cardCategory);
            }
        }

        [SerializeField]
        protected CardType _cardCategory;

        [SerializeField]
        protected Transform[] _raretyCategories;

        [SerializeField]
        protected GameObject _cardModel;

        [SerializeField]
        [Tooltip("Set the layer name to use for the xp loots.")]
        protected string _lootLayer;

        [SerializeField]
        protected CurrencyReadout[] _currencyReadouts;

        private List<CardData> _allCards;

        public override void Initialize()
        {
            base.Initialize();

            if (_currencyReadouts != null)
            {
                foreach (CurrencyReadout currencyReadOut in _currencyReadouts)
                {
                    currencyReadOut.Initialize();
                }
            }

            // Entries that are not CardData become null here, and FillCategory skips them.
            _allCards = new List<CardData>(CdDatabaseDataProvider.Instance.GetAllCards(_cardCategory).Values.ConvertAll(x => x as CardData));
            // Sorting must come before FillCategory, because views are appended in list order and
            // that becomes their sibling order within each rarity container.
            SortData();
            FillCategory();
            // Only changes for this screen's category update its notification count.
            CdGameManager.instance.userData.ownedCards.onUpgradableCardsCountChanged += (CardType cardType, int count) =>
                                                                                        {
                                                                                            if (cardType == _cardCategory)
                                                                                            {
                                                                                                FireNotificationsChangedEvent(count);
                                                                                            }
                                                                                        };
            // Publishes the current count at once, since the event above only reports later
            // changes.
            ForceNotificationsRefresh();

            // Any XP change refreshes all views, whether or not the screen is showing.
            CdGameManager.instance.userData.wallet.onPlayerXpChanged += (float amount) =>
                {
                    Refresh();
                };
        }

        public override void OnScreenEnter()
        {
            base.OnScreenEnter();
            Refresh();
        }

        public override void OnScreenExit()
        {
            base.OnScreenExit();
        }

        public override void ForceNotificationsRefresh()
        {
            base.ForceNotificationsRefresh();
            FireNotificationsChangedEvent(availableUpgradeCount);
        }

        public override void Refresh()
        {
            base.Refresh();

            // Assumes every child of a rarity container carries an UpgradableCardView whose
            // CardData is already set, as FillCategory leaves them.
            for (int i = 0; i < _raretyCategories.Length; ++i)
            {
                Transform category = _raretyCategories[i];
                for (int j = 0; j < category.childCount; ++j)
                {
                    UpgradableCardView cardView = category.GetChild(j).GetComponent<UpgradableCardView>();
                    UserCardRecord cardLevelData = CdGameManager.Instance.userData.ownedCards.GetData(cardView.CardData.name);
                    cardView.SetData(this, cardView.CardData, cardLevelData);
                }
            }
        }

        /// <summary>
        /// Sort before filling the data
        /// </summary>
        protected virtual void SortData()
        {
            _allCards.Sort(new CardComparer());
        }

        protected void FillCategory()
        {
            for (int i = 0; i < _allCards.Count; ++i)
            {
                CardData cardData = _allCards[i];
                if (cardData != null)
                {
                    GameObject card = Instantiate(_cardModel);
                    // The rarity's integer value indexes _raretyCategories, so the array needs one
                    // container per rarity, in enum order.
                    card.transform.SetParent(_raretyCategories[(int)cardData.Rarety]);
                    // Reset after parenting so the card takes the container's scale.
                    card.transform.localScale = Vector3.one;

                    UserCardRecord cardLevelData = CdGameManager.Instance.userData.ownedCards.GetData(cardData.name);
					card.GetComponent<UpgradableCardView>().SetData(this, cardData, cardLevelData);
                    // Activated only after SetData, so a card model saved as inactive appears
                    // already filled in.
                    card.SetActive(true);
                }
            }
        }

        public void ShowDetails(UpgradableCardView cardView, CardData cardData) {
            // Each type is tested separately and shows its own dialog through ScreenManager. A
            // card of none of these four types opens nothing.
            StrainData strainData = cardData as StrainData;
            if (strainData != null) {
                StrainDetailedView dialog = ScreenManager.instance.ShowStrainCardDetailsDialogSync();
                if (dialog != null) {
                    dialog.onClosed += HandleDetailsDialogClosed;
                    dialog.Show (cardData, cardView.CardLevelData);
                }
            }

            HydroData hydroData = cardData as HydroData;
            if (hydroData != null) {
                HydroDetailedView dialog = ScreenManager.instance.ShowHydroCardDetailsDialogSync();
                if (dialog != null) {
                    dialog.onClosed += HandleDetailsDialogClosed;
                    dialog.Show (cardData, cardView.CardLevelData);
                }
            }

            CarData carData = cardData as CarData;
            if (carData != null) {
                PuffPuffCardDetailedView dialog = ScreenManager.instance.ShowPuffPuffCardDetailsDialogSync();
                if (dialog != null) {
                    dialog.onClosed += HandleDetailsDialogClosed;
                    dialog.Show(cardData, cardView.CardLevelData);
                }
            }

            PlantManagerData workerData = cardData as PlantManagerData;
            if (workerData != null) {
                WorkerDetailedView dialog = ScreenManager.instance.ShowWorkerCardDetailsDialogSync();
                if (dialog != null) {
                    dialog.onClosed += HandleDetailsDialogClosed;
                    dialog.Show(cardData, cardView.CardLevelData);
                }
            }
        }

        protected virtual void HandleDetailsDialogClosed(DialogBase dialog) {
            // Unsubscribing first means the handler runs once per Show and does not pile up if the
            // same dialog instance is shown again.
            dialog.onClosed -= HandleDetailsDialogClosed;
            Refresh ();
        }
    }
}
