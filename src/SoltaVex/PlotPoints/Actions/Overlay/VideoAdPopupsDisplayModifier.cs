/*
 * A plot point action that turns video ad popups on or off through the VideoAdsManager singleton.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.PlotPoints.Attributes;
using ElriNix;
using QuestForBuds;

namespace SoltaVex.PlotPoints.Actions.Overlay
{
    public class VideoAdPopupsDisplayModifier : PlotPointAction
    {

        [UnityEngine.SerializeField]
        public bool _visibility;


        public override IEnumerator Perform(IPlotPointDelegate plotPoint)
        {
            // True calls EnablePopups and false calls DisablePopups; the action finishes on its
            // first step without waiting a frame.
            if (_visibility)
                EtSingletonComponent<VideoAdsManager>.instance.EnablePopups();
            else
                EtSingletonComponent<VideoAdsManager>.instance.DisablePopups();

            yield break;
        }
    }
}
