/*
 * A plot point action that tells the plants screen to resume its regular ascension workflow, the
 * counterpart of SuspendRegularAscensionWorkflow, then yields one frame.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Resume Ascension Workflow")]
    public class ResumeRegularAscensionWorkflow : PlotPointAction
    {
        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            ScreenManager.instance.plantsScreen.ResumeRegularAscensionWorkflow();
            yield return null;
        }


    }
}
