using System.Collections.Generic;
using SoltaVex.Services.VideoAds;
using UnityStandIn;
using Xunit;

namespace Tests
{
    /// <summary>The video ad front the boosts and the ad critter rest on (J47, J48), over the registered ad networks.</summary>
    public class VideoAdsTests : GameTestBase
    {
        [Fact]
        public void VideoAd_IsReadyAfterRegistration_PlaysToCompletion_AndIsNotReadyWhilePlaying()
        {
            var exits = new List<CompletionStatus>();
            int readies = 0;
            VideoAds.instance.OnVideoAdReady += () => readies++;
            VideoAds.instance.OnVideoAdExit += exits.Add;
            VideoAds.instance.RegisterProvider(new ChartboostProvider());
            VideoAds.instance.RegisterProvider(new UnityAdsProvider(null));

            Assert.True(Engine.RunUntil(() => VideoAds.instance.IsAdvertisementReadyToPlay(), 5));
            Assert.True(readies > 0);
            VideoAds.instance.PlayAdvertisement();
            Assert.False(VideoAds.instance.IsAdvertisementReadyToPlay());
            Assert.Empty(exits);

            Assert.True(Engine.RunUntil(() => exits.Count > 0, 5));
            Assert.Equal(CompletionStatus.FULL_PLAYBACK_COMPLETION, Assert.Single(exits));
        }

        [Fact]
        public void VideoAd_PlayedWithNoAdReady_ExitsAsFailedAtOnce()
        {
            var exits = new List<CompletionStatus>();
            VideoAds.instance.OnVideoAdExit += exits.Add;

            VideoAds.instance.PlayAdvertisement();

            Assert.False(VideoAds.instance.IsAdvertisementReadyToPlay());
            Assert.Equal(CompletionStatus.PLAYBACK_FAILED, Assert.Single(exits));
        }
    }
}
