// Stand-in for Fabric's Crashlytics SDK for Unity (Fabric.Crashlytics.Crashlytics): there is no crash service to
// report to, so it keeps what the game tells it.
namespace Fabric.Crashlytics
{
    public class Crashlytics
    {
        /// <summary>Not an SDK member: the identifier last set, for tests.</summary>
        public static string userIdentifier { get; private set; }

        public static void SetUserIdentifier(string identifier) { userIdentifier = identifier; }
    }
}
