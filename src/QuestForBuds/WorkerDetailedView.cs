/*
 * Fills a card details dialog for worker cards with a list of the plants the worker affects and
 * panels for auto-harvest, grow speed, plant yield and plant cost, each with a next-level change
 * line. Show builds the plant item list, fills the panels through RefreshWorkerDetails and then
 * calls the base Show. Refresh refills the panels from the card and record held in the base class.
 * OnClosed destroys the plant items, so the next Show starts with an empty list. Most panel
 * references are optional and are checked before use.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace QuestForBuds
{
    public class WorkerDetailedView : CardDetailsDialog
    {
        [Header("Affected Plants container")]
        [SerializeField]
        private Transform _affectedPlantsContainer;

        [Header("Auto-harvest")]
        [SerializeField]
        private GameObject _autoHarvestPanel;

        [Header("Speed penalty")]
        [SerializeField]
        private GameObject _speedPenaltyPanel;
        [SerializeField]
        private TextMeshProUGUI _speedPenaltyLabel;
        [SerializeField]
        private TextMeshProUGUI _speedPenaltyTitle;

        [Header("Speed bonus")]
        [SerializeField]
        private GameObject _speedBonusPanel;
        [SerializeField]
        private TextMeshProUGUI _speedBonusLabel;
        [SerializeField]
        private TextMeshProUGUI _speedBonusTitle;

        [Header("Yield bonus")]
        [SerializeField]
        private GameObject _yieldBonusPanel;
        [SerializeField]
        private TextMeshProUGUI _yieldBonusLabel;

        [Header("Plant Discount bonus")]
        [SerializeField]
        private GameObject _plantDiscountBonusPanel;
        [SerializeField]
        private TextMeshProUGUI _discountBonusLabel;

        [Header("Next Level bonus increase")]
        [SerializeField]
        private TextMeshProUGUI _nextLevelBonusIncreaseLabel;

        #region Private members

        /// <summary>
        /// Instances created by Show, kept so that OnClosed can destroy them.
        /// </summary>
        private List<GameObject> _affectedPlantItems = new List<GameObject>();

        #endregion

        public override void Show(CardData cardData, UserCardRecord cardRecord)
        {
            PlantManagerData workerCardData = cardData as PlantManagerData;
            if (workerCardData == null)
            {
                // A card that is not PlantManagerData returns before base.Show, so the dialog is
                // not shown for it.
                return;
            }

            if (_affectedPlantsContainer != null)
            {
                // The item prefab comes from the DataManager singleton. If the prefab or the
                // container is unset, no list is built but the panels are still filled.
                GameObject affectedPlantPrefab = ElriNix.Singleton<DataManager>.instance.affectedPlantItemPrefab;
                if (affectedPlantPrefab != null)
                {
                    foreach (PlantData affectedPlant in workerCardData.GetAffectedPlants())
                    {
                        // Items are created at the origin, then parented to the container with
                        // unit scale. An instance without AffectedPlantItemView is still tracked
                        // for cleanup but stays unparented.
                        GameObject affectedPlantItem = (GameObject)Instantiate(affectedPlantPrefab, Vector3.zero, Quaternion.identity);
                        if (affectedPlantItem != null)
                        {
                            AffectedPlantItemView affectedPlantItemView = affectedPlantItem.GetComponent<AffectedPlantItemView>();
                            if (affectedPlantItemView != null)
                            {
                                affectedPlantItemView.SetData(affectedPlant);
                                affectedPlantItemView.transform.SetParent(_affectedPlantsContainer);
                                affectedPlantItemView.transform.localScale = Vector3.one;
                            }

                            _affectedPlantItems.Add(affectedPlantItem);
                        }
                    }
                }
            }

            // Panels are filled before base.Show runs.
            RefreshWorkerDetails(workerCardData, cardRecord);

            base.Show(cardData, cardRecord);
        }

        protected override void OnClosed(DialogBase dialog)
        {
            // This mirrors the container check in Show: without a container, no items were
            // created.
            if (_affectedPlantsContainer != null && _affectedPlantItems.Count > 0)
            {
                foreach (GameObject item in _affectedPlantItems)
                {
                    Destroy(item);
                }

                _affectedPlantItems.Clear();
            }

            base.OnClosed(dialog);
        }

        public override void Refresh(int requiredCountToUpgrade, int requiredCostToUpgrade)
        {
            // Reads the base class's _cardData and _userCardRecord. A non-worker card casts to
            // null and RefreshWorkerDetails returns early.
            PlantManagerData workerCardData = _cardData as PlantManagerData;
            UserCardRecord levelData = _userCardRecord;

            RefreshWorkerDetails(workerCardData, levelData);

            base.Refresh(requiredCountToUpgrade, requiredCostToUpgrade);
        }

        private void RefreshWorkerDetails(PlantManagerData workerCardData, UserCardRecord levelData)
        {
            // If either input is missing, every panel is left as it was.
            if (workerCardData == null || levelData == null)
            {
                return;
            }

            // Auto-harvest
            if (workerCardData.hasHarvestAutomation)
            {
                // Auto-harvest workers show their speed modifier in the penalty panel and hide the
                // bonus panel. Other workers use the bonus, yield and discount panels.
                if (_autoHarvestPanel != null)
                {
                    _autoHarvestPanel.SetActive(true);
                }

                if (_speedBonusPanel != null)
                {
                    _speedBonusPanel.SetActive(false);
                }

                if (_speedPenaltyPanel != null)
                {
                    if (workerCardData.hasSpeedModifier)
                    {
                        // Converts the multiplier to a signed percent. A multiplier of 1.25 gives
                        // 25, shown as 25% SLOWER under the penalty title. A multiplier of 0.75
                        // gives -25, shown as 25% under the bonus title.
                        float speedPenalty = (workerCardData.GetGrowSpeedMultiplier(levelData.level) - 1) * 100.0f;
                        // Exactly 1 gives 0, which falls to the bonus branch and shows 0%.
                        // Positive values round up, and the magnitude of negative ones rounds
                        // down.
                        if (speedPenalty > 0)
                        {
                            if (_speedPenaltyTitle != null)
                            {
                                _speedPenaltyTitle.text = "PENALTY:";
                            }

                            _speedPenaltyLabel.text = Mathf.CeilToInt(speedPenalty) + "% SLOWER";
                        }
                        else
                        {
                            if (_speedPenaltyTitle != null)
                            {
                                _speedPenaltyTitle.text = "BONUS:";
                            }

                            _speedPenaltyLabel.text = Mathf.FloorToInt(-speedPenalty) + "%";
                        }

                        _speedPenaltyPanel.SetActive(true);

                        if (_nextLevelBonusIncreaseLabel != null)
                        {
                            // The next-level line shows the unsigned size of the change and is
                            // always suffixed FASTER. For example, 25 now and 10 at the next level
                            // gives 15.
                            if (CardManager.IsCardUpgradable(_cardData, _userCardRecord))
                            {
                                float speedPenaltyNextLevel = (workerCardData.GetGrowSpeedMultiplier(levelData.level + 1) - 1) * 100.0f;
                                float speedIncreaseNextLevel = Mathf.Abs(speedPenaltyNextLevel - speedPenalty);

                                _nextLevelBonusIncreaseLabel.text = FormattingUtilities.GetFormattedPercents(speedIncreaseNextLevel) + " FASTER";
                            }
                            else
                            {
                                // Used when CardManager reports the card is not upgradable.
                                _nextLevelBonusIncreaseLabel.text = "---";
                            }
                        }
                    }
                    else
                    {
                        _speedPenaltyPanel.SetActive(false);
                    }
                }
            }
            // Details for other managers
            else
            {
                if (_autoHarvestPanel != null)
                {
                    _autoHarvestPanel.SetActive(false);
                }

                if (_speedPenaltyPanel != null)
                {
                    // The penalty panel is used only in the auto-harvest branch.
                    _speedPenaltyPanel.SetActive(false);
                }

                // Speed Bonus
                if (_speedBonusPanel != null)
                {
                    if (workerCardData.hasSpeedModifier)
                    {
                        // Same percent rules as the auto-harvest branch, written to the bonus
                        // panel's title and label instead.
                        float speedPenalty = (workerCardData.GetGrowSpeedMultiplier(levelData.level) - 1) * 100.0f;
                        if (speedPenalty > 0)
                        {
                            if (_speedBonusTitle != null)
                            {
                                _speedBonusTitle.text = "PENALTY:";
                            }

                            _speedBonusLabel.text = Mathf.CeilToInt(speedPenalty) + "% SLOWER";
                        }
                        else
                        {
                            if (_speedBonusTitle != null)
                            {
                                _speedBonusTitle.text = "BONUS:";
                            }

                            _speedBonusLabel.text = Mathf.FloorToInt(-speedPenalty) + "%";
                        }

                        _speedBonusPanel.SetActive(true);

                        // Speed, yield and discount all write _nextLevelBonusIncreaseLabel in that
                        // order, so when several modifiers are active, the last one filled sets
                        // its text.
                        if (_nextLevelBonusIncreaseLabel != null)
                        {
                            if (CardManager.IsCardUpgradable(_cardData, _userCardRecord))
                            {
                                float speedPenaltyNextLevel = (workerCardData.GetGrowSpeedMultiplier(levelData.level + 1) - 1) * 100.0f;
                                float speedIncreaseNextLevel = Mathf.Abs(speedPenaltyNextLevel - speedPenalty);

                                _nextLevelBonusIncreaseLabel.text = FormattingUtilities.GetFormattedPercents(speedIncreaseNextLevel) + " FASTER";
                            }
                            else
                            {
                                _nextLevelBonusIncreaseLabel.text = "---";
                            }
                        }
                    }
                    else
                    {
                        _speedBonusPanel.SetActive(false);
                    }
                }

                // Yield Bonus
                if (_yieldBonusPanel != null)
                {
                    if (workerCardData.hasPlantYieldModifier)
                    {
                        // A yield multiplier of 1.5 gives 50, which is formatted through
                        // GetFormattedPercents.
                        float yieldBonus = (workerCardData.GetPlantYieldMultiplier(levelData.level) - 1) * 100.0f;
                        if (_yieldBonusLabel != null)
                        {
                            _yieldBonusLabel.text = FormattingUtilities.GetFormattedPercents(yieldBonus);
                        }

                        _yieldBonusPanel.SetActive(true);

                        if (_nextLevelBonusIncreaseLabel != null)
                        {
                            if (CardManager.IsCardUpgradable(_cardData, _userCardRecord))
                            {
                                float yieldNextLevel = (workerCardData.GetPlantYieldMultiplier(levelData.level + 1) - 1) * 100.0f;
                                // Unlike the speed line, this is a signed difference: 50 now and
                                // 60 next gives 10, prefixed with YIELD.
                                float yieldIncreaseNextLevel = yieldNextLevel - yieldBonus;

                                _nextLevelBonusIncreaseLabel.text = "YIELD " + FormattingUtilities.GetFormattedPercents(yieldIncreaseNextLevel);
                            }
                            else
                            {
                                _nextLevelBonusIncreaseLabel.text = "---";
                            }
                        }
                    }
                    else
                    {
                        _yieldBonusPanel.SetActive(false);
                    }
                }

                // Discount Bonus
                if (_plantDiscountBonusPanel != null)
                {
                    if (workerCardData.hasPlantCostModifier)
                    {
                        // A cost multiplier of 0.75 gives -25, shown as -25%. The int cast
                        // truncates toward zero, so 0.875 gives -12.5, shown as -12%.
                        float discountBonus = (workerCardData.GetPlantUpgradeCostMultiplier(levelData.level) - 1) * 100.0f;
                        if (_discountBonusLabel != null)
                        {
                            _discountBonusLabel.text = ((int)discountBonus) + "%";
                        }

                        _plantDiscountBonusPanel.SetActive(true);

                        if (_nextLevelBonusIncreaseLabel != null)
                        {
                            if (CardManager.IsCardUpgradable(_cardData, _userCardRecord))
                            {
                                float discountNextLevel = (workerCardData.GetPlantUpgradeCostMultiplier(levelData.level + 1) - 1) * 100.0f;
                                // A signed difference: -25 now and -30 next gives -5, suffixed
                                // with OFF.
                                float discountIncreaseNextLevel = discountNextLevel - discountBonus;

                                _nextLevelBonusIncreaseLabel.text = FormattingUtilities.GetFormattedPercents(discountIncreaseNextLevel) + " OFF";
                            }
                            else
                            {
                                _nextLevelBonusIncreaseLabel.text = "---";
                            }
                        }
                    }
                    else
                    {
                        _plantDiscountBonusPanel.SetActive(false);
                    }
                }
            }
        }
    }
}
