/*
 * A plot point action that turns one toolbar screen button's interactivity on or off through the
 * ToolbarView singleton.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class NavigationButtonInteractivityModifier : PlotPointAction
    {
        [UnityEngine.SerializeField]
        public ScreenID _screen;

        [UnityEngine.SerializeField]
        public bool _interactivity;
        
        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            // Applies the change at once, and the enumerator ends without yielding a frame.
            EtSingletonComponent<QuestForBuds.ToolbarView>.instance.ModifyButtonInteractivity(_screen, _interactivity);
            yield break;
        }
    }
}
