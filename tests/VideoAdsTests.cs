/*
 * Tests the video ad layer at two levels: VideoAds on its own, where playing with nothing cached
 * must report a failed exit at once, and VideoAdsManager in a booted game. There, a TV tap, a
 * confirm dialog and a finished ad switch on the grow boost, and a tap on the payout display
 * switches on the eps multiplier. Direct timing checks then place a record as active, on cooldown
 * or available. Booted tests first wait in real time for an ad to be ready, then step engine
 * frames to drive playback and timers.
 */
using System;
using System.Collections.Generic;
using QuestForBuds;
using SoltaVex.Services.VideoAds;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>The video ad front the boosts and the ad critter rest on, over the registered ad networks.</summary>
    public class VideoAdsTests : GameTestBase
    {
        static VideoAdData Data(VideoAdType type) { return DataManager.instance.videoAdSettings.GetVideoAdData(type); }

        [Fact]
        public void VideoAd_PlayedWithNoAdReady_ExitsAsFailedAtOnce()
        {
            // The handler is attached before the call so that a failure raised during
            // PlayAdvertisement itself is caught, and Assert.Single then shows exactly one exit
            // came out.
            var exits = new List<CompletionStatus>();
            VideoAds.instance.OnVideoAdExit += exits.Add;

            VideoAds.instance.PlayAdvertisement();

            Assert.False(VideoAds.instance.IsAdvertisementReadyToPlay());
            Assert.Equal(CompletionStatus.PLAYBACK_FAILED, Assert.Single(exits));
        }
        }

    /// <summary>The TV's 2x speed boost on the plants screen, through VideoAdsManager.</summary>
    public class VideoAdBoostTests : BootedGameTestBase
    {
        static VideoAdData Data(VideoAdType type) { return DataManager.instance.videoAdSettings.GetVideoAdData(type); }

        [Fact]
        public void WatchingTheTVAdHalvesGrowTimeForItsActiveWindow()
        {
            Boot();
            var tv = Assert.IsType<TVVideoAdDisplay>(F<VideoAdDisplay>(ScreenManager.Instance.plantsScreen, "_videoAdDisplay"));
            var watch = F<UnityEngine.GameObject>(tv, "_watchButton");
            // The watch button only shows once an ad is cached, so this wait has to come before
            // any click, or the tap would find nothing to play.
            Assert.True(RunUntilReal(() => watch.activeSelf, 10));                 // AdReady once an ad is cached
            var plant = PlantController.GetControllerByDeckSlot(DeckSlot.Slot1);
            // The grow duration is kept from before the boost so the halving can be checked
            // against it afterwards.
            float grow = plant.growDuration;
            var completions = new List<CompletionStatus>();
            VideoAdsManager.onVideoAdComplete += (type, status) => completions.Add(status);

            F<Button>(tv, "_hitBox").onClick.Invoke();
            // With no intro sequence set, the first click asks to confirm, then plays the ad.
            Assert.False(VideoAdsManager.Instance.playingAd);
            // Confirming the dialog starts playback at once, which is why playingAd flips between
            // the two asserts with no frame run.
            UnityEngine.Object.FindObjectOfType<BasicDialog>().HandleOkButtonPress();
            Assert.True(VideoAdsManager.Instance.playingAd);
            Assert.False(VideoAdsManager.Instance.PlayAd(VideoAdType.EpsMultiplierVideoAd));   // one at a time

            Assert.True(UnityStandIn.Engine.RunUntil(() => completions.Count > 0, 10));
            Assert.Equal(CompletionStatus.FULL_PLAYBACK_COMPLETION, Assert.Single(completions));
            Assert.True(VideoAdsManager.Instance.isGrowDurationMultiplierActive);
            Assert.False(VideoAdsManager.Instance.isEpsMultiplierActive);
            // The third argument is decimal precision, so float rounding in the multiplied
            // duration does not fail the check.
            Assert.Equal(grow * 0.5f, plant.growDuration, 3);
            Assert.False(watch.activeSelf);                                        // Running
            // 14400 seconds is the four-hour window; the five-second slack covers time spent
            // between completion and this line.
            Assert.True(Math.Abs(VideoAdsManager.Instance.growDurationMultiplierRemainingTime.TotalSeconds - 14400) < 5);

            // The HUD shows the cash in gold and counts the bonus down; the countdown goes when the bonus ends.
            var cash = Array.Find(F<CurrencyReadout[]>(TopHudView.instance, "_currencyReadouts"), r => F<CurrencyType>(r, "_currencyType") == CurrencyType.Game);
            Assert.Equal(F<UnityEngine.Color>(TopHudView.instance, "_cashGoldColor"), F<TMPro.TextMeshProUGUI>(cash, "_currencyLabel").color);
            var countdown = F<TMPro.TextMeshProUGUI>(TopHudView.instance, "_remainingTime").gameObject;
            Assert.True(countdown.activeInHierarchy);
            VideoAdsManager.Instance.CooldownAd(VideoAdType.GrowDurationMultiplierVideoAd);
            // Rather than wait out the HUD's bonus timer, it is moved to fire now, so one frame is
            // enough for its callback to hide the countdown.
            var timer = F<SoltaVex.Services.Time.Timer>(TopHudView.instance, "_bonusTimer");
            SoltaVex.Services.Time.TimeService.instance.AmendTrigger(timer, timer.startTime, DateTime.Now, timer.callback, false);
            UnityStandIn.Engine.Run(1);
            Assert.False(countdown.activeInHierarchy);
        }

        [Fact]
        public void TappingThePayoutAdDisplayPlaysItsAdAndStartsTheMultiplier()
        {
            Boot();
            var display = F<VideoAdDisplay>(ScreenManager.Instance.plantsScreen, "_epsMultiplierVideoAdDisplay");
            Assert.True(RunUntilReal(() => VideoAds.instance.IsAdvertisementReadyToPlay(), 10));
            UnityStandIn.Engine.Run(1);

            // This goes through the button's pointer-click path, not onClick.Invoke as the TV test
            // does.
            F<Button>(display, "_hitBox").OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

            Assert.True(VideoAdsManager.Instance.playingAd);
            Assert.True(UnityStandIn.Engine.RunUntil(() => VideoAdsManager.Instance.isEpsMultiplierActive, 10));
            Assert.False(VideoAdsManager.Instance.isGrowDurationMultiplierActive);
        }

        [Fact]
        public void BoostIsActiveThenOnCooldown_BothAtTheBoundary_ThenAvailableAgain()
        {
            Boot();
            Assert.True(RunUntilReal(() => VideoAds.instance.IsAdvertisementReadyToPlay(), 10));
            var ads = VideoAdsManager.Instance;
            var eps = Data(VideoAdType.EpsMultiplierVideoAd);                     // 14400 s active, 600 s cooldown
            var start = new DateTime(2030, 1, 1, 12, 0, 0);
            var record = new VideoAdRecord { startTime = start };
            // Starting at 12:00:00, 16:00:00 is exactly 14400 s on and still active, so the end is
            // inclusive; 16:00:01 is past it, and 11:59:59 is before the start.
            Assert.True(ads.isBonusActiveAtTime(eps, record, start.AddSeconds(14400)));
            Assert.False(ads.isBonusActiveAtTime(eps, record, start.AddSeconds(14401)));
            Assert.False(ads.isBonusActiveAtTime(eps, record, start.AddSeconds(-1)));

            // Ending 300 s ago falls inside the 600 s cooldown, so the boost is not available; 601
            // s ago lies just beyond it, so it is available again.
            record.startTime = DateTime.Now.AddSeconds(-14400 - 300);
            Assert.True(ads.isBonusOnCooldown(eps, record));
            Assert.False(ads.isBonusAvailable(eps, record));
            record.startTime = DateTime.Now.AddSeconds(-14400 - 601);
            Assert.False(ads.isBonusOnCooldown(eps, record));
            Assert.True(ads.isBonusAvailable(eps, record));

            ads.CooldownAd(VideoAdType.EpsMultiplierVideoAd);                     // the active window ends now
            Assert.True(ads.isBonusOnCooldown(eps));
        }
    }
}
