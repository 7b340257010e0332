/*
 * A plot point action that overrides the grow/harvest duration of the plant in one deck slot,
 * using the controller that PlantController finds for that slot.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Speed Up Plant")]
    public class SpeedUpPlant : PlotPointAction
    {

        [UnityEngine.SerializeField, UnityEngine.Tooltip("Identify the plant using its slot type")]
        private DeckSlot _plantSlot;

        [UnityEngine.SerializeField, UnityEngine.Tooltip("Overridden grow/harvest duration")]
        private float _growDurationInSeconds = 7;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            PlantController plantController = PlantController.GetControllerByDeckSlot(_plantSlot);
            // A slot with no controller ends the action with no change; otherwise the action
            // yields one frame after the call.
            if (plantController == null)
                yield break;

            plantController.SpeedUpPlant(_growDurationInSeconds);

            yield return null;
        }
    }
}
