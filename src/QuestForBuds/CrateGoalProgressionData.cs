using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// The crate goals per ascension level: entry 0 is level 1; levels past the table use the last
    /// entry.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Crate Goal Progression")]
    public class CrateGoalProgressionData : ScriptableObject
    {
        #region Fields

        [SerializeField]
        private CrateGoalData[] _crateGoalsByLevel = new CrateGoalData[0];

        #endregion

        #region Methods

        public CrateGoalData GetCrateGoalByLevel(int ascensionLevel)
        {
            if (_crateGoalsByLevel.Length == 0)
            {
                return null;
            }
            return _crateGoalsByLevel[Mathf.Clamp(ascensionLevel - 1, 0, _crateGoalsByLevel.Length - 1)];
        }

        #endregion
    }
}
