using System;
using UnityEngine;

namespace SoltaVex.Services.VideoAds
{
    /// <summary>
    /// Enum to specify an video ad playback completion state.
    /// </summary>
    public enum CompletionStatus
    {
        /// <summary>
        /// The video ad was watched until the end.
        /// </summary>
        FULL_PLAYBACK_COMPLETION, 
        /// <summary>
        /// The video ad was skipped before it was finished playing. This status should not result in rewarding the user.
        /// </summary>
        PLAYBACK_SKIPPED, 
        /// <summary>
        /// The video ad failed to play, no content was shown and no reward should be given to the user.
        /// </summary>
        PLAYBACK_FAILED,
        /// <summary>
        /// Pinned at 100, away from the implicit values 0 to 2 above, so new statuses can be
        /// appended without renumbering it.
        /// </summary>
        UNKNOWN_STATUS = 100
    }

    /// <summary>
    /// Common interface to be implemented by anything that can provide video ads.
    /// </summary>
    public interface VideoAdProvider
    {
        event Action OnAdReadyEvent;
        /// <summary>
        /// Carries how playback ended; per the status docs, only FULL_PLAYBACK_COMPLETION should
        /// lead to a reward.
        /// </summary>
        event Action<CompletionStatus> OnAdCompletedEvent;
        string providerName { get; }
        string appId { get; }

        void Initialize();
        bool IsInitialized();
        bool IsAdReady();
        bool IsAdPlaying();
        void Play();
    }
}
