/*
 * Asset describing one scripted scene: its title and description, the flags PlotPointDialog reads
 * for saving and ascension interrupts, and the ordered actions it performs.
 */
using System.Collections.Generic;
using System.Linq;
using SoltaVex.PlotPoints.Actions;
using UnityEngine;

namespace SoltaVex.PlotPoints
{
    [CreateAssetMenu]
    public class PlotPointSequenceData : ScriptableObject
    {
        [SerializeField]
        private string _title;
        [SerializeField]
        private string _description;
        [SerializeField]
        private bool _suspendUserDataSave;
        [SerializeField]
        private bool _interruptOnAscension;
        [SerializeField]
        private List<PlotPointAction> _actions;
        [SerializeField]
        private bool _blockBudHarvestingEffect = true;

        public string title { get { return _title; } }
        public string description { get { return _description; } }
        public bool suspendUserDataSave { get { return _suspendUserDataSave; } }
        public bool blockBudHarvestingEffect { get { return _blockBudHarvestingEffect; } }
        public bool interruptOnAscension { get { return _interruptOnAscension; } }
        /// <summary>
        /// actions is typed for iteration only, while actionsList hands out the list itself.
        /// Changes made through actionsList alter the actions that a later run performs.
        /// </summary>
        public IEnumerable<PlotPointAction> actions { get { return _actions.AsEnumerable(); } }
        public List<PlotPointAction> actionsList { get { return _actions; } }
    }
}
