/*
 * Runs a clickable display for one video ad type as a small state machine of NoAd, AdReady,
 * Running and Cooldown, each mirrored to an Animator trigger. Refresh derives the state from the
 * user's stored ad record and starts a time trigger that calls Refresh again when the running or
 * cooldown period ends. Initialize must be called first: it wires the click, loads the ad's data
 * and subscribes to ad completion so a finished ad of this type refreshes the display.
 */
using SoltaVex.Services.Time;
using SoltaVex.Services.VideoAds;
using ElriNix;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuestForBuds
{
    public class VideoAdDisplay : MonoBehaviour
    {
        /// <summary>
        /// SetState uses these names as animator trigger names, so renaming a value means renaming
        /// the matching trigger.
        /// </summary>
        protected enum State
        {
            NoAd, AdReady, Running, Cooldown
        }

        [Header("Settings")]
        [SerializeField] protected VideoAdType _videoAdType = VideoAdType.EpsMultiplierVideoAd;

        [Header("References")]
        [SerializeField] protected Button _hitBox;
        [SerializeField] protected Animator _animator;

        protected State _state;
        protected VideoAdData _videoAdData;
        protected Timer _videoAdTimer;
        protected bool _initialized;

        public void Initialize()
        {
            _hitBox.onClick.AddListener(HandleClick);

            _videoAdData = Singleton<DataManager>.Instance.videoAdSettings.GetVideoAdData(_videoAdType);

            _initialized = true;

            VideoAdsManager.onVideoAdComplete += HandleVideoAdComplete;

            Refresh();
        }

        protected void OnEnable()
        {
            if (_initialized)
            {
                Refresh();
            }
        }

        protected void OnDisable()
        {
            // Only the ready-event subscription is dropped on disable; the completion subscription
            // stays until OnDestroy.
            VideoAds.instance.OnVideoAdReady -= HandleVideoAdsReady;
        }

        protected void OnDestroy()
        {
            VideoAdsManager.onVideoAdComplete -= HandleVideoAdComplete;
        }

        /// <summary>
        /// Active wins over cooldown. The cooldown window is measured from the same start time, so
        /// with 300 active and 600 cooldown seconds the trigger fires 900 seconds after start.
        /// </summary>
        protected void Refresh()
        {
            VideoAdRecord videoAdRecord = CdGameManager.Instance.userData.GetVideoAdRecord(_videoAdType);

            if (VideoAdsManager.Instance.isBonusActive(_videoAdData, videoAdRecord))
            {
                GoToRunning(videoAdRecord.startTime, _videoAdData.activeSeconds);
            }
            else if (VideoAdsManager.Instance.isBonusOnCooldown(_videoAdData, videoAdRecord))
            {
                GoToCooldown(videoAdRecord.startTime, _videoAdData.activeSeconds + _videoAdData.cooldownSeconds);
            }
            else
            {
                GoToAdReadyState();
            }
        }

        protected void GoToRunning(DateTime startTime, double seconds)
        {
            StartTimer(startTime, seconds, Refresh);

            SetState(State.Running);
        }

        private void GoToCooldown(DateTime startTime, double seconds)
        {
            StartTimer(startTime, seconds, Refresh);

            SetState(State.Cooldown);
        }

        protected void GoToAdReadyState()
        {
            // With no ad loaded it waits for the ready event; removing before adding keeps
            // repeated refreshes from subscribing twice.
            if (VideoAds.instance.IsAdvertisementReadyToPlay())
            {
                SetState(State.AdReady);
            }
            else
            {
                VideoAds.instance.OnVideoAdReady -= HandleVideoAdsReady;
                VideoAds.instance.OnVideoAdReady += HandleVideoAdsReady;

                SetState(State.NoAd);
            }
        }

        protected void StartTimer(DateTime startTime, double seconds, Action callback)
        {
            // Any earlier trigger is cancelled so only one timer per display calls back.
            if (_videoAdTimer != null)
            {
                TimeService.instance.CancelTrigger(ref _videoAdTimer);
            }

            _videoAdTimer = TimeService.instance.CreateTrigger(startTime, startTime.AddSeconds(seconds), callback, false);
        }

        protected virtual void SetState(State state)
        {
            _state = state;

            if (_animator != null)
            {
                _animator.SetTrigger(_state.ToString());
            }
        }

        protected void HandleVideoAdsReady()
        {
            VideoAds.instance.OnVideoAdReady -= HandleVideoAdsReady;

            SetState(State.AdReady);
        }

        protected virtual void HandleClick()
        {
            // Clicks do nothing unless the display is AdReady and no ad is already playing.
            if (!VideoAdsManager.Instance.playingAd && _state == State.AdReady)
            {
                VideoAdsManager.Instance.PlayAd(_videoAdData);
            }
        }

        protected void HandleVideoAdComplete(VideoAdType type, CompletionStatus status)
        {
            if (type == _videoAdType)
            {
                Refresh();
            }
        }
    }
}
