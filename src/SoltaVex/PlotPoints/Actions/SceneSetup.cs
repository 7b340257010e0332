/*
 * Group action whose children are a SetTemplate built during initialization, followed by every
 * SetUpSlot in list order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SoltaVex.PlotPoints.Attributes;
using UnityEngine;
using SoltaVex.PlotPoints;


namespace SoltaVex.PlotPoints.Actions
{
	[PlotPointListedAction]
	public class SceneSetup : PlotPointGroupAction
	{
	    [SerializeField]
	    private SetTemplate _setTemplate;

	    [SerializeField]
	    private List<SetUpSlot> _slotSetup = new List<SetUpSlot>();

		public SceneSetup()
		{}

        /// <summary>
        /// Enumerable.Repeat with count 1 makes a one-item sequence, so the template always comes
        /// first.
        /// </summary>
        public override IEnumerable<PlotPointAction> subActions { get { return Enumerable.Repeat<PlotPointAction>(_setTemplate, 1).Concat(_slotSetup.Cast<PlotPointAction>()); } }

        protected override void InitializeSubActions(PlotPointSequenceData owningData)
        {
            // Runs from the sealed Initialize, so each Create of a SceneSetup gives it a fresh
            // template action.
            _setTemplate = PlotPointAction.Create(typeof(SetTemplate), owningData) as SetTemplate;
        }

        protected override void OnDestroy()
        {}
	}
}
