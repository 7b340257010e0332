using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoltaVex.Services.VideoAds
{
    /// <summary>
    /// One front for every registered ad network: an ad is ready when any provider has one, and it
    /// is played by the first provider, in registration order, that has one ready. It creates its
    /// own host object on first use.
    /// </summary>
    public class VideoAds : MonoBehaviour
    {
        #region Fields

        private static VideoAds _instance;
        private readonly List<VideoAdProvider> _providers = new List<VideoAdProvider>();

        #endregion

        #region Events

        public event Action OnVideoAdReady;
        /// <summary>
        /// Fires once for each PlayAdvertisement call, with how the playback ended.
        /// </summary>
        public event Action<CompletionStatus> OnVideoAdExit;

        #endregion

        #region Properties

        public static VideoAds instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject host = new GameObject("VideoAds");
                    DontDestroyOnLoad(host);
                    _instance = host.AddComponent<VideoAds>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The registered providers' names, comma separated, as reported with ad events.
        /// </summary>
        public string ProvidersInfo
        {
            get { return string.Join(",", _providers.ConvertAll(p => p.providerName).ToArray()); }
        }

        #endregion

        #region Public Methods

        public void RegisterProvider(VideoAdProvider provider)
        {
            if (provider == null || _providers.Contains(provider))
            {
                return;
            }

            _providers.Add(provider);
            provider.OnAdReadyEvent += HandleAdReady;
            provider.OnAdCompletedEvent += HandleAdCompleted;

            if (!provider.IsInitialized())
            {
                provider.Initialize();
            }
        }

        /// <summary>
        /// False while an ad is playing.
        /// </summary>
        public bool IsAdvertisementReadyToPlay()
        {
            return _providers.Find(p => p.IsAdPlaying()) == null && GetReadyProvider() != null;
        }

        /// <summary>
        /// With no ad ready, the exit comes at once as PLAYBACK_FAILED.
        /// </summary>
        public void PlayAdvertisement()
        {
            VideoAdProvider provider = IsAdvertisementReadyToPlay() ? GetReadyProvider() : null;

            if (provider == null)
            {
                HandleAdCompleted(CompletionStatus.PLAYBACK_FAILED);
                return;
            }

            provider.Play();
        }

        #endregion

        #region Private Methods

        private VideoAdProvider GetReadyProvider()
        {
            return _providers.Find(p => p.IsInitialized() && p.IsAdReady());
        }

        private void HandleAdReady()
        {
            if (OnVideoAdReady != null)
            {
                OnVideoAdReady();
            }
        }

        private void HandleAdCompleted(CompletionStatus status)
        {
            if (OnVideoAdExit != null)
            {
                OnVideoAdExit(status);
            }
        }

        #endregion
    }
}
