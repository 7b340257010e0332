/*
 * A plot point action that shows or hides the UI of the plant view in one deck slot and leaves the
 * plant parts as they are.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class PlantUIVisibilityModifier : PlotPointAction
    {

        [UnityEngine.SerializeField]
        public DeckSlot _slot;

        [UnityEngine.SerializeField]
        public bool _visibility;

        
        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
			// The action stops with no change when there is no plants screen or no view for that
			// slot.
			PlantsScreen plantsScreen = ScreenManager.instance.plantsScreen;
			if (plantsScreen == null)
				yield break;

			QuestForBuds.PlantView plantView = plantsScreen.GetPlantView(_slot);
			if (plantView != null)
				plantView.ModifyPlantUIVisibility(_visibility);
        }

      
    }
}
