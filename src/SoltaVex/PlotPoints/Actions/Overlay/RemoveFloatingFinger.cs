/*
 * A plot point action that asks PlotPointDialog to remove the floating finger and finishes on its
 * first step without waiting a frame.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Floating Finger/Remove Floating Finger")]
    public class RemoveFloatingFinger : PlotPointAction
    {
        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            PlotPointDialog.RemoveFloatingFinger();
            yield break;
        }
    }
}
