/*
 * Holds inspector-edited starting values for a new user: player and ascension levels and three
 * currency amounts, each defaulting to 1, plus the tutorial plot-point sequences. It also owns the
 * gem-restore table, which is built from the _gemsToRestore text asset on first request and then
 * reused.
 */
using UnityEngine;
using SoltaVex.PlotPoints;

namespace QuestForBuds
{
    [CreateAssetMenu( menuName = "Initial User Data" )]
    public class InitialUserData : ScriptableObject
    {
        [SerializeField]
        private int      _startPlayerLevel     = 1;

        [SerializeField]
        private int      _startAscensionLevel  = 1;

        [SerializeField]
        private int      _startGameCurrency    = 1;

        [SerializeField]
        private int      _startSoftCurrency    = 1;

        [SerializeField]
        private int      _startPremiumCurrency = 1;

        [SerializeField]
        private PlotPointSequenceData[] _tutorialSequences;
        public PlotPointSequenceData[] TutorialSequences { get { return _tutorialSequences; } }

        [SerializeField]
        private TextAsset   _gemsToRestore;
        /// <summary>
        /// Not serialized, so the loaded table lives only in memory and is built again on first
        /// access after the asset is reloaded.
        /// </summary>
        private GemsForPayingUsersAfterReset _restoreGemsManager;

        public int StartPlayerLevel { get { return _startPlayerLevel; } }
        public int StartAscensionLevel { get { return _startAscensionLevel; } }
        public int StartGameCurrency { get { return _startGameCurrency; } }
        public int StartSoftCurrency { get { return _startSoftCurrency; } }
        public int StartPremiumCurrency { get { return _startPremiumCurrency; } }

        public GemsForPayingUsersAfterReset restoreGemsManager
        {
            get
            {
                // Stays null while no text asset is assigned, and callers then get null.
                if( _restoreGemsManager == null && _gemsToRestore != null )
                {
                    _restoreGemsManager = new GemsForPayingUsersAfterReset();
                    _restoreGemsManager.LoadData( _gemsToRestore );
                }

                return _restoreGemsManager;
            }
        }
    }
}
