using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// A card type's upgrade table: one CdCardUpgradeData per rarity, indexed by (int)Rarety, whose
    /// row i holds what it takes to leave level i.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Card Upgrades By Rarety")]
    public class CdRaretyCardUpgradeData : ScriptableObject
    {
        #region Fields

        [SerializeField]
        private CdCardUpgradeData[] _raretyUpgrades = new CdCardUpgradeData[0];

        #endregion

        #region Methods

        /// <summary>
        /// The requirements to upgrade a card of this rarity from the given level; null past the
        /// table, which is what caps the level.
        /// </summary>
        public CdCardUpgradeStatData GetStats(Rarety rarety, int level)
        {
            int raretyIndex = (int)rarety;
            if (raretyIndex < 0 || raretyIndex >= _raretyUpgrades.Length || _raretyUpgrades[raretyIndex] == null)
            {
                return null;
            }
            CdCardUpgradeStatData[] levels = _raretyUpgrades[raretyIndex].Levels;
            if (levels == null || level < 0 || level >= levels.Length)
            {
                return null;
            }
            return levels[level];
        }

        #endregion
    }
}
