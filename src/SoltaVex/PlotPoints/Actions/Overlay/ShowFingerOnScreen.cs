/*
 * A plot point action that points the floating finger at any named element within one part of the
 * screen layout. ScreenManager supplies the parent transform for the chosen ScreenPart, and the
 * element is looked up there by _targetName. The finger is then parented to it with a local offset
 * and independent horizontal and vertical flips. An empty name, a missing container or a missing
 * element ends the action with nothing shown.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;
using SoltaVex.Core;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Floating Finger/Screen")]
    public class ShowFingerOnScreen : PlotPointAction
    {

        [UnityEngine.SerializeField]
        private ScreenPart _category;

        [UnityEngine.SerializeField]
        private string _targetName;

        [UnityEngine.SerializeField]
        private FloatingFingerState _fingerState;

        [UnityEngine.SerializeField]
        private float _x;

        [UnityEngine.SerializeField]
        private float _y;

        [UnityEngine.SerializeField]
        private bool _flipX;

        [UnityEngine.SerializeField]
        private bool _flipY;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            if (string.IsNullOrEmpty(_targetName))
                yield break;

            UnityEngine.Transform targetContainer = ScreenManager.instance.GetParentTransform(_category);
            if (targetContainer == null)
                yield break;

            UnityEngine.Transform targetTransform = targetContainer.FindDeepChild(_targetName);
            if (targetTransform == null)
                yield break;

            FloatingFinger floatingPrefab = PlotPointDialog.floatingFinger.GetComponent<FloatingFinger>();
            // Both axes can be mirrored here, unlike the toolbar, deck and plant variants.
            floatingPrefab.CreateFloatingFinger(targetTransform, new UnityEngine.Vector2(_x, _y), _fingerState, _flipX, _flipY);
        }
    }
}
