/*
 * A plot point action that tells the plants screen to suspend its regular ascension workflow, then
 * yields one frame; ResumeRegularAscensionWorkflow calls the matching resume method.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Suspend Ascension Workflow")]
    public class SuspendRegularAscensionWorkflow : PlotPointAction
    {
        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            ScreenManager.instance.plantsScreen.SuspendRegularAscensionWorkflow();
            yield return null;
        }
    }
}
