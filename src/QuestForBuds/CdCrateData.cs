using System.Collections.Generic;
using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// A crate: its icon, its gem price as an ascension crate, and its contents per ascension-level
    /// tier. Rolling the contents gives only currency and card items; random card packs are drawn
    /// into the cards they give.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Crate")]
    public class CdCrateData : ScriptableObject
    {
        /// <summary>
        /// The texts a crate dialog shows for the current tier: guano and card ranges ("min-max")
        /// and the guaranteed epic and rare copies ("x" + count).
        /// </summary>
        public class CrateContentDescription
        {
            public string guanoAmount = string.Empty;
            public string cardsAmount = string.Empty;
            public string minEpic = string.Empty;
            public string minRare = string.Empty;
        }

        #region Fields

        [SerializeField]
        private Sprite _icon;

        [SerializeField]
        private int _ascensionCost;

        /// <summary>
        /// Sorted by ascending MinAscensionLevel.
        /// </summary>
        [SerializeField]
        private CdTierRewardData[] _tierRewards = new CdTierRewardData[0];

        #endregion

        #region Accessors

        public Sprite Icon
        {
            get { return _icon; }
        }

        public int AscensionCost
        {
            get { return _ascensionCost; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The last tier whose level is at or below the ascension level; the first tier below that.
        /// </summary>
        public CdTierRewardData GetTierReward(int ascensionLevel)
        {
            if (_tierRewards.Length == 0)
            {
                return null;
            }
            CdTierRewardData tier = _tierRewards[0];
            for (int i = 1; i < _tierRewards.Length && _tierRewards[i].MinAscensionLevel <= ascensionLevel; i++)
            {
                tier = _tierRewards[i];
            }
            return tier;
        }

        /// <summary>
        /// Rolls the tier's contents afresh on each call.
        /// </summary>
        public BaseItem[] GetRewardItems(int ascensionLevel)
        {
            List<BaseItem> rewardItems = new List<BaseItem>();
            CdTierRewardData tier = GetTierReward(ascensionLevel);
            if (tier != null)
            {
                foreach (BaseItem item in tier.Items)
                {
                    rewardItems.AddRange(item.GetItems());
                }
            }
            return rewardItems.ToArray();
        }

        /// <summary>
        /// Describes the tier of the player's current ascension level. Of several items of a kind,
        /// the last one decides the text.
        /// </summary>
        public CrateContentDescription GetCrateContentDescription()
        {
            CrateContentDescription description = new CrateContentDescription();
            int ascensionLevel = (int)CdGameManager.instance.userData.wallet.GetAmount(CurrencyType.AscensionLevel);
            CdTierRewardData tier = GetTierReward(ascensionLevel);
            if (tier == null)
            {
                return description;
            }

            foreach (BaseItem item in tier.Items)
            {
                CdRandomCardItem randomCardItem = item as CdRandomCardItem;
                if (randomCardItem != null)
                {
                    description.cardsAmount = string.Format("{0}-{1}", randomCardItem.QuantityMin, randomCardItem.QuantityMax);
                    description.minEpic = "x" + randomCardItem.GetGuaranteedDisctinctCardCount(Rarety.Epic) * randomCardItem.GetMinimumCardCopyCount(Rarety.Epic);
                    description.minRare = "x" + randomCardItem.GetGuaranteedDisctinctCardCount(Rarety.Rare) * randomCardItem.GetMinimumCardCopyCount(Rarety.Rare);
                }
                else
                {
                    CdCurrencyItem currencyItem = item as CdCurrencyItem;
                    if (currencyItem != null && currencyItem.CurrencyType == CurrencyType.Soft)
                    {
                        description.guanoAmount = string.Format("{0}-{1}", currencyItem.QuantityMin, currencyItem.QuantityMax);
                    }
                }
            }
            return description;
        }

        #endregion
    }
}
