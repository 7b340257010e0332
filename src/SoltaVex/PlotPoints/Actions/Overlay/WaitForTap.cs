using System.Collections;
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	/// <summary>
	/// Waits until the player taps the screen
	/// </summary>
	[PlotPointListedAction("Overlay Actions/Wait Tap")]
	public class WaitForTap : PlotPointAction {
		public override IEnumerator Perform( IPlotPointDelegate plotPoint ) {
			// Waiting is delegated entirely to the plot point; taps are not blocked.
			yield return plotPoint.WaitForInput();
		}
	}
}
