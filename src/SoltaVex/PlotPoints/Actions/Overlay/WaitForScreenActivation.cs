/*
 * Ignores taps until the screen manager's current screen equals the configured screen, checking
 * once per frame; if that screen is already current, no frame is yielded.
 */
using System.Collections;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	[PlotPointListedAction("Overlay Actions/Wait For Screen Activation")]
	public class WaitForScreenActivation : PlotPointAction {
		[SerializeField] private ScreenID _screenId;

		public override IEnumerator Perform(IPlotPointDelegate plotPoint) {
			plotPoint.ignoreTaps = true;

			while (EtSingletonComponent<ScreenManager>.instance.currentScreenID != this._screenId) {
				yield return null;
			}

			plotPoint.ignoreTaps = false;
		}
	}
}
