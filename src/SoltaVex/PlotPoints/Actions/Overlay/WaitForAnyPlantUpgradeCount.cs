/*
 * Blocks the plot point, with taps ignored, until plant upgrades across the deck slots add up to a
 * configured count. Perform resets its counters, subscribes one handler to the upgrade event of
 * each plant controller that exists, then polls a completion flag each frame. The handler counts
 * upgrades and sets that flag. After completion, taps are restored and the handlers are removed
 * from the controllers found at that time.
 */
using System.Collections;
using ElriNix;
using SoltaVex.PlotPoints.Attributes;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
    [PlotPointListedAction("Overlay Actions/Wait For Any Plant Upgrade")]
    public class WaitForAnyPlantUpgradeCount : PlotPointAction {
        /// <summary>
        /// Target number of upgrades from any mix of plants; a value of zero or less completes on
        /// the first upgrade.
        /// </summary>
        [SerializeField] private int _count = 1;
        private bool _completed = false;
        private int _currentCount = 0;
        private IPlotPointDelegate _plotPoint;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint) {
            // These are reset because the same instance can run again, and a flag left true from
            // an earlier run would end the wait at once.
            this._completed     = false;
            this._currentCount  = 0;
            this._plotPoint     = plotPoint;

            this._plotPoint.ignoreTaps = true;
            
            QuestForBuds.PlantController plant = null;

            // Slots with no controller are skipped, so only plants present when the wait starts
            // are counted.
            foreach (QuestForBuds.DeckSlot deckSlot in System.Enum.GetValues(typeof(QuestForBuds.DeckSlot))) {
                plant = QuestForBuds.PlantController.GetControllerByDeckSlot(deckSlot);

                if (plant != null)
                    plant.onUpgrade += this.OnPlantUpgraded;
            }

            while (!this._completed) {
                yield return null;
            }

            if (this._plotPoint != null)
                this._plotPoint.ignoreTaps = false;

            // Controllers are looked up again rather than stored, so handlers come off whichever
            // controllers each slot holds now.
            foreach (QuestForBuds.DeckSlot deckSlot in System.Enum.GetValues(typeof(QuestForBuds.DeckSlot))) {
                plant = QuestForBuds.PlantController.GetControllerByDeckSlot(deckSlot);

                if (plant != null)
                    plant.onUpgrade -= this.OnPlantUpgraded;
            }
        }

        private void OnPlantUpgraded(QuestForBuds.PlantController controller, int level) {
            this._currentCount += 1;

            Debug.Log("WaitForAnyPlantUpgradeCount.OnPlantUpgraded: currentCount=" + this._currentCount + " target=" + this._count + " plant=" + controller.deckSlot);

            // Example: with a count of 3, the third upgrade of any plants sets the flag and the
            // polling loop exits on its next frame.
            this._completed = this._currentCount >= this._count;
        }
    }
}
