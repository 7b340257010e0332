/*
 * Waits, with taps ignored, for the video ads manager to report that an ad finished. Perform
 * subscribes to the manager's static completion event and polls a flag. The handler restores taps,
 * grants the ad reward on full playback, sets the flag and unsubscribes.
 */
using System.Collections;
using ElriNix;
using SoltaVex.PlotPoints.Attributes;
using SoltaVex.Services.VideoAds;
using QuestForBuds;
using UnityEngine;

namespace SoltaVex.PlotPoints.Actions.Overlay {
    [PlotPointListedAction("Overlay Actions/Wait For Video Ad Completion")]
    public class WaitForVideoAdCompletion : PlotPointAction {
        private bool _completed;
        private IPlotPointDelegate _plotPoint;

        public override IEnumerator Perform(IPlotPointDelegate plotPoint) {
            // With no ads manager instance, the action ends at once without subscribing.
            if (EtSingletonComponent<QuestForBuds.VideoAdsManager>.instance == null)
                yield break;

            this._completed = false;
            this._plotPoint = plotPoint;

            // The event is static, so the subscription is made on the class rather than on the
            // instance checked above.
            QuestForBuds.VideoAdsManager.onVideoAdComplete += this.OnVideoAdCompleteHandler;

            this._plotPoint.ignoreTaps = true;

            while (!this._completed) {
                yield return null;
            }
        }

        private void OnVideoAdCompleteHandler(VideoAdType type, CompletionStatus status) {
            if (this._plotPoint != null)
                this._plotPoint.ignoreTaps = false;

            // Only an ad watched to the end earns the reward.
            if (status == CompletionStatus.FULL_PLAYBACK_COMPLETION)
                EtSingletonComponent<QuestForBuds.VideoAdsManager>.instance.ActivateVideoAdReward();

            // Any completion status ends the wait, including statuses that earn no reward.
            this._completed = true;

            QuestForBuds.VideoAdsManager.onVideoAdComplete -= this.OnVideoAdCompleteHandler;
        }
    }
}
