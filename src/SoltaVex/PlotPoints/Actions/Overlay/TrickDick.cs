/*
 * A plot point action that calls TrickDick on the current user data and then yields one frame; it
 * takes no settings.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Trick Dick")]
    public class TrickDick : PlotPointAction
    {
        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            CdGameManager.instance.userData.TrickDick();
            yield return null;
        }
    }
}
