/*
 * Ignores taps while the screen manager reports a transition in progress, polling once per frame;
 * with no transition running, taps are restored without yielding a frame.
 */
using System.Collections;
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using ElriNix;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	/// <summary>
	/// Waits until the screen transition is completed
	/// </summary>
	[PlotPointListedAction("Overlay Actions/Wait For Screen Transition")]
	public class WaitForScreenTransition : PlotPointAction {

		public override IEnumerator Perform(IPlotPointDelegate plotPoint) {

			plotPoint.ignoreTaps = true;

			while (EtSingletonComponent<ScreenManager>.instance.inTransition) {
				yield return null;
			}

			plotPoint.ignoreTaps = false;
		}
	}
}
