using System;
using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// The crate goals of one ascension level: invested-cash thresholds, in rising order, that earn
    /// the wooden (0), silver (1) and gold (2) crates. The current goal is read against the player's
    /// invested cash.
    /// </summary>
    [Serializable]
    public class CrateGoalData
    {
        #region Fields

        [SerializeField]
        private float[] _goals = new float[0];

        [SerializeField]
        private float _ascensionCrateMultiplicativeDiscount = 1f;

        #endregion

        #region Accessors

        public int NbGoals
        {
            get { return _goals.Length; }
        }

        /// <summary>
        /// The first goal the invested cash has not reached yet; null once every goal is reached.
        /// </summary>
        public int? currentGoalIndex
        {
            get
            {
                float investedCash = CdGameManager.Instance.userData.wallet.GetAmount(CurrencyType.InvestedCash);
                for (int i = 0; i < _goals.Length; i++)
                {
                    if (investedCash < _goals[i])
                    {
                        return i;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// True while the last goal is the one being worked towards.
        /// </summary>
        public bool isCurrentGoalFinal
        {
            get { return currentGoalIndex == NbGoals - 1; }
        }

        public bool firstGoalAchieved
        {
            get { return currentGoalIndex != 0; }
        }

        #endregion

        #region Methods

        public float GetGoal(int index)
        {
            return _goals[index];
        }

        /// <summary>
        /// The factor applied to an ascension crate's gem price at this level.
        /// </summary>
        public float GetAscensionCrateMultiplicativeDiscount()
        {
            return _ascensionCrateMultiplicativeDiscount;
        }

        #endregion
    }
}
