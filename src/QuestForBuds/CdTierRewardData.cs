using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// What a crate holds from one ascension level on (until the next tier's level).
    /// </summary>
    [Serializable]
    public class CdTierRewardData
    {
        #region Fields

        [SerializeField]
        private int _minAscensionLevel = 1;

        [SerializeField]
        private List<BaseItem> _items = new List<BaseItem>();

        #endregion

        #region Accessors

        public int MinAscensionLevel
        {
            get { return _minAscensionLevel; }
        }

        public List<BaseItem> Items
        {
            get { return _items; }
        }

        #endregion
    }
}
