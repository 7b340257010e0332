/*
 * A plot point action that shows or hides the notifications of one toolbar screen button through
 * the ToolbarView singleton.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class NavigationButtonNotificationDisplayModifier : PlotPointAction
    {

        [UnityEngine.SerializeField]
        public ScreenID _screen;

        [UnityEngine.SerializeField]
        public bool _visibility;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            // Ends with yield break, so the enumerator finishes on its first MoveNext.
            EtSingletonComponent<QuestForBuds.ToolbarView>.instance.ModifyNotificationsVisibility(_screen, _visibility);
            yield break;
        }


     
    }
}
