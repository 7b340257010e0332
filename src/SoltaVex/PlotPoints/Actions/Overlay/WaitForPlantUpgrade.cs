/*
 * Waits, with taps ignored, until the plant in a chosen deck slot is upgraded. Perform subscribes
 * to the controller's upgrade event and polls a flag. The listener restores taps, sets the flag
 * and unsubscribes itself. Stop unsubscribes through the controller now in that slot and sets the
 * flag.
 */
using System.Collections;
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using ElriNix;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	/// <summary>
	/// Waits until the plant upgrade is complete, requires PlantSlot type
	/// </summary>
	[PlotPointListedAction("Overlay Actions/Wait For Plant Upgrade")]
	public class WaitForPlantUpgrade : PlotPointAction {
		[SerializeField] [Tooltip("Identify the plant using its slot type")]
		private DeckSlot _plantSlot;

		private bool _actionCompleted;
		private IPlotPointDelegate _plotPoint;

		/// <summary>
		/// The body is empty, so previewing this action has no effect.
		/// </summary>
		public override void PreviewPerform(IPlotPointDelegate plotPoint) { /*Not needed*/
		}

		public override IEnumerator Perform(IPlotPointDelegate plotPoint) {

			PlantController controller = PlantController.GetControllerByDeckSlot(this._plantSlot);

			if (controller == null)
				yield break;

			this._actionCompleted = false;
			this._plotPoint = plotPoint;

			controller.onUpgrade += this.OnPlantUpgradeListener;

			plotPoint.ignoreTaps = true;

			while (!this._actionCompleted) {

				yield return null;
			}
		}

		/// <summary>
		/// Ends the wait without an upgrade; taps are not restored here.
		/// </summary>
		public override void Stop() {
			PlantController controller = PlantController.GetControllerByDeckSlot(this._plantSlot);

			if (controller != null) {
				controller.onUpgrade -= this.OnPlantUpgradeListener;
			}

			_actionCompleted = true;
		}

		private void OnPlantUpgradeListener(PlantController controller, int level) {
			if (this._plotPoint != null)
				this._plotPoint.ignoreTaps = false;

			this._actionCompleted = true;

			// Unsubscribes from the controller that raised the event, so one upgrade ends one run.
			controller.onUpgrade -= this.OnPlantUpgradeListener;
		}
	}
}
