using System;
using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// A critter: its prefab is "Prefabs/Critters/" + name, it pays the deck's EPS for payoutSeconds,
    /// and its odds of showing up grow with the player's level.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Critter")]
    public class CritterData : ScriptableObject
    {
        /// <summary>
        /// The critter's weight from a player level on.
        /// </summary>
        [Serializable]
        public class LevelOdds
        {
            public int level;
            public int weight;
        }

        #region Fields

        [SerializeField]
        private float _payoutSeconds;

        /// <summary>
        /// Sorted by ascending level: the last entry at or below the player's level applies.
        /// </summary>
        [SerializeField]
        private LevelOdds[] _levelOdds = new LevelOdds[0];

        #endregion

        #region Accessors

        public float payoutSeconds { get { return _payoutSeconds; } }
        public LevelOdds[] levelOdds { get { return _levelOdds; } }

        #endregion
    }
}
