/*
 * Plot-point action that passes its serialized task text to the plot-point delegate to display and
 * finishes in the same step.
 */
using System.Collections;
using SoltaVex.PlotPoints.Attributes;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Display/DisplayTask")]
    public class DisplayTask : PlotPointAction
    {
        [SerializeField]
        public string _taskText;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            plotPoint.SetTaskText(_taskText);
            yield break;
        }
    }
}
