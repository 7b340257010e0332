using System.Collections.Generic;
using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// When critters show up and which ones: the delay before the next one (seconds, its maximum
    /// growing with the critters collected since the last reset), the reset period (minutes), the
    /// critters paying currency and those offering a video ad.
    /// </summary>
    [CreateAssetMenu(menuName = "Settings/Critters")]
    public class CritterSettings : ScriptableObject
    {
        #region Fields

        [SerializeField]
        private float _minAppearTime;

        /// <summary>
        /// Indexed by the critters collected since the last reset; past the end, the last one.
        /// </summary>
        [SerializeField]
        private float[] _maxAppearTimes = new float[0];

        [SerializeField]
        private float _resetTimeInMinutes;

        [SerializeField]
        private int _dontShowVideoAdCritterForCount;

        [SerializeField]
        private CritterData[] _critters = new CritterData[0];

        [SerializeField]
        private CritterData[] _videoAdCritters = new CritterData[0];

        #endregion

        #region Methods

        public float GetMinAppearTime()
        {
            return _minAppearTime;
        }

        public float GetMaxAppearTime(int collectsSinceReset)
        {
            if (_maxAppearTimes.Length == 0)
            {
                return _minAppearTime;
            }
            return _maxAppearTimes[Mathf.Clamp(collectsSinceReset, 0, _maxAppearTimes.Length - 1)];
        }

        public float GetResetTime()
        {
            return _resetTimeInMinutes;
        }

        public int GetDontShowVideoAdCritterForCount()
        {
            return _dontShowVideoAdCritterForCount;
        }

        /// <summary>
        /// Adds the currency critters that can show up at this player level (their first odds entry
        /// is at or below it).
        /// </summary>
        public void GetAvailableCritters(int playerLevel, ref List<CritterData> critters)
        {
            foreach (CritterData critter in _critters)
            {
                if (critter.levelOdds.Length > 0 && critter.levelOdds[0].level <= playerLevel)
                {
                    critters.Add(critter);
                }
            }
        }

        public void GetVideoAdCritters(ref List<CritterData> critters)
        {
            critters.AddRange(_videoAdCritters);
        }

        #endregion
    }
}
