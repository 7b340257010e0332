/*
 * A plot point action that shows or hides the whole toolbar by setting the ToolbarView singleton's
 * game object active or inactive.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class ToolbarVisibilityModifier : PlotPointAction
    {
        [UnityEngine.SerializeField]
        public bool _visibility;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            // Deactivating the object also stops its components' updates until it is activated
            // again.
            EtSingletonComponent<QuestForBuds.ToolbarView>.instance.gameObject.SetActive(_visibility);
            yield break;
        }
    }
}
