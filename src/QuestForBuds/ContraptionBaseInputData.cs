using UnityEngine;

namespace QuestForBuds
{
    /// <summary>
    /// One input of a contraption: how many copies (or how much currency) it takes. Card inputs
    /// each fill one card slot, in list order; currency inputs take none.
    /// </summary>
    public abstract class ContraptionBaseInputData : ScriptableObject
    {
        #region Fields

        [SerializeField]
        private int _requiredAmount = 1;

        #endregion

        #region Accessors

        public int requiredAmount { get { return _requiredAmount; } }

        #endregion
    }
}
