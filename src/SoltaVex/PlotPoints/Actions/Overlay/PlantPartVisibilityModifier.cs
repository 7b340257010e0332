/*
 * A plot point action that shows or hides one part of the plant view in a given deck slot on the
 * plants screen.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class PlantPartVisibilityModifier : PlotPointAction
    {

        [UnityEngine.SerializeField]
        public DeckSlot _slot;

        [UnityEngine.SerializeField]
        public PlantView.PlantPart _part;

        [UnityEngine.SerializeField]
        public bool _visibility;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            // The screen or the slot's view may be missing, and either case ends the action with
            // no change. When both are present, the change is made without yielding a frame.
            PlantsScreen plantsScreen = ScreenManager.instance.plantsScreen;
            if (plantsScreen == null)
                yield break;

            QuestForBuds.PlantView plantView = plantsScreen.GetPlantView(_slot);
            if (plantView != null)
                plantView.ModifyPlantPartVisibility(_part, _visibility);
        }

    }
}
