/*
 * Group action holding one HUD interactivity modifier per HUD item, letting a single plot point
 * set input for the whole top HUD.
 */
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Top HUD/Hud Interactivity Modifier Set")]
    public class HudInteractivityModifierSet : PlotPointGroupAction
    {
        [SerializeField]
        private List<HudInteractivityModifier> _hudInteractivityModifiers = new List<HudInteractivityModifier>();

        public override IEnumerable<PlotPointAction> subActions
        {
            get { return _hudInteractivityModifiers.Cast<PlotPointAction>(); }
        }

        protected override void InitializeSubActions(PlotPointSequenceData owningData)
        {
            // Each HudItem member gets its own modifier, all starting interactive; a three-member
            // enum yields three interactive modifiers.
            foreach (HudItem item in Enum.GetValues(typeof(HudItem)))
            {
                HudInteractivityModifier modifier = Create(typeof(HudInteractivityModifier), owningData) as HudInteractivityModifier;
                modifier._hudItem = item;
                modifier._interactivity = true;
                _hudInteractivityModifiers.Add(modifier);
            }
        }

        /// <summary>
        /// Empty override with no base call, so no base OnDestroy logic runs.
        /// </summary>
        protected override void OnDestroy()
        {
        }
    }
}
