/*
 * Waits for the plant in a chosen deck slot to reach a breakpoint, and then for the Plants screen
 * to be current. The breakpoint handler sets the completion flag and unsubscribes itself. Perform
 * then polls the screen and clears the tap block once the Plants screen shows.
 */
using System.Collections;
using ElriNix;
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	/// <summary>
	/// Waits until the plant reaches a breakpoint and the player is on
	/// the plants screen
	/// </summary>
	[PlotPointListedAction("Overlay Actions/Wait For Plant Breakpoint Reward Collected")]
	public class WaitForPlantBreakpointRewardCollected : PlotPointAction {
		[SerializeField] [Tooltip("Identify the plant using its slot type")]
		private DeckSlot _plantSlot;

		private bool _completed;
		private IPlotPointDelegate _plotPoint;

		public override IEnumerator Perform(IPlotPointDelegate plotPoint) {

			var plantController = PlantController.GetControllerByDeckSlot(this._plantSlot);

			if (plantController == null)
				yield break;

			_completed = false;
			_plotPoint = plotPoint;

			// Only one breakpoint is needed, because the handler removes this subscription the
			// first time it runs.
			plantController.plantData.onBreakpointReached += this.OnPlantBreakpointReachedHandler;

			plotPoint.ignoreTaps = true;
			while (!this._completed) {
				yield return null;
			}

			// This check runs only after the breakpoint, so being on the Plants screen earlier
			// doesn't end the action.
			while (EtSingletonComponent<ScreenManager>.instance.currentScreenID != ScreenID.Plants) {
				yield return null;
			}

			_plotPoint.ignoreTaps = false;
		}

		private void OnPlantBreakpointReachedHandler( PlantData plantData, int level ) {
			// Taps are restored here already, so the screen wait that follows runs with taps
			// accepted.
			if (this._plotPoint != null)
				this._plotPoint.ignoreTaps = false;

			this._completed = true;

			PlantController controller = PlantController.GetControllerByDeckSlot(_plantSlot);

			if (controller != null)
				controller.plantData.onBreakpointReached -= OnPlantBreakpointReachedHandler;
		}
	}
}
