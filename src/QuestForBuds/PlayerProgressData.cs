using ElriNix.CSV;
using UnityEngine;

namespace QuestForBuds
{
    [CreateAssetMenu(menuName = "Data/Player Progression")]
    public class PlayerProgressData : ScriptableObject
    {
        [SerializeField]
        [EtCSVIgnore]
        private int[] _levelUpExperienceRequired;

        /// <summary>
        /// Entries in the array are per level-up starting at level 2, so level N reads index N-2.
        /// Level 1 and levels above the array length plus one return -1.
        /// </summary>
        public int GetExperienceRequired( int level )
        {
            if ( level > 1 && level <= _levelUpExperienceRequired.Length + 1 )
            {
                return _levelUpExperienceRequired[ level - 2 ];
            }

            return -1;
        }

        /// <summary>
        /// Accumulates per-level costs until the running total exceeds xp. With costs {100, 200},
        /// 150 xp gives level 2 and 300 xp gives level 3. Zero or negative xp, or an empty table,
        /// gives level 1.
        /// </summary>
        public int GetLevelFromExperience( int xp )
        {
            if ( xp > 0 && _levelUpExperienceRequired.Length > 0 )
            {
                int totalXpNeeded = 0;
                int level = 0;

                for ( ; level < _levelUpExperienceRequired.Length; ++level )
                {
                    totalXpNeeded += _levelUpExperienceRequired[ level ];

                    if ( totalXpNeeded > xp )
                    {
                        break;
                    }
                }

                // If xp covers every entry the loop ends at Length, so the result is capped at
                // Length + 1.
                return level + 1;
            }

            return 1;
        }
    }
}
