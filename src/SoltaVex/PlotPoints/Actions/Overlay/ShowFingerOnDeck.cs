/*
 * A plot point action that places the floating finger on the deck slot of a chosen plant on the
 * strains screen, using the local offset and optional horizontal flip from its fields.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Floating Finger/Deck")]
    public class ShowFingerOnDeck : PlotPointAction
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
            // The slot's transform comes from the strains screen, taken as a CardScreenController.
            CardScreenController cardScreen = ScreenManager.instance.strainsScreen as CardScreenController;

            UnityEngine.Transform targetTransform = cardScreen.GetDeckSlotTransform(_plantSlot);
            // If the slot has no transform, no finger is shown.
            if (targetTransform == null)
                yield break;

            FloatingFinger floatingPrefab = PlotPointDialog.floatingFinger.GetComponent<FloatingFinger>();
            // The offset (_x, _y) becomes a local position with z 0 under the slot; only
            // horizontal flipping is offered.
            floatingPrefab.CreateFloatingFinger(targetTransform, new UnityEngine.Vector2(_x, _y), _fingerState, _flip, false);
        }
    }
}
