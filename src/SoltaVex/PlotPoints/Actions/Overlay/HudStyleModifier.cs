/*
 * Plot-point action that applies the serialized HudStyle to the top HUD through TopHudView and
 * completes immediately.
 */
using ElriNix;
using QuestForBuds;
using System.Collections;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class HudStyleModifier : PlotPointAction
    {
        [SerializeField] public HudStyle _style;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            TopHudView.instance.SetHudStyle(_style);
            yield break;
        }
    }
}
