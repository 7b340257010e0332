/*
 * Plot-point action that, when performed, sets the notification visibility of every toolbar button
 * to the serialized flag and completes in the same step.
 */
using ElriNix;
using QuestForBuds;
using System.Collections;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class AllNavigationButtonNotificationsDisplayModifier : PlotPointAction
    {
        [SerializeField]
        public bool _visibility;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            ToolbarView.instance.ModifyAllButtonNotificationsVisibility(_visibility);
            yield break;
        }
    }
}
