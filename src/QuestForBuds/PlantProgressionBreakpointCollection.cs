/*
 * Holds serialized plant-progression tables: threshold-to-crate breakpoints, player-level reward
 * multipliers, a breakpoint seconds value and plant-level grow-duration multipliers. The two
 * lookup methods read different tables under different rules: the reward lookup takes the first
 * match, while the grow-duration lookup multiplies every match together.
 */
using UnityEngine;
using System;


namespace QuestForBuds
{
    [Serializable]
    public class PlantProgressionBreakpointData
    {
        [SerializeField]
        private int _threshold;
        public int Threshold { get { return _threshold; } }

        [SerializeField]
        private CdCrateData _crate;
        public CdCrateData Crate { get { return _crate; } }
    }


    [CreateAssetMenu( menuName = "Data/Plant Progression Breakpoint Collection" )]
    public class PlantProgressionBreakpointCollection : ScriptableObject
    {
        [SerializeField]
        private PlantProgressionBreakpointData[]    _breakpointData;
        public PlantProgressionBreakpointData[] Breakpoint { get { return _breakpointData; } }

        [Serializable]
        private class GroupBreakpointData
        {
            [SerializeField]
            private int _thresholdPlayerLevel;
            public int threshholdPlayerLevel { get{ return _thresholdPlayerLevel; } }

            [SerializeField]
            private float _multiplier = 1f;
            public float multiplier { get{ return _multiplier; } }
        }
        [SerializeField, Header("Baggie Reward Multipliers")]
        private GroupBreakpointData[]      _groupBreakpointData;

        /// <summary>
        /// Returns the multiplier of the first entry, in array order, whose threshold is strictly
        /// below playerLevel, so with thresholds listed highest first the highest one passed wins.
        /// For example, thresholds 20 then 10 with level 15 give the second entry, while level 10
        /// matches neither and yields 1.
        /// </summary>
        public float      GetRewardMultiplier( int playerLevel )
        {
            for( int i = 0; i < _groupBreakpointData.Length; i++ )
            {
                if( playerLevel > _groupBreakpointData[i].threshholdPlayerLevel )
                {
                    return _groupBreakpointData[i].multiplier;
                }
            }
            return 1f;
        }


        [SerializeField]
        private float       _groupBreakpointSeconds = 60.0f;
        public float        groupBreakpointSeconds { get { return _groupBreakpointSeconds; }}

        [Serializable]
        private class GroupBreakpointGrowDurationMultiplerData
        {
            [SerializeField]
            private int _plantLevel;
            public int plantLevel{ get{ return _plantLevel; } }

            [SerializeField]
            private float _multiplier = 1f;
            public float multiplier { get{ return _multiplier; } }
        }
        [SerializeField, Header("Plant Speed Up Multipliers")]
        private GroupBreakpointGrowDurationMultiplerData[]      _groupBreakpointGrowDurationMultiplierData;

        /// <summary>
        /// Multiplies together every entry whose plantLevel is at or below breakpointLevel, so the
        /// effects stack. For example, entries (2, 0.9) and (5, 0.8) give 0.72 at level 5, 0.9 at
        /// level 3 and 1 below level 2.
        /// </summary>
        public float      GetGrowDurationMultiplier( int breakpointLevel )
        {
            float res = 1f;
            for( int i = 0; i < _groupBreakpointGrowDurationMultiplierData.Length; i++ )
            {
                if( breakpointLevel >= _groupBreakpointGrowDurationMultiplierData[i].plantLevel )
                {
                    res *= _groupBreakpointGrowDurationMultiplierData[i].multiplier;
                }
            }
            return res;
        }
    }
}
