/*
 * A plot point action that points the floating finger at a named element inside an open dialog. It
 * finds the first child of the dialog container whose object name contains the prefab's name. It
 * then looks up _targetName within that dialog and parents the finger there, with a local offset
 * and separate horizontal and vertical flips. A missing prefab, target name, container, dialog or
 * element ends the action with nothing shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using SoltaVex.Core;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Floating Finger/Deck")]
    public class ShowFingerOnDialog : PlotPointAction
    {
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject _dialogPrefab;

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
            if (_dialogPrefab == null)
                yield break;
            if (string.IsNullOrEmpty(_targetName))
                yield break;
            if (ScreenManager.instance.dialogContainer == null)
                yield break;

            UnityEngine.Transform targetDialog = null;
            UnityEngine.Transform childTransform = null;
            // Matching uses Contains, so an instance named "RewardDialog(Clone)" matches a prefab
            // named "RewardDialog"; when several children match, the lowest index wins.
            for (int i = 0; i < ScreenManager.instance.dialogContainer.childCount; ++i)
            {
                childTransform = ScreenManager.instance.dialogContainer.GetChild(i);
                if (childTransform.gameObject.name.Contains(_dialogPrefab.name))
                {
                    targetDialog = childTransform;
                    break;
                }
            }
            if (targetDialog == null)
                yield break;

            // Looks up the element named _targetName under the matched dialog; if there is no
            // match, the action ends.
            UnityEngine.Transform targetTransform = targetDialog.FindDeepChild(_targetName);
            if (targetTransform == null)
                yield break;

            FloatingFinger floatingPrefab = PlotPointDialog.floatingFinger.GetComponent<FloatingFinger>();
            floatingPrefab.CreateFloatingFinger(targetTransform, new UnityEngine.Vector2(_x, _y), _fingerState, _flipX, _flipY);
        }
    }
}
