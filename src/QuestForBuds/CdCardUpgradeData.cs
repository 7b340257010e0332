/*
 * Serializable upgrade table for cards: CdCardUpgradeData wraps an array of CdCardUpgradeStatData
 * entries. Each entry gives a card count, a cost and an XP reward, all set in the Inspector and
 * read through getters.
 */
using UnityEngine;

namespace QuestForBuds
{
    [System.Serializable]
    public class CdCardUpgradeData
    {
        #region Fields

        [SerializeField]
        private CdCardUpgradeStatData[] _levels = null;

        #endregion

        #region Accessors

        public CdCardUpgradeStatData[] Levels
        {
            get { return _levels; }
        }

        #endregion
    }

    [System.Serializable]
    public class CdCardUpgradeStatData
    {
        #region Fields

        /// <summary>
        /// Every stat defaults to zero, so an entry left unset costs nothing and gives no XP.
        /// </summary>
        [SerializeField]
        private int _nbCards = 0;

        [SerializeField]
        private int _cost = 0;

        [SerializeField]
        private float _xpReward = 0.0f;

        #endregion

        #region Accessors

        public int NbCards
        {
            get { return _nbCards; }
        }

        public int Cost
        {
            get { return _cost; }
        }

        public float XpReward
        {
            get { return _xpReward; }
        }

        #endregion
    }

}
