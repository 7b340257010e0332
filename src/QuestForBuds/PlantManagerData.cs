using ElriNix;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuestForBuds
{

    [CreateAssetMenu(menuName = "Quest For Buds/Plant Manager Card")]
    public class PlantManagerData : BonusCardData
    {
        public enum ItemRarety
        {
            /// <summary>
            /// Any maps to a null rarity, meaning plants of every rarity are affected.
            /// </summary>
            Any,
            Common,
            Rare,
            Epic,
            Legendary
        }

        [SerializeField] protected bool _providesHarvestAutomation;

        // How this plant manager card should impact plants hiring cost.
        [SerializeField] protected float _costMultiplier = 1.0f;

        // The ItemRarety of the plants that are impacted by this card.
        [SerializeField]
        protected ItemRarety _automatePlantRarety = ItemRarety.Common;

        // How this plant manager card should impact plants progression speed.
        [SerializeField]
        protected float _baseTimerSpeedMultiplier = 1.0f;

        // How does the multiplier increase every level-up?
        [SerializeField]
        protected float _timerSpeedLevelUpMultiplier = 1.0f;

        // How this plant manager card should impact plants level-up cost.
        [SerializeField]
        protected float _basePlantUpgradeCostMultiplier = 1.0f;

        // How does the multiplier increase the cost to upgrade a plant every level-up?
        [SerializeField]
        protected float _plantUpgradeCostLevelUpMultiplier = 1.0f;

        public bool hasHarvestAutomation
        {
            get { return _providesHarvestAutomation; }
        }

        public float baseTimerSpeedMultiplier
        {
            get { return _baseTimerSpeedMultiplier; }
        }

        /// <summary>
        /// Indicates if the Plant Manager has a speed modifier at all.
        /// </summary>
        public bool hasSpeedModifier
        {
            // Exact float compare: only a value of exactly 1 counts as no modifier.
            get { return (_baseTimerSpeedMultiplier != 1.0f); }
        }

        public float timerSpeedLevelUpMultiplier
        {
            get { return _timerSpeedLevelUpMultiplier; }
        }

        public float basePlantUpgradeCostMultiplier
        {
            get { return _basePlantUpgradeCostMultiplier; }
        }

        public bool hasPlantCostModifier
        {
            get { return (_basePlantUpgradeCostMultiplier != 1.0f); }
        }

        public float plantUpgradeCostLevelUpMultiplier
        {
            get { return _plantUpgradeCostLevelUpMultiplier; }
        }

        public bool hasPlantYieldModifier
        {
            // The yield modifier is _baseValue, read through GetValue.
            get { return (_baseValue != 1.0f); }
        }

        public StrainType ImpactedStrain
        {
            get { return Strain; }
        }

        public string ImpactedStrainAsString
        {
            get { return StrainAsString; }
        }

        /// <summary>
        /// Gets the rarety of the plants managed by this card.
        /// </summary>
        /// <value>The rarety of the plant that is managed. Nullable.
        /// Null indicate that it should effect any plant.</value>
        public Rarety? GetManagedPlantRarety()
        {
            // Retrieve the right rarety for this card
            switch (_automatePlantRarety)
            {
                case ItemRarety.Common:
                    return Rarety.Common;
                case ItemRarety.Rare:
                    return Rarety.Rare;
                case ItemRarety.Epic:
                    return Rarety.Epic;
                case ItemRarety.Legendary:
                    return Rarety.Legendary;
                case ItemRarety.Any:
                default:
                    return null;
            }
        }

        /// <summary>
        /// The userData information
        /// </summary>
        public UserCardRecord record
        {
            get
            {
                // Looked up every time with no caching; may be null when the card is not owned.
                return CdGameManager.instance.userData.ownedCards.GetData(name);
            }
        }

        /// <summary>
        /// Walks every DeckSlot; Strain All matches any strain, and the rarity filter is skipped
        /// when the rarity is null.
        /// </summary>
        public List<PlantData> GetAffectedPlants()
        {
            var plants = new List<PlantData>();
            var rarity = GetManagedPlantRarety();
            foreach (DeckSlot slot in Enum.GetValues(typeof(DeckSlot)))
            {
                // A slot without a plant would throw on strainCardData.
                var plantData = CdGameManager.Instance.userData.PlantBySlot(slot);
                if (Strain == StrainType.All ||
                   Strain == plantData.strainCardData.Strain)
                {
                    if (!rarity.HasValue || rarity.Value == plantData.strainCardData.Rarety)
                    {
                        plants.Add(plantData);
                    }
                }
            }
            return plants;
        }

        public List<PlantController> GetAffectedPlantControllers()
        {
            var controllers = new List<PlantController>();
            var rarity = GetManagedPlantRarety();
            foreach (var pc in CdGameManager.instance.plantControllers)
            {
                if (Strain == StrainType.All ||
                   Strain == pc.plantData.strainCardData.Strain)
                {
                    if (!rarity.HasValue || rarity.Value == pc.plantData.strainCardData.Rarety)
                    {
                        controllers.Add(pc);
                    }
                }
            }
            return controllers;
        }

        /// <summary>
        /// The actual effective cost to hire this plant manager.
        /// </summary>
        /// <returns></returns>
        private float HiringCost(float multiplicativeFactor)
        {
            float sumOfPlantCosts = 0f;
            foreach (var plantData in GetAffectedPlants())
            {
                sumOfPlantCosts += plantData.strainCardData.BaseCost;
            }

            return sumOfPlantCosts * multiplicativeFactor;
        }

        /// <summary>
        /// The actual effective cost to hire this plant manager.
        /// </summary>
        /// <returns></returns>
        public float HiringCost()
        {
            return HiringCost(_costMultiplier);
        }

        /// <summary>
        /// Is this plant manager already managing a plant?
        /// </summary>
        /// <returns><c>true</c>, if already hired, <c>false</c> otherwise.</returns>
        public bool isHired()
        {
            foreach (var pc in CdGameManager.instance.plantControllers)
            {
                if (pc.plantData.isManagerHired(this))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Available only when not hired, at least one plant matches, and every matched plant is
        /// seeded. A manager without harvest automation also needs every plant to already
        /// auto-collect.
        /// </summary>
        public bool isAvailable()
        {
            if (isHired())
            {
                return false;
            }
            var plantsToManage = GetAffectedPlants();
            if(plantsToManage.Count == 0)
            {
                return false;
            }
            var areAffectedPlantSeeded = true;
            foreach(var plant in plantsToManage)
            {
                if(plant.progression == 0)
                {
                    areAffectedPlantSeeded = false;
                }
                if(!_providesHarvestAutomation && !plant.hasAutoCollect)
                {
                    areAffectedPlantSeeded = false;
                }
            }
            return areAffectedPlantSeeded;
        }

        /// <summary>
        /// Hire this Plant Manager
        /// </summary>
        public void Hire()
        {
            // Ignore the hire button if the record is null.
            if (record == null)
                return;

            // Ignore if this plant manager is already in use
            if (this.isHired())
                return;

            // Verify that this manager may be hired.
            if (!isAvailable())
                return;

            // Verify if the player has enough money
            var hiringCost = HiringCost();
            // Checks are done before the mentor event and the charge, so a failed hire spends
            // nothing.
            var playerCash = CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.Game);

            // if not, return early.
            if (playerCash < hiringCost)
            {
                return;
            }

            var mentorInfo = new SoltaVex.Services.Mentor.ActionEvent("HireManager", name);
            SoltaVex.Services.Mentor.Mentor.Instance.SendEvent(mentorInfo);
            // Charge the player the hiring cost.
            CdGameManager.instance.userData.wallet.AddAmount(CurrencyType.Game, -hiringCost, null);

            // Update all the plants this manager impacts.
            foreach (var pc in this.GetAffectedPlantControllers())
            {
                pc.HirePlantManager(this);
            }

            // Play success sound
            EtSingletonComponent<AudioManager>.instance.PlaySound("TrimmerHired", -1, 1f);
        }

        /// <summary>
        /// Below 1 it returns 0. A result above 1 is shown as a slow down and below 1 as a speed
        /// up.
        /// </summary>
        public float GetGrowSpeedMultiplier(int cardLevel)
        {
            if (cardLevel <= 0)
            {
                Debug.LogWarning("Evaluating bonus value for " + name + " at level " + cardLevel);
                return 0.0f;
            }

            if (cardLevel == 1)
            {
                return _baseTimerSpeedMultiplier;
            }

            return _baseTimerSpeedMultiplier * Mathf.Pow(_timerSpeedLevelUpMultiplier, cardLevel - 1);
        }

        public float GetPlantUpgradeCostMultiplier(int cardLevel)
        {
            if (cardLevel <= 0)
            {
                Debug.LogWarning("Evaluating plant upgrade cost factor for " + name + " at level " + cardLevel);
                return 0.0f;
            }

            if (cardLevel == 1)
            {
                return _basePlantUpgradeCostMultiplier;
            }

            return _basePlantUpgradeCostMultiplier * Mathf.Pow(_plantUpgradeCostLevelUpMultiplier, cardLevel - 1);
        }

        public float GetPlantYieldMultiplier(int cardLevel)
        {
            return GetValue(cardLevel);
        }

        public string GetCapacitiesDescription(int cardLevel)
        {
            var str = string.Empty;

            if (hasHarvestAutomation) { str += "Auto-harvest, "; }

            // Level 0 is treated as 1 here to avoid the zero-value warning path.
            if (cardLevel == 0)
            {
                cardLevel = 1;
            }

            if (hasSpeedModifier)
            {
                var speedChange = (GetGrowSpeedMultiplier(cardLevel) - 1.0f) * 100;
                if (speedChange > 0)
                {
                    // Truncates, so a 12.7% change shows as 12.
                    str += ((int)speedChange).ToString() + "% slow down";
                }
                else
                {
                    str += ((int)(-speedChange)).ToString() + "% speed up";
                }
            }

            if (hasPlantYieldModifier)
            {
                var yieldChange = (GetValue(cardLevel) - 1.0f) * 100;
                str += "yield " + FormattingUtilities.GetFormattedPercents(yieldChange);
            }

            if (hasPlantCostModifier)
            {
                var plantCostChange = (GetPlantUpgradeCostMultiplier(cardLevel) - 1.0f) * 100;
                // Pieces after auto-harvest are joined with no separator.
                str += "plant discount " + ((int)plantCostChange).ToString() + "%";
            }

            return str;
        }

        public string GetAffectedPlantsDescription()
        {
            string plantsStr = "";

            var plants = this.GetAffectedPlants();
            if (plants != null)
            {
                for (int i = 0, count = plants.Count; i < count; ++i)
                {
                    var plant = plants[i];
                    if (plant != null)
                    {
                        // A trailing comma stays when the last plant is null.
                        plantsStr += plant.strainCardName;
                        if (i < count - 1)
                        {
                            plantsStr += ", ";
                        }
                    }
                }
            }

            return plantsStr;
        }
    }
}
