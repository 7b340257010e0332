using System.Collections.Generic;
using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// A character's contraption: what it takes (cards and currencies), what it gives, and how many
    /// minutes it cools down after a use (0 for none).
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Contraption")]
    public class ContraptionData : ScriptableObject
    {
        #region Fields

        [SerializeField]
        private string _title;

        [SerializeField]
        private string _description;

        [SerializeField]
        private string _bubbleText;

        [SerializeField]
        private List<ContraptionBaseInputData> _inputItems = new List<ContraptionBaseInputData>();

        [SerializeField]
        private List<BaseItem> _outputItems = new List<BaseItem>();

        [SerializeField]
        private int _frequencyOfUseInMinutes;

        #endregion

        #region Accessors

        public string title { get { return _title; } }
        public string description { get { return _description; } }
        public string bubbleText { get { return _bubbleText; } }
        public List<ContraptionBaseInputData> inputItems { get { return _inputItems; } }
        public List<BaseItem> outputItems { get { return _outputItems; } }
        public int frequencyOfUseInMinutes { get { return _frequencyOfUseInMinutes; } }

        #endregion
    }
}
