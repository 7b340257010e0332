/*
 * Waits, with taps ignored, until a trimmer is hired for the plant in a chosen deck slot. The
 * handler only sets the completion flag. Perform itself restores taps and unsubscribes once its
 * polling loop ends.
 */
using System.Collections;
using ElriNix;
using SoltaVex.PlotPoints.Attributes;
using QuestForBuds;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
    /// <summary>
    /// Waits until the trimmers are hired for a certain plant, requires PlantSlot type
    /// </summary>
    [PlotPointListedAction("Overlay Actions/Wait For Trimmer Hired On Plant")]
    public class WaitForTrimmerHiredOnPlant : PlotPointAction {
        [SerializeField]
        [Tooltip("Identify the plant using its slot type")]
        private DeckSlot _plantSlot;

        private bool _completed;
        private IPlotPointDelegate _plotPoint;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint) {

            var plantController = PlantController.GetControllerByDeckSlot(this._plantSlot);

            // With no controller for the slot, the action ends before taps are touched.
            if (plantController == null)
                yield break;

            this._completed = false;
            this._plotPoint = plotPoint;

            plantController.onTrimmerHired += this.OnTrimmerHired;

            this._plotPoint.ignoreTaps = true;
            while (!this._completed) {
                yield return null;
            }

            if (this._plotPoint != null)
                this._plotPoint.ignoreTaps = false;

            // The controller captured at the start is used here, so the handler comes off the same
            // object it was added to.
            plantController.onTrimmerHired -= this.OnTrimmerHired;
        }

        private void OnTrimmerHired(PlantController controller) {
            this._completed = true;
        }
    }
}
