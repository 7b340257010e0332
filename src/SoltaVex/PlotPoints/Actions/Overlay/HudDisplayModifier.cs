/*
 * Plot-point action that shows or hides one top-HUD item, chosen by the serialized HudItem,
 * through TopHudView and completes at once.
 */
using ElriNix;
using QuestForBuds;
using System.Collections;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class HudDisplayModifier : PlotPointAction
    {
        [SerializeField] public HudItem _hudItem;
        [SerializeField] public bool _visibility;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            TopHudView.instance.ModifyVisibility(_hudItem, _visibility);
            yield break;
        }
    }
}
