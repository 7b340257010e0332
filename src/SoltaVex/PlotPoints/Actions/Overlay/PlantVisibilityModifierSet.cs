/*
 * A group action that holds one PlantVisibilityModifier per deck slot and exposes them to the
 * sequence as its sub-actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SoltaVex.PlotPoints.Attributes;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Plants Screen/Plant Display Modifier Set")]
    public class PlantVisibilityModifierSet : PlotPointGroupAction
    {
        [SerializeField]
        private List<PlantVisibilityModifier> _plantVisibilityModifiers = new List<PlantVisibilityModifier>();

        public override IEnumerable<PlotPointAction> subActions { get { return _plantVisibilityModifiers.Cast<PlotPointAction>(); } }

        /// <summary>
        /// Creates a child for every DeckSlot value, and each child starts visible. The number of
        /// children follows the enum: an enum with four slots gives four children. New entries are
        /// appended to whatever the list already holds.
        /// </summary>
        protected override void InitializeSubActions(PlotPointSequenceData owningData)
        {
            foreach (QuestForBuds.DeckSlot slot in Enum.GetValues(typeof(QuestForBuds.DeckSlot)))
            {
                PlantVisibilityModifier child = PlotPointAction.Create(typeof(PlantVisibilityModifier), owningData) as PlantVisibilityModifier;
                child._slot = slot;
                child._visibility = true;
                _plantVisibilityModifiers.Add(child);
            }
        }

        /// <summary>
        /// Empty override; the base OnDestroy is not called.
        /// </summary>
        protected override void OnDestroy()
        {
        }
    }
}
