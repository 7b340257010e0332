// Stand-in for what the ad SDKs (Chartboost, Unity Ads) do behind the studio's providers: no ad network is reached.
// Once initialized, a rewarded video is cached on the next frame (OnAdReadyEvent); a played one runs to the end,
// reporting FULL_PLAYBACK_COMPLETION on the next frame, and the next one is cached a frame later. Callbacks come from a
// hidden object named after the SDK, as the SDKs' do.
using System;
using System.Collections;
using UnityEngine;

namespace SoltaVex.Services.VideoAds
{
    public abstract class StandInAdProvider : VideoAdProvider
    {
        private class SdkListener : MonoBehaviour { }

        private SdkListener _listener;
        private bool _initialized, _cached, _playing;

        public event Action OnAdReadyEvent;
        public event Action<CompletionStatus> OnAdCompletedEvent;

        public abstract string providerName { get; }
        public string appId { get { return Application.identifier; } }

        public void Initialize()
        {
            _initialized = true;
            CacheAd();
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
                CacheAd();
            });
        }

        private void CacheAd()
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
                GameObject go = new GameObject(providerName);
                UnityEngine.Object.DontDestroyOnLoad(go);
                _listener = go.AddComponent<SdkListener>();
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
