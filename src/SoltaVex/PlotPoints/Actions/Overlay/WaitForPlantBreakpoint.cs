/*
 * Waits, with taps ignored, until the plant in a chosen deck slot reaches a breakpoint. Perform
 * subscribes to the breakpoint event on that plant's data and polls a flag. The handler restores
 * taps, sets the flag and unsubscribes, while Stop only sets the flag.
 */
using System.Collections;
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	/// <summary>
	/// Waits until the plant reaches a breakpoint, requires PlantSlot type
	/// </summary>
	[PlotPointListedAction("Overlay Actions/Wait For Plant Breakpoint")]
	public class WaitForPlantBreakpoint : PlotPointAction {
		[SerializeField] [Tooltip("Identify the plant using its slot type")]
		private DeckSlot _plantSlot;

		private bool _completed;
		private IPlotPointDelegate _plotPoint;

		public override IEnumerator Perform(IPlotPointDelegate plotPoint) {

			var plantController = PlantController.GetControllerByDeckSlot(this._plantSlot);

			// With no controller for the slot, the action ends at once and taps are left
			// untouched.
			if (plantController == null)
				yield break;

			_completed = false;
			_plotPoint = plotPoint;

			plantController.plantData.onBreakpointReached += OnPlantBreakpointReachedHandler;

			_plotPoint.ignoreTaps = true;
			while (!this._completed) {
				yield return null;
			}
		}

		public override void Stop() {
			_completed = true;
		}

		private void OnPlantBreakpointReachedHandler( PlantData plantData, int level ) {
			if (this._plotPoint != null)
				this._plotPoint.ignoreTaps = false;

			this._completed = true;

			// The controller is looked up by slot again here, so the handler is removed from the
			// data of whatever plant holds the slot now.
			PlantController controller = PlantController.GetControllerByDeckSlot(_plantSlot);

			if (controller != null)
				controller.plantData.onBreakpointReached -= OnPlantBreakpointReachedHandler;
		}
	}
}
