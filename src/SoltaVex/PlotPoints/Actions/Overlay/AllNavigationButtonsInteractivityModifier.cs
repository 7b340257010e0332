/*
 * Plot-point action that sets whether every toolbar button is interactive from the serialized
 * flag, completing immediately without waiting a frame.
 */
using ElriNix;
using QuestForBuds;
using System.Collections;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class AllNavigationButtonsInteractivityModifier : PlotPointAction
    {
        [SerializeField] public bool _interactivity;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            ToolbarView.instance.ModifyAllButtonsInteractivity(_interactivity);
            yield break;
        }
    }
}
