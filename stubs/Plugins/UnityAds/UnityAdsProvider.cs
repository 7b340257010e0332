// Stand-in for the Unity Ads SDK behind the studio's UnityAdsProvider (SoltaVex.Services.VideoAds glue). No ad
// network is reached: once initialized, a rewarded video is cached on the next frame (OnAdReadyEvent), and a played
// one runs to the end, reporting FULL_PLAYBACK_COMPLETION on the next frame, then the next one is cached a frame later.
// Callbacks come from a hidden "UnityAds" object, as the SDK's do.
using System;
using System.Collections;
using UnityEngine;

namespace SoltaVex.Services.VideoAds
{
    public class UnityAdsProvider : VideoAdProvider
    {
        private class UnityAdsListener : MonoBehaviour { }

        private UnityAdsListener _listener;
        private bool _initialized, _cached, _playing;
        private readonly string _placementId;

        /// <summary>
        /// A null placement id stands for the default rewarded video placement; every placement
        /// plays the same here.
        /// </summary>
        public UnityAdsProvider(string placementId)
        {
            _placementId = placementId ?? "rewardedVideo";
        }

        public event Action OnAdReadyEvent;
        public event Action<CompletionStatus> OnAdCompletedEvent;

        public string providerName { get { return "UnityAds"; } }
        public string appId { get { return Application.identifier; } }

        public void Initialize()
        {
            _initialized = true;
            LoadPlacement();
        }

        public bool IsInitialized() { return _initialized; }
        public bool IsAdReady() { return _initialized && _cached && !_playing; }
        public bool IsAdPlaying() { return _playing; }

        public void Play()
        {
            if (!IsAdReady())
            {
                NextFrame(() => Completed(CompletionStatus.PLAYBACK_FAILED));
                return;
            }
            _cached = false;
            _playing = true;
            NextFrame(() =>
            {
                _playing = false;
                Completed(CompletionStatus.FULL_PLAYBACK_COMPLETION);
                LoadPlacement();
            });
        }

        private void LoadPlacement()
        {
            NextFrame(() =>
            {
                _cached = true;
                if (OnAdReadyEvent != null) OnAdReadyEvent();
            });
        }

        private void Completed(CompletionStatus status)
        {
            if (OnAdCompletedEvent != null) OnAdCompletedEvent(status);
        }

        private void NextFrame(Action action)
        {
            if (_listener == null)
            {
                GameObject go = new GameObject("UnityAds");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _listener = go.AddComponent<UnityAdsListener>();
            }
            _listener.StartCoroutine(After(action));
        }

        private static IEnumerator After(Action action)
        {
            yield return null;
            action();
        }
    }
}
