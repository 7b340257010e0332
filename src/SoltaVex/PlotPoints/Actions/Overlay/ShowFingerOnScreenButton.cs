/*
 * A plot point action that points the floating finger at the toolbar button for a chosen screen,
 * taken from the ToolbarView singleton, using the local offset and optional horizontal flip from
 * its fields.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Floating Finger/ScreenButton")]
    public class ShowFingerOnScreenButton : PlotPointAction
    {

        [UnityEngine.SerializeField]
        private FloatingFingerState _fingerState;

        [UnityEngine.SerializeField]
        private float _x;

        [UnityEngine.SerializeField]
        private float _y;

        [UnityEngine.SerializeField]
        private bool _flip;

        [UnityEngine.SerializeField, UnityEngine.Tooltip("Identify the screen button")]
        public ScreenID _screenId;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            
            ToolbarButton toolbarButton = EtSingletonComponent<ToolbarView>.instance.GetButton(_screenId);
            // If the screen has no toolbar button, the action ends without a finger.
            if (toolbarButton == null)
                yield break;

            UnityEngine.Transform targetTransform = toolbarButton.transform;
            if (targetTransform == null)
                yield break;

            FloatingFinger floatingPrefab = PlotPointDialog.floatingFinger.GetComponent<FloatingFinger>();
            // The button's transform is the parent, so the offset (_x, _y) is in its local space
            // with z 0.
            floatingPrefab.CreateFloatingFinger(targetTransform, new UnityEngine.Vector2(_x, _y), _fingerState, _flip, false);
        }
    }
}
