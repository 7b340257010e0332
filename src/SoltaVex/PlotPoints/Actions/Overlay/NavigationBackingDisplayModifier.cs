/*
 * Plot-point action that shows or hides the toolbar's backing according to the serialized flag,
 * finishing in the same step.
 */
using ElriNix;
using QuestForBuds;
using System.Collections;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class NavigationBackingDisplayModifier : PlotPointAction
    {
        [SerializeField]
        public bool _visibility;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            ToolbarView.instance.ModifyBackingVisibility(_visibility);
            yield break;
        }
    }
}
