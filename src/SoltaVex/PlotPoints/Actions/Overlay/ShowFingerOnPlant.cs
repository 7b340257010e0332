/*
 * A plot point action that points the floating finger at the buy button container of the plant in
 * a chosen deck slot on the plants screen. The screen, the plant view and the container are
 * checked in turn, and a missing one stops the action before any finger is shown.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Floating Finger/Plant")]
    public class ShowFingerOnPlant : PlotPointAction
    {
        [UnityEngine.SerializeField]
        private FloatingFingerState _fingerState;

        [UnityEngine.SerializeField]
        private float _x;

        [UnityEngine.SerializeField]
        private float _y;

        [UnityEngine.SerializeField]
        private bool _flip;

        [UnityEngine.SerializeField, UnityEngine.Tooltip("Identify the plant using its slot type")]
        private DeckSlot _plantSlot;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            PlantsScreen plantsScreen = ScreenManager.instance.plantsScreen;
            if (plantsScreen == null)
                yield break;

            QuestForBuds.PlantView plantView = plantsScreen.GetPlantView(_plantSlot);
            if (plantView == null)
                yield break;

            // The finger is attached to the buy button container rather than to the plant view
            // itself.
            UnityEngine.Transform transform = plantView.GetBuyButtonContainer();
            if (transform == null)
                yield break;

            FloatingFinger floatingPrefab = PlotPointDialog.floatingFinger.GetComponent<FloatingFinger>();
            // (_x, _y) is the offset inside that container with z 0, and _flip mirrors on x only.
            floatingPrefab.CreateFloatingFinger(transform, new UnityEngine.Vector2(_x, _y), _fingerState, _flip, false);
        }
    }
}
