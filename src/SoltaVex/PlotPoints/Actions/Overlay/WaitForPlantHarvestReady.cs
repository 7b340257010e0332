/*
 * Waits, with taps ignored, until the plant in a chosen deck slot reports a ready harvest. The
 * handler restores taps, sets the flag that Perform polls each frame, and unsubscribes from the
 * controller that raised the event; the amount it receives is not used.
 */
using System.Collections;
using ElriNix;
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	[PlotPointListedAction("Overlay Actions/Wait For Plant Harvest Ready")]
	public class WaitForPlantHarvestReady : PlotPointAction {
		[SerializeField] [Tooltip("Identify the plant using its slot type")]
		private DeckSlot _plantSlot;

		private bool _completed;
		private IPlotPointDelegate _plotPoint;

		public override IEnumerator Perform(IPlotPointDelegate plotPoint) {

			PlantController plantController = PlantController.GetControllerByDeckSlot(this._plantSlot);

			// With no controller for the slot, the action ends at once and taps are left as they
			// were.
			if (plantController == null)
				yield break;

			_completed = false;
			_plotPoint = plotPoint;

			plantController.onHarvestReady += this.OnHarvestReady;

			_plotPoint.ignoreTaps = true;

			while (!this._completed) {

				yield return null;
			}

		}

		private void OnHarvestReady(PlantController controller, float amount) {

			if (this._plotPoint != null)
				this._plotPoint.ignoreTaps = false;

			this._completed = true;

			controller.onHarvestReady -= this.OnHarvestReady;
		}
	}
}
