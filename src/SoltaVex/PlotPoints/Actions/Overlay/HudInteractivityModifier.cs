/*
 * Plot-point action that sets whether one top-HUD item, chosen by the serialized HudItem, accepts
 * input through TopHudView, completing immediately.
 */
using ElriNix;
using QuestForBuds;
using System.Collections;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class HudInteractivityModifier : PlotPointAction
    {
        [SerializeField] public HudItem _hudItem;
        [SerializeField] public bool _interactivity;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            TopHudView.instance.ModifyInteractivity(_hudItem, _interactivity);
            yield break;
        }
    }
}
