/*
 * Holds level thresholds, each paired with a multiplier, and finds the entry that applies to a
 * given level.
 */
using UnityEngine;
using System;


namespace QuestForBuds
{
	[Serializable]
	public class LevelMultiplier
	{
		[SerializeField]
		private int 	_level;
		public int 		level { get { return _level; } }

		[SerializeField]
		private float 	_multiplier = 1f;
		public float 	multiplier { get { return _multiplier; } }
	}

	[CreateAssetMenu( menuName = "Quest For Buds/Level-based Multipliers For Currency Items" )]
	public class LevelBasedMultiplierForCurrencyItems : ScriptableObject 
	{
		[SerializeField, HideInInspector]
		private LevelMultiplier[]           _levels;

        /// <summary>
        /// Scans from the end and returns the last entry whose level is at or below pLevel. For
        /// example, levels 1, 10, 20 with pLevel 15 return the 10 entry. Returns null when pLevel
        /// is below every threshold.
        /// </summary>
        public LevelMultiplier  GetMultiplierByLevel( int pLevel )
        {
            for( int i = _levels.Length - 1; i >= 0; i-- )
            {
                if( pLevel >= _levels[i].level )
                {
                    return _levels[i];
                }
            }
            return null;
        }
	}
}
