using System.IO;
using UnityEngine;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// Settings of the analytics service. The game sets the app identity and the debug flags; the
    /// cache, timeout and retry settings keep their defaults.
    /// </summary>
    public class MentorConfig
    {
        #region Fields
        public bool isDevGame;
        public bool showDebugEvents;
        public bool showEventResponse;
        public bool showInternalLogs;
        public string appId = string.Empty;
        public string appSecret = string.Empty;
        public string clientVersion = string.Empty;
        public string platform = string.Empty;
        public float platformRevenueCutPercent;

        public string cachedEventsFilePath = Path.Combine(Application.persistentDataPath, "mentorCachedEvents.dat");
        /// <summary>
        /// Seconds a request may take before it is aborted.
        /// </summary>
        public float requestTimeOut = 30f;
        public int maxSavedCachedEvents = 1000;
        /// <summary>
        /// Caps the retry wait at 5 * 2^10 seconds.
        /// </summary>
        public int maxRetryTimeExponent = 10;
        #endregion
    }
}
