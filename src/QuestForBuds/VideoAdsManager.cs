/*
 * Plays rewarded video ads one at a time and turns their results into timed bonuses or item
 * rewards. PlayAd marks an ad as playing, remembers its data and subscribes to the ad service's
 * exit event. The exit handler unsubscribes, clears the flag, grants the reward on full playback
 * or shows a dialog on a skip, and raises onVideoAdComplete. Bonus timing comes from a start time
 * in each type's record: the bonus is active for activeSeconds after that time, then on cooldown
 * for cooldownSeconds.
 */
using System;
using ElriNix;
using SoltaVex.Services.Mentor;
using SoltaVex.Services.VideoAds;
using QuestForBuds;
using UnityEngine;

namespace QuestForBuds
{
	public class VideoAdsManager : EtSingletonComponent<VideoAdsManager>
	{
		[Header("Video Skipped Dialog Settings")]
		[SerializeField]
		private string _dialogTitle = string.Empty;
		[SerializeField]
		private string _dialogMessage = string.Empty;

		/// <summary>
		/// These are cached lazily by the properties below; they stay null while the data manager
		/// has no video ad settings, and are looked up again on each read.
		/// </summary>
		private VideoAdData _epsMultiplierData = null;
		private VideoAdData _growDurationMultiplierData = null;
		private VideoAdData _currentVideoAdData = null;

		/// <summary>
		/// When set, a skipped ad ends without showing the dialog.
		/// </summary>
		private bool _disablePopups = false;

		public static event Action<VideoAdType, CompletionStatus> onVideoAdComplete;

		#region Properties

		/// <summary>
		/// True from a successful PlayAd until the exit event; it stops a second ad from starting.
		/// </summary>
		public bool playingAd { get; private set; }

		public VideoAdData epsMultiplierData
		{
			get
			{
				if (_epsMultiplierData == null && Singleton<DataManager>.Instance.videoAdSettings != null)
				{
					_epsMultiplierData = Singleton<DataManager>.Instance.videoAdSettings.GetVideoAdData(VideoAdType.EpsMultiplierVideoAd);
				}

				return _epsMultiplierData;
			}
		}

		public VideoAdData growDurationMultiplierData
		{
			get
			{
				if (_growDurationMultiplierData == null && Singleton<DataManager>.Instance.videoAdSettings != null)
				{
					_growDurationMultiplierData = Singleton<DataManager>.Instance.videoAdSettings.GetVideoAdData(VideoAdType.GrowDurationMultiplierVideoAd);
				}

				return _growDurationMultiplierData;
			}
		}

		public float epsMultiplier
		{
			// Falls back to 1.0, which leaves values unchanged, when no data is configured.
			get { return epsMultiplierData != null ? epsMultiplierData.multiplier : 1.0f; }
		}

		public bool isEpsMultiplierActive
		{
			get { return epsMultiplierData != null ? isBonusActive(epsMultiplierData) : false; }
		}

		public TimeSpan epsMultiplierRemainingTime
		{
			// TimeSpan.MinValue stands for no data; otherwise the value goes negative once the
			// bonus has ended.
			get { return epsMultiplierData != null ? GetRemainingTimeSpan(DateTime.Now, epsMultiplierData) : TimeSpan.MinValue; }
		}

		public float growDurationMultiplier
		{
			get { return growDurationMultiplierData != null ? growDurationMultiplierData.multiplier : 1.0f; }
		}

		public bool isGrowDurationMultiplierActive
		{
			get { return growDurationMultiplierData != null ? isBonusActive(growDurationMultiplierData) : false; }
		}

		public TimeSpan growDurationMultiplierRemainingTime
		{
			get { return growDurationMultiplierData != null ? GetRemainingTimeSpan(DateTime.Now, growDurationMultiplierData) : TimeSpan.MinValue; }
		}

		#endregion

		#region Event Handlers

		private void HandleVideoAdExit(CompletionStatus status)
		{
			// Unsubscribing first makes this handler run once per PlayAd call.
			VideoAds.instance.OnVideoAdExit -= HandleVideoAdExit;

			playingAd = false;

			if (_currentVideoAdData != null)
			{
				switch (status)
				{
					case CompletionStatus.FULL_PLAYBACK_COMPLETION:
						ActivateVideoAdReward();
						break;
					case CompletionStatus.PLAYBACK_SKIPPED:
						if (!_disablePopups)
						{
							BasicDialog dialog = ScreenManager.Instance.ShowDialogSync<BasicDialog>("Prefabs/PopUps/Confirmation Popup");
                            dialog.Initialize(_dialogTitle, _dialogMessage, null, null, true, false, null, null, "ButtonTapped", "CloseButton");
						}
						break;
					default:
						break;
				}

				// Raised for every status, after any reward or dialog.
				if (onVideoAdComplete != null)
				{
					onVideoAdComplete(_currentVideoAdData.videoAdType, status);
				}
			}
		}

		#endregion

		#region Public Methods

		public void Initialize()
		{
			playingAd = false;

			// Registers two providers with the shared ad service, which then handles playback.
			ChartboostProvider chartboostProvider = new ChartboostProvider();
			VideoAds.instance.RegisterProvider(chartboostProvider);

			UnityAdsProvider unityAdsProvider = new UnityAdsProvider(null);
			VideoAds.instance.RegisterProvider(unityAdsProvider);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Removes the exit handler in case this object is destroyed while an ad is playing.
			VideoAds.instance.OnVideoAdExit -= HandleVideoAdExit;
		}

		public bool isBonusActive(VideoAdData videoAdData, VideoAdRecord videoAdRecord = null)
		{
			if (videoAdRecord == null)
			{
				// When no record is passed in, the stored one for this ad type is fetched from
				// user data.
				videoAdRecord = CdGameManager.Instance.userData.GetVideoAdRecord(videoAdData.videoAdType);
			}

			return isBonusActiveAtTime(videoAdData, videoAdRecord, DateTime.Now);
		}

		public bool isBonusActiveAtTime(VideoAdData videoAdData, VideoAdRecord videoAdRecord, DateTime currentTime)
		{
			// The active window runs from startTime to startTime plus activeSeconds, both ends
			// included; a start at t with 600 active seconds stays active through t+600.
			DateTime activeEndTime = videoAdRecord.startTime.AddSeconds(videoAdData.activeSeconds);

			return activeEndTime >= currentTime && videoAdRecord.startTime <= currentTime;
		}

		public bool isBonusOnCooldown(VideoAdData videoAdData, VideoAdRecord videoAdRecord = null)
		{
			if (videoAdRecord == null)
			{
				videoAdRecord = CdGameManager.Instance.userData.GetVideoAdRecord(videoAdData.videoAdType);
			}

			DateTime activeEndTime = videoAdRecord.startTime.AddSeconds(videoAdData.activeSeconds);
			// Cooldown follows the active window; with 600 active and 3600 cooldown seconds it
			// runs from start+600 to start+4200.
			DateTime cooldownEndTime = videoAdRecord.startTime.AddSeconds(videoAdData.activeSeconds + videoAdData.cooldownSeconds);

			return cooldownEndTime >= DateTime.Now && activeEndTime <= DateTime.Now;
		}

		public bool isBonusAvailable(VideoAdData videoAdData, VideoAdRecord videoAdRecord = null)
		{
			if (videoAdRecord == null)
			{
				videoAdRecord = CdGameManager.Instance.userData.GetVideoAdRecord(videoAdData.videoAdType);
			}

			DateTime cooldownEndTime = videoAdRecord.startTime.AddSeconds(videoAdData.activeSeconds + videoAdData.cooldownSeconds);

			// A bonus is available only once its cooldown has passed and the ad service has an ad
			// ready.
			return VideoAds.instance.IsAdvertisementReadyToPlay() && cooldownEndTime <= DateTime.Now;
		}

		public TimeSpan GetRemainingTimeSpan(DateTime endTime, VideoAdData videoAdData, VideoAdRecord videoAdRecord = null)
		{
			if (videoAdRecord == null)
			{
				videoAdRecord = CdGameManager.Instance.userData.GetVideoAdRecord(videoAdData.videoAdType);
			}

			DateTime activeEndTime = videoAdRecord.startTime.AddSeconds(videoAdData.activeSeconds);
			// Gives the time from the passed moment to the end of the active window; the result is
			// negative after the window ends.
			return activeEndTime - endTime;
		}

		public bool PlayAd(VideoAdType videoAdType)
		{
			// Looks up the ad data for the type and passes it to the overload below.
			return PlayAd(Singleton<DataManager>.Instance.videoAdSettings.GetVideoAdData(videoAdType));
		}

		public bool PlayAd(VideoAdData videoAdData)
		{
			// Refuses while another ad is playing or no ad is ready, and returns false without
			// subscribing.
			if (!playingAd && VideoAds.instance.IsAdvertisementReadyToPlay())
			{
				playingAd = true;

				// Remembered so the exit handler knows which reward to grant.
				_currentVideoAdData = videoAdData;

				VideoAds.instance.OnVideoAdExit += HandleVideoAdExit;
				VideoAds.instance.PlayAdvertisement();

				return true;
			}

			return false;
		}

		public void DisablePopups()
		{
			_disablePopups = true;
		}

		public void EnablePopups()
		{
			_disablePopups = false;
		}

		public bool arePopupsDisabled()
		{
			return _disablePopups;
		}

		public void CooldownAd(VideoAdType videoAdType)
		{
			VideoAdData videoAdData = Singleton<DataManager>.Instance.videoAdSettings.GetVideoAdData(videoAdType);
			VideoAdRecord record = CdGameManager.Instance.userData.GetVideoAdRecord(videoAdType);
			// Moves the start back by activeSeconds, so the active window has just ended and the
			// full cooldown begins now.
			record.startTime = DateTime.Now.AddSeconds(-videoAdData.activeSeconds);
			// Writes the changed record back through user data.
			CdGameManager.Instance.userData.AddVideoAdRecord(record);
		}

		public void ActivateVideoAdReward()
		{
			VideoAdRecord record = CdGameManager.Instance.userData.GetVideoAdRecord(_currentVideoAdData.videoAdType);

			// Starting now opens the active window, which the active and cooldown checks read.
			record.startTime = DateTime.Now;

			CdGameManager.Instance.userData.AddVideoAdRecord(record);

			// The critter ad types grant an item; the multiplier types only report an event, and
			// their effect comes from the start time.
			if (_currentVideoAdData.videoAdType == VideoAdType.CharacterOfTheDayVideoAd || _currentVideoAdData.videoAdType == VideoAdType.FreeCrateVideoAd)
			{
				// An ad type with no reward item still has its start time updated above but grants
				// nothing.
				if (_currentVideoAdData.reward != null)
				{
					VideoAdEvent videoAdEvt = new VideoAdEvent("critter", _currentVideoAdData.reward.Name, VideoAds.instance.ProvidersInfo);
					Mentor.Instance.SendEvent(videoAdEvt);

					// sinkId joins a prefix with the reward name and is passed to GiveToPlayer
					// along with the ad type's name.
					string sinkId = "videoads_" + _currentVideoAdData.reward.Name;
					_currentVideoAdData.reward.GiveToPlayer(sinkId, _currentVideoAdData.videoAdType.ToString(), _currentVideoAdData.reward.Name);
				}
			}
			else if (_currentVideoAdData.videoAdType == VideoAdType.GrowDurationMultiplierVideoAd || _currentVideoAdData.videoAdType == VideoAdType.EpsMultiplierVideoAd)
			{
				// Multiplier ads report the ad's description rather than a reward name.
				VideoAdEvent videoAdEvt = new VideoAdEvent("tv", _currentVideoAdData.description, VideoAds.instance.ProvidersInfo);
				Mentor.Instance.SendEvent(videoAdEvt);
			}
		}

		#endregion
	}
}
