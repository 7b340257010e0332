using System;
using UnityEngine;
using SoltaVex.Core;

namespace QuestForBuds
{
    /// <summary>
    /// All game data by category (a DataCollection each). Some categories hold a single asset (the
    /// names below); card categories and card progressions are named per CardType, in enum order.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Database")]
    public class Database : ScriptableObject
    {
        /// <summary>
        /// Categories by name; a concrete class so that it serializes.
        /// </summary>
        [Serializable]
        public class Categories : SerializableDictionary<string, DataCollection> { }

        #region Fields

        [SerializeField]
        private Categories _data = new Categories();

        [SerializeField]
        private string _breakpointCollection;

        [SerializeField]
        private string _currenciesData;

        [SerializeField]
        private string _levelProgression;

        [SerializeField]
        private string _storeCostData;

        [SerializeField]
        private string _playerProgression;

        [SerializeField]
        private string _cardsProgression;

        /// <summary>
        /// Indexed by (int)CardType: the name of that type's asset in the CardsProgression category.
        /// </summary>
        [SerializeField]
        private string[] _cardsProgressionByType = new string[0];

        /// <summary>
        /// Indexed by (int)CardType: the name of the category holding that type's cards.
        /// </summary>
        [SerializeField]
        private string[] _cardsCategory = new string[0];

        #endregion

        #region Accessors

        public Categories Data
        {
            get { return _data; }
        }

        /// <summary>
        /// A missing category throws KeyNotFoundException; check Data.ContainsKey first.
        /// </summary>
        public DataCollection this[string category]
        {
            get { return _data[category]; }
        }

        public string BreakpointCollection
        {
            get { return _breakpointCollection; }
        }

        public string CurrenciesData
        {
            get { return _currenciesData; }
        }

        public string LevelProgression
        {
            get { return _levelProgression; }
        }

        public string StoreCostData
        {
            get { return _storeCostData; }
        }

        public string PlayerProgression
        {
            get { return _playerProgression; }
        }

        public string CardsProgression
        {
            get { return _cardsProgression; }
        }

        public string[] CardsProgressionByType
        {
            get { return _cardsProgressionByType; }
        }

        public string[] CardsCategory
        {
            get { return _cardsCategory; }
        }

        #endregion
    }
}
