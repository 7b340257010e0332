/*
 * Plot-point action that shows or hides the toolbar button for one screen, chosen by the
 * serialized ScreenID, and completes in the same step.
 */
using ElriNix;
using QuestForBuds;
using System.Collections;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class NavigationButtonDisplayModifier : PlotPointAction
    {
        [SerializeField]
        public ScreenID _screen;
        [SerializeField]
        public bool _visibility;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            ToolbarView.instance.ModifyButtonVisibility(_screen, _visibility);
            yield break;
        }
    }
}
