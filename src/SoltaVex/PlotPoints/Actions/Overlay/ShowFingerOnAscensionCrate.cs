/*
 * A plot point action that attaches the floating finger to one element of the ascension UI. The
 * free crate, next crate and progress bar come from AscensionProgressReadout, and the character
 * quest button comes from TopHudView. The chosen transform becomes the finger's parent, with (_x,
 * _y) as its local position and _flip mirroring it horizontally. If the element cannot be found,
 * the action ends without showing a finger.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;
using SoltaVex.Core;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Floating Finger/Ascension Crate")]
    public class ShowFingerOnAscensionCrate : PlotPointAction
    {
        public enum AscensionCrateType
        {
            FreeCrate,
            NextCrate,
            CharacterQuestButton,
            ProgressBar
        }

        [UnityEngine.SerializeField]
        private AscensionCrateType _crateType;

        [UnityEngine.SerializeField]
        private FloatingFingerState _fingerState;

        [UnityEngine.SerializeField]
        private float _x;

        [UnityEngine.SerializeField]
        private float _y;

        [UnityEngine.SerializeField]
        private bool _flip;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            // Stays null for an enum value that has no case, and the check below then ends the
            // action early.
            UnityEngine.Transform targetTransform = null;

            switch (_crateType)
            {
                case AscensionCrateType.FreeCrate:
                    targetTransform = AscensionProgressReadout.instance.GetFreeCrateTransform();
                    break;
                case AscensionCrateType.NextCrate:
                    targetTransform = AscensionProgressReadout.instance.GetNextCrateTransform();
                    break;
                case AscensionCrateType.CharacterQuestButton:
                    targetTransform = TopHudView.instance.GetCharacterQuestButtonTransform();
                    break;
                case AscensionCrateType.ProgressBar:
                    targetTransform = AscensionProgressReadout.instance.GetProgressBarTransform();
                    break;
            }
            if (targetTransform == null)
                yield break;

          
            FloatingFinger floatingPrefab = PlotPointDialog.floatingFinger.GetComponent<FloatingFinger>();
            // The Vector2 converts to a Vector3 with z set to 0, so the offset lies in the
            // parent's plane; this action never asks for a vertical flip.
            floatingPrefab.CreateFloatingFinger(targetTransform, new UnityEngine.Vector2(_x, _y), _fingerState, _flip, false);
        }
    }
}
