/*
 * Blocks the plot point, with taps ignored, until harvests collected across the deck slots reach a
 * configured count. Perform resets the counter, subscribes one handler to the harvest-collected
 * event of each plant controller present, and polls a completion flag each frame. The handler
 * increments the counter and sets the flag. Once done, taps come back and the handlers are removed
 * from the controllers found per slot at that time.
 */
using System.Collections;
using ElriNix;
using SoltaVex.PlotPoints.Attributes;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
    [PlotPointListedAction("Overlay Actions/Wait For Plant Harvest Collected Count")]
    public class WaitForPlantHarvestCollectedCount : PlotPointAction {
        /// <summary>
        /// Target harvest count; collections from different plants all add to the same total.
        /// </summary>
        [SerializeField] private int _count = 1;
        private bool completed = false;
        private int currentCount = 0;
        private IPlotPointDelegate _plotPoint;

        public override IEnumerator Perform(  IPlotPointDelegate plotPoint ) {
            // Reset on each run, so a flag left true by an earlier run doesn't end this wait at
            // once.
            this.completed = false;
            this.currentCount = 0;
	        this._plotPoint = plotPoint;


            this._plotPoint.ignoreTaps = true;
            QuestForBuds.PlantController plant = null;

            // Slots without a controller are skipped, so plants that appear later are not counted.
            foreach (QuestForBuds.DeckSlot deckSlot in System.Enum.GetValues(typeof(QuestForBuds.DeckSlot))) {
                plant = QuestForBuds.PlantController.GetControllerByDeckSlot(deckSlot);

                if(plant != null)
                    plant.onHarvestCollected += this.OnHarvestCollected;
            }

            while (!this.completed) {
                yield return null;
            }

            if (this._plotPoint != null)
                this._plotPoint.ignoreTaps = false;
            
            foreach (QuestForBuds.DeckSlot deckSlot in System.Enum.GetValues(typeof(QuestForBuds.DeckSlot))) {
                plant = QuestForBuds.PlantController.GetControllerByDeckSlot(deckSlot);

                if(plant != null)
                    plant.onHarvestCollected -= this.OnHarvestCollected;
            }
        }

        private void OnHarvestCollected(QuestForBuds.PlantController controller) {
            this.currentCount += 1;

            Debug.Log("WaitForPlantHarvestCollectedCount.OnHarvestCollected: currentCount=" + this.currentCount + " target=" + this._count + " plant=" + controller.deckSlot);

            // Example: with a count of 2, one harvest leaves the flag false and the second sets
            // it; further harvests in the same frame only raise the counter.
            this.completed = this.currentCount >= this._count;
        }
    }
}
