/*
 * A plot point action that points the floating finger at the hire button of the trimmer view for
 * one strain type on the trimmers screen. It needs the screen to be a TrimmerScreen, a view for
 * that strain and a hire button transform. If any of these is missing, the action ends with
 * nothing shown.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Floating Finger/Deck")]
    public class ShowFingerOnFeaturedTrimmerSlot : PlotPointAction
    {
        [UnityEngine.SerializeField]
        private FloatingFingerState _fingerState;

        [UnityEngine.SerializeField]
        private float _x;

        [UnityEngine.SerializeField]
        private float _y;

        [UnityEngine.SerializeField]
        private bool _flip;

        [UnityEngine.SerializeField, UnityEngine.Tooltip("Identify the trimmer slot")]
        private StrainType _plantSlot = StrainType.Undefined;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            TrimmerScreen trimmerScreen = ScreenManager.instance.trimmersScreen as TrimmerScreen;
            if (trimmerScreen == null)
                yield break;

            AvailableTrimmerView featuredView = trimmerScreen.GetTrimmerView(_plantSlot);
            if (featuredView == null)
                yield break;

            UnityEngine.Transform hireButtonTransform = featuredView.GetHireButtonTransform();
            if (hireButtonTransform == null)
                yield break;

            FloatingFinger floatingPrefab = PlotPointDialog.floatingFinger.GetComponent<FloatingFinger>();
            // The hire button becomes the finger's parent, with (_x, _y) as its local position;
            // only horizontal flipping is available.
            floatingPrefab.CreateFloatingFinger(hireButtonTransform, new UnityEngine.Vector2(_x, _y), _fingerState, _flip, false);
        }
    }
}
