/*
 * Plays another plot point sequence through PlotPointDialog, as an overlay or as a normal
 * sequence. The calling sequence waits until that sequence finishes, and taps on the caller are
 * ignored meanwhile.
 */
using System.Collections;
using SoltaVex.PlotPoints.Attributes;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    /// <summary>
    /// Plays the specified plot point
    /// </summary>
	[PlotPointListedAction("Overlay Actions/PlayPlotPoint")]
	public class PlayPlotPoint : PlotPointAction
	{
	    [SerializeField, TooltipAttribute("The Plot Point Sequence to play")] private PlotPointSequenceData _plotPoint;
	    [SerializeField, TooltipAttribute("Is the Plot Point Sequence an overlay?")] private bool _isOverlay;
	    /// <summary>
	    /// Set true by the dialog's completion callback or by Stop; Perform yields one frame at a
	    /// time until then.
	    /// </summary>
	    private bool _complete;

	    public PlayPlotPoint()
	    {}

        /// <summary>Plays the sequence and waits until it has completed</summary>
	    public override IEnumerator Perform(IPlotPointDelegate plotPoint)
	    {
            _complete = false;
		    // The branches differ only in which PlotPointDialog method starts the sequence.
		    if (_isOverlay)
		    {
                plotPoint.ignoreTaps = true;
			    PlotPointDialog.ShowOverlaySequence(_plotPoint, () => 
                { 
                    plotPoint.ignoreTaps = false;
                    _complete = true;
                });
		    }
		    else
		    {
                plotPoint.ignoreTaps = true;
                PlotPointDialog.ShowPlotPointSequence(_plotPoint, () =>
                {
                    plotPoint.ignoreTaps = false;
                    _complete = true;
                });
		    }

            while (!_complete) yield return null;
	    }

        public override void Stop()
        {
            _complete = true;
        }
	}
}
