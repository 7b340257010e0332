using System.Collections;
using SoltaVex.PlotPoints.Attributes;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	/// <summary>
	/// Waits for a certain amount of seconds. Ingores taps while waiting
	/// </summary>
	[PlotPointListedAction("Overlay Actions/Wait Timer")]
	public class WaitTimer : PlotPointAction {
		[SerializeField] private float _duration;
		public override IEnumerator Perform( IPlotPointDelegate plotPoint ) {

			// A zero or negative duration skips the step without blocking taps.
			if (_duration <= 0f)
				yield break;

			plotPoint.ignoreTaps = true;

			// Real time runs on when timeScale is 0. Example: start 12.0 with duration 3 ends at
			// 15.0.
			float endTime = Time.realtimeSinceStartup + _duration;

			while (Time.realtimeSinceStartup < endTime) {
				yield return null;
			}

			plotPoint.ignoreTaps = false;
			yield break;
		}
	}

}
