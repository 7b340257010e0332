/*
 * A plot point action that applies one visibility flag to the whole plant view of a deck slot:
 * first its UI, then every plant part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class PlantVisibilityModifier : PlotPointAction
    {

        [UnityEngine.SerializeField]
        public DeckSlot _slot;

        [UnityEngine.SerializeField]
        public bool _visibility;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            PlantsScreen plantsScreen = ScreenManager.instance.plantsScreen;
            if (plantsScreen == null)
                yield break;

            QuestForBuds.PlantView plantView = plantsScreen.GetPlantView(_slot);
            if (plantView != null)
            {
                // The UI is changed first, then each PlantPart enum value in declaration order, so
                // any value added to that enum is covered here with no further edits.
                plantView.ModifyPlantUIVisibility(_visibility);

                foreach (PlantView.PlantPart part in Enum.GetValues(typeof(PlantView.PlantPart)))
                    plantView.ModifyPlantPartVisibility(part, _visibility);
            }

          
        }

      

    }
}
