/*
 * Schedules and clears device notifications through the VoxelBusters notification service, so that
 * nothing stays scheduled while the app is in the foreground. Initialize and every resume cancel
 * and clear all local notifications. Every pause or quit rebuilds the set from inspector text and
 * the game manager's user data: the next free crate, timed come-back reminders, silver and gold
 * crate goals, and an unfinished tutorial. Each notification goes through CreateLocalNotification,
 * which builds the per-platform payload and moves the fire time into the configured daily hour
 * window. Static service events are hooked in OnEnable, unhooked in OnDisable, and only logged.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using ElriNix;
using SoltaVex.Services.Mentor;
using SoltaVex.Core;
using VoxelBusters.NativePlugins;
using VoxelBusters.Utility;

namespace QuestForBuds {
	public class NotificationPlugin : EtSingletonComponent<NotificationPlugin> {

        #region Nested classes
        [System.Serializable]
        public class NotificationData {
            public string message = string.Empty;
            [Tooltip ("Android Only")]
            public string androidTitle = string.Empty;
            public float delayInSeconds;
            public bool repeatDaily;
        }
        #endregion

		#region Properties

        [Header("General Settings")]
		[SerializeField]
		[EnumMaskField (typeof (NotificationType))]
		private NotificationType _notificationTypes = (NotificationType.Alert | NotificationType.Badge | NotificationType.Sound);
        /// <summary>
        /// Hours of the day as fractions, so 21.5 means 21:30; ForceAlertRestrictions multiplies
        /// them by 3600 to get seconds after midnight.
        /// </summary>
        [SerializeField]
        [Range (00f, 23.99f)]
        [Tooltip ("Minimum time of operation. Earilest notification will be sent at this time of day.")]
        private float _minHour;
        [SerializeField]
        [Range (00f, 23.99f)]
        [Tooltip ("Maxmimum time of operation. Latest notification will be sent before this time of day, else its bumped to tomorrow.")]
        private float _maxHour = 23.99f;

        [Header("Android Settings")]
			[SerializeField]
        [Tooltip ("Android only, appears in notification. Icon file name should include extension and be located in Assets/PluginResources/NativePlugins/Android.")]
        private string _largeIconName = string.Empty;
			[SerializeField]
        [Tooltip ("Plays when notification is received. Sound file name should include extension. For Android it should be located in Assets/PluginResources/NativePlugins/Android.")]
        private string _soundFileName = string.Empty;

        [Header("iOS Settings")]
			[SerializeField]
        [Tooltip ("CURRENTLY NOT WORKING. iOS only, appears after user clicks notification. Image file name should include extension and be located in Assets/PluginResources.")]
        private string _launchImageName = string.Empty;

        [Header ("Free Crates Notifications")]
        [Space]
			[SerializeField]
        private string _freeCratesAlertMessage = string.Empty;
        [Tooltip ("Android Only")]
			[SerializeField]
        private string _freeCratesAlertTitle = string.Empty;

        [Header ("Silver and Gold Crate Notifications")]
        [Space]
			[SerializeField]
        private string _silverCrateUnlockedMessage = string.Empty;
        [Tooltip ("Android Only")]
			[SerializeField]
        private string _silverCrateUnlockedTitle = string.Empty;
			[SerializeField]
        private string _goldCrateUnlockedMessage = string.Empty;
        [Tooltip ("Android Only")]
			[SerializeField]
        private string _goldCrateUnlockedTitle = string.Empty;

        /// <summary>
        /// Read through Count without a null check in RegisterLocalNotifications, so the serialized
        /// list must exist, even if empty.
        /// </summary>
        [Space]
        [SerializeField]
        [Tooltip ("Notifications sent at a particular time to bring player back to the game.")]
        private List<NotificationData> _comeBackAfterTimeNotifications;

        [Header ("Tutorial completion notification")]
        [Space]
            [SerializeField]
        private string _tutorialCompletionReminderMessage = string.Empty;
            /// <summary>
            /// Seconds after pause or quit at which the tutorial reminder fires; 1800 is half an
            /// hour.
            /// </summary>
            [SerializeField]
        private float _tutorialCompletionReminderDelayInSec = 1800.0f;

        #endregion

        /// <summary>
        /// Fallback title for crate-goal notifications whose own title is left empty.
        /// </summary>
        private const string _defaultTitle = "Hey Farmer!";

		#region Methods
        public void Initialize()
        {
            NPBinding.NotificationService.RegisterNotificationTypes(_notificationTypes);

            // For push notifications
            RegisterForRemoteNotifications(true);

            // Cancelling and clearing at startup removes reminders scheduled by the last pause or
            // quit, which would otherwise still fire while the player is in the game.
            NPBinding.NotificationService.CancelAllLocalNotification();
            NPBinding.NotificationService.ClearNotifications();
        }

        /// <summary>
        /// Static toggle between registering and unregistering for remote pushes; Initialize always
        /// passes true.
        /// </summary>
        public static void RegisterForRemoteNotifications(bool yes)
        {
            if (yes)
            {
                NPBinding.NotificationService.RegisterForRemoteNotifications();
            }
            else
            {
                NPBinding.NotificationService.UnregisterForRemoteNotifications();
            }
        }

        #region Event Listeners
        /// <summary>
        /// The service events are static, so each handler added here is removed in OnDisable;
        /// otherwise the static delegates would keep a reference to this component and call into it
        /// after it is disabled or destroyed.
        /// </summary>
        void OnEnable()
        {
            NotificationService.DidFinishRegisterForRemoteNotificationEvent += DidFinishRegisterForRemoteNotificationEvent;
            NotificationService.DidLaunchWithLocalNotificationEvent += DidLaunchWithLocalNotificationEvent;
            NotificationService.DidLaunchWithRemoteNotificationEvent += DidLaunchWithRemoteNotificationEvent;
            NotificationService.DidReceiveLocalNotificationEvent += DidReceiveLocalNotificationEvent;
            NotificationService.DidReceiveRemoteNotificationEvent += DidReceiveRemoteNotificationEvent;
        }

        void OnDisable()
        {
            NotificationService.DidFinishRegisterForRemoteNotificationEvent -= DidFinishRegisterForRemoteNotificationEvent;
            NotificationService.DidLaunchWithLocalNotificationEvent -= DidLaunchWithLocalNotificationEvent;
            NotificationService.DidLaunchWithRemoteNotificationEvent -= DidLaunchWithRemoteNotificationEvent;
            NotificationService.DidReceiveLocalNotificationEvent -= DidReceiveLocalNotificationEvent;
            NotificationService.DidReceiveRemoteNotificationEvent -= DidReceiveRemoteNotificationEvent;
        }
        #endregion

        private void OnApplicationPause(bool paused)
		{
            // Pausing schedules the full set for the time the player is away, and resuming wipes
            // it, so reminders only reach a player who is not in the app.
            if (paused)
            {
                RegisterLocalNotifications();
            }
            else
            {
                // This should be called as soon as the application becomes active so that the user isn't still receiving notifications after the application is active.
                NPBinding.NotificationService.CancelAllLocalNotification();
                NPBinding.NotificationService.ClearNotifications();
            }
		}

        protected override void OnApplicationQuit()
        {
            base.OnApplicationQuit();

            // Schedules the same set a pause would, after the base singleton's quit handling has
            // run.
            RegisterLocalNotifications();
        }



        #region Notification Registration
        /// <summary>
        /// Steps run in order and several return early. Without both free-crate strings, or without
        /// user data, nothing at all is scheduled. A missing crate goal or goal index ends the
        /// method before the tutorial reminder is reached.
        /// </summary>
        private void RegisterLocalNotifications()
        {
            // CHECK AVAILABLE DATA
            if (string.IsNullOrEmpty(_freeCratesAlertMessage) ||
                string.IsNullOrEmpty(_freeCratesAlertTitle))
                return;

            if (EtSingletonComponent<CdGameManager>.Instance.userData == null)
                return;


			// FREE CRATES NOTIFICATIONS
            if (0 == EtSingletonComponent<CdGameManager>.Instance.userData.stackedFreeCratesCount &&
                DateTime.MinValue != EtSingletonComponent<CdGameManager>.Instance.userData.nextFreeCrateTime)
            {
                // Only reached when no free crates are stacked and nextFreeCrateTime is not
                // DateTime.MinValue. The alert fires minutesToAcquireFreeCrate minutes after that
                // time: for example, 14:00 plus 30 minutes gives 14:30, before the hour window is
                // applied.
                DateTime alertDate = EtSingletonComponent<CdGameManager>.Instance.userData.nextFreeCrateTime;
				CreateLocalNotification(_freeCratesAlertTitle, _freeCratesAlertMessage, alertDate.AddMinutes(EtSingletonComponent<CdGameManager>.Instance.minutesToAcquireFreeCrate), false);
			}

            // COME BACK AFTER TIME NOTIFICATIONS
            for (int i = 0; i < _comeBackAfterTimeNotifications.Count; i++)
            {
                // Delays count from the moment of scheduling, that is the pause or quit.
                // androidTitle is passed as the alert title, which CreateLocalNotification only
                // sets on the Android properties.
                DateTime when = DateTime.Now.AddSeconds(_comeBackAfterTimeNotifications[i].delayInSeconds);

                CreateLocalNotification(_comeBackAfterTimeNotifications[i].androidTitle,
                                        _comeBackAfterTimeNotifications[i].message,
                                        when,
                                        _comeBackAfterTimeNotifications[i].repeatDaily);
            }

            // CRATE UNLOCK NOTIFICATIONS
            int currentLevel = (int) EtSingletonComponent<CdGameManager>.Instance.userData.wallet.GetAmount(CurrencyType.AscensionLevel);
            // The player's ascension level, cast from the wallet's float amount, selects the crate
            // goal data for that level.
            CrateGoalData crateGoalData = EtSingletonComponent<CdDatabaseDataProvider>.Instance.LevelProgression.GetCrateGoalByLevel(currentLevel);

            if (crateGoalData == null)
                return;

            if (!crateGoalData.currentGoalIndex.HasValue)
                return;

            if (crateGoalData.currentGoalIndex.HasValue)
            {
                int goalIndex = crateGoalData.currentGoalIndex.Value;

                // GetGoal(1) feeds the silver notification and GetGoal(2) the gold one: an index
                // of 0 or 1 schedules both, 2 schedules only gold, and anything higher schedules
                // neither. An empty title falls back to _defaultTitle, while an empty message
                // skips that crate.
                if (1 >= goalIndex && !string.IsNullOrEmpty(_silverCrateUnlockedMessage))
                {
                    float investedBudsTarget = crateGoalData.GetGoal(1);
                    string title = string.IsNullOrEmpty(_silverCrateUnlockedTitle) ? _defaultTitle : _silverCrateUnlockedTitle;

                    CreateBudTargetNotification(investedBudsTarget, title, _silverCrateUnlockedMessage);
                }

                if (2 >= goalIndex && !string.IsNullOrEmpty(_goldCrateUnlockedMessage))
                {
                    float investedBudsTarget = crateGoalData.GetGoal(2);
                    string title = string.IsNullOrEmpty(_goldCrateUnlockedTitle) ? _defaultTitle : _goldCrateUnlockedTitle;

                    CreateBudTargetNotification(investedBudsTarget, title, _goldCrateUnlockedMessage);
                }
            }

            // TUTORIAL REMINDERS
            CdGameManager gameManager = EtSingletonComponent<CdGameManager>.instance;
            if (!gameManager.isTutorialComplete &&
                !string.IsNullOrEmpty(_tutorialCompletionReminderMessage))
            {
                // Fires _tutorialCompletionReminderDelayInSec after now; for example, 1800 seconds
                // after a pause at 10:00 gives 10:30, which is then shifted into the hour window
                // by CreateLocalNotification.
                DateTime alertDate = DateTime.Now.AddSeconds(_tutorialCompletionReminderDelayInSec);
                CreateLocalNotification("Hey Farmer!", _tutorialCompletionReminderMessage, alertDate);
                Debug.Log("Registering tutorial completion reminder, scheduled at " + alertDate);
            }
        }

        /// <summary>
        /// Estimates when the player could reach the invested-buds target and schedules one
        /// notification for then. Nothing is scheduled if the title or message is empty, if
        /// invested plus available buds already exceed the target, or if the kept cost or the
        /// returned duration is not positive.
        /// </summary>
        private void CreateBudTargetNotification(float investedBudsTarget, string title, string message)
        {
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(message))
                return;

            float investedBuds = 0.0f;
            investedBuds = EtSingletonComponent<CdGameManager>.Instance.userData.wallet.GetAmount(CurrencyType.InvestedCash);
            float availableBuds = 0.0f;
            availableBuds = EtSingletonComponent<CdGameManager>.Instance.userData.wallet.GetAmount(CurrencyType.Game);

            // Example: target 1000, invested 300 and available 200 leave 500 to go; a result of
            // exactly 0 still continues.
            float budsRequiredToGo = investedBudsTarget - investedBuds - availableBuds;
            if (budsRequiredToGo < 0.0f)
                return;

            // notion of where to best apply our current buds
            float cumulativeCostSavings = 0.0f;

            // For each plant, progression rises one level at a time from the next level until the
            // cost of upgrading from the current level reaches the remaining buds; the largest
            // such cost over all plants is kept. With 500 to go and costs of 200, 450 and 700 for
            // one, two and three levels, a plant settles at three levels with 700.
            foreach (PlantController plantController in EtSingletonComponent<CdGameManager>.instance.plantControllers)
            {
                // start at the next level
                int bestprogression = plantController.plantData.progression + 1;
                float totalCost = plantController.plantData.strainCardData.GetTotalCost(plantController.plantData.progression, bestprogression);

                // move progression up until the cost covers the remaining buds
                while (totalCost < budsRequiredToGo)
                {
                    bestprogression++;
                    totalCost = plantController.plantData.strainCardData.GetTotalCost(plantController.plantData.progression, bestprogression);
                }

                // best possible solution, completion time for this plant
                if (cumulativeCostSavings < totalCost)
                    cumulativeCostSavings = totalCost;
            }

            if (cumulativeCostSavings > 0.0f)
            {
                // The game manager turns the kept cost into a duration in seconds, and a result of
                // zero or less schedules nothing.
                int reqDuration = EtSingletonComponent<CdGameManager>.instance.RequiredDurationInSecondsToReachBudsTarget(cumulativeCostSavings);
                if (reqDuration > 0)
                {
                    // The target time is taken from the game's TimeService, while the other
                    // notifications use DateTime.Now.
                    DateTime target = SoltaVex.Services.Time.TimeService.instance.now.AddSeconds(reqDuration);

                    // The expected payout up to the target time is only computed for the log line
                    // below.
                    float expectedIncome = 0.0f;
                    foreach (PlantController plantController in EtSingletonComponent<CdGameManager>.instance.plantControllers)
                        expectedIncome += plantController.ComputePayout(target, reqDuration);

                    Debug.Log ("Notifications: invested=" + investedBuds.ToString () + " available=" + availableBuds.ToString () + " remaining=" + budsRequiredToGo.ToString () + " cumulativeCosts=" + cumulativeCostSavings.ToString () + " reqSeconds=" + reqDuration.ToString () + " scheduled@" + target.ToString () + " expectedPayout=" + expectedIncome.ToString ());

                    CreateLocalNotification(title, message, target);
                }
            }
        }

		/// <summary>
		/// Builds Android and iOS properties, applies the hour window to the fire date, and
		/// schedules the alert, returning the string the service gives back. The optional icon,
		/// launch image and sound are only set when their names are non-empty.
		/// </summary>
		public string CreateLocalNotification(string alertTitle, string alertMessage, DateTime alertDate, bool repeatDaily = false) 
		{
			// ANDROID
			var androidProperties = new CrossPlatformNotification.AndroidSpecificProperties();
			
			androidProperties.ContentTitle	= alertTitle;
			androidProperties.TickerText	= "{TickerText}";
			androidProperties.Tag			= "{Tag}";		//unique identifier
			if(_largeIconName != null && _largeIconName != string.Empty)
			{
				androidProperties.LargeIcon = _largeIconName;
			}

			// IOS
			var iosProperties = new CrossPlatformNotification.iOSSpecificProperties();
			
			// Each scheduled alert sets the iOS badge to 1.
			iosProperties.BadgeCount	= 1;
			iosProperties.HasAction		= false;
			iosProperties.AlertAction	= "{ActionText}";
            if(_launchImageName != null && _launchImageName != string.Empty)
			{
				iosProperties.LaunchImage = _launchImageName;
			}
			
			// COMMON NOTIFICATION PARAMS AND ADDING IOS AND ANDROID SPECIFIC
			var alert = new CrossPlatformNotification();

            alertDate = ForceAlertRestrictions (alertDate);
			alert.FireDate = alertDate;
			alert.AlertBody = alertMessage;
			// repeatDaily maps to a daily repeat interval; within this class only come-back
			// reminders ever pass true.
			alert.RepeatInterval = (repeatDaily?eNotificationRepeatInterval.DAY:eNotificationRepeatInterval.NONE);
            if(_soundFileName != null && _soundFileName != string.Empty)
			{
				alert.SoundName = _soundFileName;
			}

			alert.AndroidProperties = androidProperties;
			alert.iOSProperties = iosProperties;

			// LET IT LOOSE!
            return NPBinding.NotificationService.ScheduleLocalNotification(alert);
		}

        /// <summary>
        /// Keeps the fire time between _minHour and _maxHour of its day. A time after the max moves
        /// to the min hour of the next day, and a time before the min moves forward to the min on
        /// the same day. With min 9 and max 21, 22:30 (81000 s) gains 86400 - 81000 + 32400 = 37800
        /// s, landing on 09:00 next day; 07:00 gains 7200 s to reach 09:00. Both checks use the
        /// original secondsIntoDay, so at most one shift applies when min is below max.
        /// </summary>
        public DateTime ForceAlertRestrictions (DateTime alertDate)
        {
            DateTime date = alertDate;

            float secondsIntoDay = date.Hour * 60f * 60f + date.Minute * 60f + date.Second;
            float maxSeconds = _maxHour * 60f * 60f;
            float minSeconds = _minHour * 60f * 60f;

            if (secondsIntoDay > maxSeconds)
                date = date.AddSeconds (24f * 60f * 60f - secondsIntoDay + minSeconds);

            // if earlier than the min, push the time to the min
            if (secondsIntoDay < minSeconds)
                date = date.AddSeconds (minSeconds - secondsIntoDay); 

            return date;
        }
        #endregion


		#region Notification Events
		/// <summary>
		/// Only the error is logged; the device token is not stored.
		/// </summary>
		void DidFinishRegisterForRemoteNotificationEvent (string _deviceToken, string _error)
		{
			if (_error != null) {
				Debug.Log ("VoxelBusters Remote Notification System: " + _error);
			}
		}


		/// <summary>
		/// This and the remaining handlers only log the notification body.
		/// </summary>
		void DidLaunchWithLocalNotificationEvent (CrossPlatformNotification _notification)
		{
			Debug.Log("Launched from local notification!\n" + _notification.AlertBody);
		}

		void DidLaunchWithRemoteNotificationEvent (CrossPlatformNotification _notification)
		{
			Debug.Log("Launched from remote notification!\n" + _notification.AlertBody);
		}

		void DidReceiveLocalNotificationEvent (CrossPlatformNotification _notification)
		{
			Debug.Log("Received local notification!\n" + _notification.AlertBody);
		}

		void DidReceiveRemoteNotificationEvent (CrossPlatformNotification _notification)
		{
			Debug.Log("Received remote notification!\n" + _notification.AlertBody);
		}
		#endregion
		#endregion
	}
}
