// Stand-in for the Chartboost SDK behind the studio's ChartboostProvider (SoltaVex.Services.VideoAds glue); the
// shared behaviour of the ad SDK stand-ins is in stubs/Plugins/AdSdk/StandInAdProvider.cs.
namespace SoltaVex.Services.VideoAds
{
    public class ChartboostProvider : StandInAdProvider
    {
        public override string providerName { get { return "Chartboost"; } }
    }
}
