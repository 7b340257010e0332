using System.Collections;
using ElriNix;
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
	/// <summary>
	/// Waits until player is collecting his harvest. Requires player to have player to be on
	/// the plants screen ( or to be on it in the same time the harvest collecting starts ). This triggers
	/// when player taps the plant precisely, but harvest is still not collected/added to the players wallet.
	/// If you want to trigger only after the harvest is collected and added to player's wallet, use  
	/// WaitForPlantHarvestCollected
	/// </summary>
	[PlotPointListedAction("Overlay Actions/Wait For Plant Harvest Collecting")]
	public class WaitForPlantHarvestCollecting : PlotPointAction {
		[SerializeField] [Tooltip("Identify the plant using its slot type")]
		private DeckSlot _plantSlot;

		private bool _completed;
		private IPlotPointDelegate _plotPoint;

		/// <summary>
		/// Fires when the tap starts collecting, before the harvest reaches the wallet.
		/// </summary>
		public override IEnumerator Perform(IPlotPointDelegate plotPoint) {

			PlantController plantController = PlantController.GetControllerByDeckSlot(this._plantSlot);

			if (plantController == null)
				yield break;

			_completed = false;
			_plotPoint = plotPoint;

			// The amount passed to the handler is ignored; any collecting on this plant completes
			// the step.
			plantController.onHarvestCollecting += this.OnHarvestCollecting;

			
			this._plotPoint.ignoreTaps = true;
			while (!this._completed) {
				yield return null;
			}
		}

		/// <summary>
		/// Unblocks taps first, then completes, then removes itself so a later harvest does not
		/// re-run it.
		/// </summary>
		private void OnHarvestCollecting(PlantController controller, float amount) {

			if (this._plotPoint != null)
				this._plotPoint.ignoreTaps = false;

			this._completed = true;

			controller.onHarvestCollecting -= this.OnHarvestCollecting;
		}
	}
}
