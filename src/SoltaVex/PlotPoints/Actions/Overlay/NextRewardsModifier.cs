/*
 * A plot point action that sets in advance which items the next crate from CrateManager will
 * contain.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    [PlotPointListedAction("Overlay Actions/Next Rewards Modifier")]
    public class NextRewardsModifier : PlotPointAction
    {
        [UnityEngine.SerializeField, UnityEngine.Tooltip("List the rewards")]
        private List<BaseItem> _rewards;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            // A null or empty list leaves the crate manager untouched, so this action presets
            // nothing.
            if (_rewards != null && _rewards.Count > 0)
                CrateManager.instance.PresetNextCrateContent(_rewards);

            yield return null;
        }
    }
}
