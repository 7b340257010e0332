using System.Collections;
using ElriNix;
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	/// <summary>
	/// Waits until we collect our harvest. Requires player to have player to be on
	/// the plants screen ( or to be on it in the same time the harvest is collected )
	/// </summary>
	[PlotPointListedAction("Overlay Actions/Wait For Plant Harvest Collected")]
	public class WaitForPlantHarvestCollected : PlotPointAction {
		[SerializeField] [Tooltip("Identify the plant using its slot type")]
		private DeckSlot _plantSlot;

		private bool _completed;
		private IPlotPointDelegate _plotPoint;

		/// <summary>
		/// Returns without blocking taps when the slot has no controller; otherwise only this
		/// plant's harvest counts.
		/// </summary>
		public override IEnumerator Perform(IPlotPointDelegate plotPoint) {

			PlantController plantController = PlantController.GetControllerByDeckSlot(this._plantSlot);

			if (plantController == null)
				yield break;

			_completed = false;
			_plotPoint = plotPoint;

			plantController.onHarvestCollected += this.OnHarvestCollected;

			_plotPoint.ignoreTaps = true;

			while (!this._completed) {
				yield return null;
			}
		}


		/// <summary>
		/// Unsubscribes through the controller that raised the event, so it fires only once.
		/// </summary>
		private void OnHarvestCollected(PlantController controller) {

			if (this._plotPoint != null)
				this._plotPoint.ignoreTaps = false;

			this._completed = true;

			controller.onHarvestCollected -= this.OnHarvestCollected;
		}
	}
}
