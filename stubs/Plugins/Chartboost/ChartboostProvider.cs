// Stand-in for the Chartboost SDK behind the studio's ChartboostProvider (SoltaVex.Services.VideoAds glue). No ad
// network is reached: once initialized, a rewarded video is cached on the next frame (OnAdReadyEvent), and a played
// one runs to the end, reporting FULL_PLAYBACK_COMPLETION on the next frame, then the next one is cached a frame later.
// Callbacks come from a hidden "Chartboost" object, as the SDK's do.
using System;
using System.Collections;
using UnityEngine;

namespace SoltaVex.Services.VideoAds
{
    public class ChartboostProvider : VideoAdProvider
    {
        private class ChartboostListener : MonoBehaviour { }

        private ChartboostListener _listener;
        private bool _initialized, _cached, _playing;

        public event Action OnAdReadyEvent;
        public event Action<CompletionStatus> OnAdCompletedEvent;

        public string providerName { get { return "Chartboost"; } }
        public string appId { get { return Application.identifier; } }

        public void Initialize()
        {
            _initialized = true;
            CacheRewardedVideo();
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
                CacheRewardedVideo();
            });
        }

        private void CacheRewardedVideo()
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
                GameObject go = new GameObject("Chartboost");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _listener = go.AddComponent<ChartboostListener>();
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
