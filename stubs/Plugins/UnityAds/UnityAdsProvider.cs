// Stand-in for the Unity Ads SDK behind the studio's UnityAdsProvider (SoltaVex.Services.VideoAds glue); the shared
// behaviour of the ad SDK stand-ins is in stubs/Plugins/AdSdk/StandInAdProvider.cs.
namespace SoltaVex.Services.VideoAds
{
    public class UnityAdsProvider : StandInAdProvider
    {
        private readonly string _placementId;

        /// <summary>
        /// A null placement id stands for the default rewarded video placement; every placement plays the same here.
        /// </summary>
        public UnityAdsProvider(string placementId)
        {
            _placementId = placementId ?? "rewardedVideo";
        }

        public override string providerName { get { return "UnityAds"; } }
    }
}
