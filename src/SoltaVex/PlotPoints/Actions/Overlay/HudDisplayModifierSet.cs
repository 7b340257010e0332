/*
 * Group action whose sub-actions are HUD display modifiers, one per HUD item, so a single plot
 * point can set the visibility of every top-HUD item.
 */
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Top HUD/Hud Display Modifier Set")]
    public class HudDisplayModifierSet : PlotPointGroupAction
    {
        [SerializeField]
        private List<HudDisplayModifier> _hudDisplayModifiers = new List<HudDisplayModifier>();

        public override IEnumerable<PlotPointAction> subActions
        {
            get { return _hudDisplayModifiers.Cast<PlotPointAction>(); }
        }

        protected override void InitializeSubActions(PlotPointSequenceData owningData)
        {
            // Seeding builds one modifier for each HudItem member, all defaulting to visible; a
            // three-member enum yields three visible modifiers.
            foreach (HudItem item in Enum.GetValues(typeof(HudItem)))
            {
                HudDisplayModifier modifier = Create(typeof(HudDisplayModifier), owningData) as HudDisplayModifier;
                modifier._hudItem = item;
                modifier._visibility = true;
                _hudDisplayModifiers.Add(modifier);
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
