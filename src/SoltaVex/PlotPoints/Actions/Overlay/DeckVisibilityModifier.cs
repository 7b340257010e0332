/*
 * Plot-point action that shows or hides the card in one deck slot on the strains screen, then
 * completes immediately.
 */
using ElriNix;
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using System.Collections;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Display/DeckVisibilityModifier")]
    public class DeckVisibilityModifier : PlotPointAction
    {
        [SerializeField]
        [Tooltip("Identify the slot")]
        private DeckSlot _plantSlot;

        [SerializeField]
        public bool _visibility;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            // Requires the strains screen to be a CardScreenController, since a failed as-cast
            // yields null.
            CardScreenController controller = ScreenManager.instance.strainsScreen as CardScreenController;
            controller.ModifyDeckCardVisibility(_plantSlot, _visibility);
            yield break;
        }
    }
}
