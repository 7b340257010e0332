// Stand-in for the VoxelBusters Cross Platform Native Plugins (notifications, utility, settings) that the game
// vendors. No device is here: the notification service keeps the scheduled local notifications in a list (read it
// through ScheduledNotifications), delivers none, and has no push service to register with, so remote registration
// ends in an error, as NotificationUtils.IsRegisteredForRemoteNotifications reports. Like the plug-in, NPBinding is a
// hidden object that carries the services; a new scene-less start (UnityStandIn.Engine.Reset) begins with a new one.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    [Flags]
    public enum NotificationType
    {
        Badge = 1,
        Sound = 2,
        Alert = 4
    }

    public enum eNotificationRepeatInterval
    {
        NONE,
        DAY
    }

    public class CrossPlatformNotification
    {
        public class AndroidSpecificProperties
        {
            public string ContentTitle { get; set; }
            public string TickerText { get; set; }
            public string Tag { get; set; }
            public string LargeIcon { get; set; }
        }

        public class iOSSpecificProperties
        {
            public string AlertAction { get; set; }
            public bool HasAction { get; set; }
            public int BadgeCount { get; set; }
            public string LaunchImage { get; set; }
        }

        public string AlertBody { get; set; }
        public DateTime FireDate { get; set; }
        public eNotificationRepeatInterval RepeatInterval { get; set; }
        public string SoundName { get; set; }
        public AndroidSpecificProperties AndroidProperties { get; set; }
        public iOSSpecificProperties iOSProperties { get; set; }
    }

    public class NotificationService : MonoBehaviour
    {
        public delegate void RegisterForRemoteNotificationCompletion(string _deviceToken, string _error);
        public delegate void ReceivedNotificationResponse(CrossPlatformNotification _notification);

        public static event RegisterForRemoteNotificationCompletion DidFinishRegisterForRemoteNotificationEvent;
        // Raised by a device when a notification arrives or opens the app; nothing is delivered here.
#pragma warning disable 67
        public static event ReceivedNotificationResponse DidLaunchWithLocalNotificationEvent;
        public static event ReceivedNotificationResponse DidLaunchWithRemoteNotificationEvent;
        public static event ReceivedNotificationResponse DidReceiveLocalNotificationEvent;
        public static event ReceivedNotificationResponse DidReceiveRemoteNotificationEvent;
#pragma warning restore 67

        readonly List<CrossPlatformNotification> _scheduled = new List<CrossPlatformNotification>();

        /// <summary>The local notifications scheduled and not cancelled, in the order scheduled.</summary>
        public ReadOnlyCollection<CrossPlatformNotification> ScheduledNotifications { get { return _scheduled.AsReadOnly(); } }
        public NotificationType RegisteredNotificationTypes { get; private set; }

        public void RegisterNotificationTypes(NotificationType _notificationTypes) { RegisteredNotificationTypes = _notificationTypes; }

        /// <summary>Returns the new notification's id.</summary>
        public string ScheduleLocalNotification(CrossPlatformNotification _notification)
        {
            _scheduled.Add(_notification);
            return Guid.NewGuid().ToString("N");
        }

        public void CancelAllLocalNotification() { _scheduled.Clear(); }

        /// <summary>Clears the delivered notifications from the tray; none is ever delivered here.</summary>
        public void ClearNotifications() { }

        public void RegisterForRemoteNotifications()
        {
            if (DidFinishRegisterForRemoteNotificationEvent != null)
                DidFinishRegisterForRemoteNotificationEvent(null, "Remote notifications are not available: no push service.");
        }

        public void UnregisterForRemoteNotifications() { }
    }

    public class Utility : MonoBehaviour
    {
        /// <summary>Opens the app's store page (the Android form of the link).</summary>
        public void OpenStoreLink(string _applicationID) { UnityEngine.Application.OpenURL("market://details?id=" + _applicationID); }
    }

    public class NPBinding : MonoBehaviour
    {
        static NPBinding _instance;
        NotificationService _notificationService;
        Utility _utility;

        static NPBinding Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("NPBinding");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<NPBinding>();
                    _instance._notificationService = go.AddComponent<NotificationService>();
                    _instance._utility = go.AddComponent<Utility>();
                }
                return _instance;
            }
        }

        public static NotificationService NotificationService { get { return Instance._notificationService; } }
        public static Utility Utility { get { return Instance._utility; } }
    }

    public class ApplicationSettings
    {
        /// <summary>The app's id on its store; on Android that is the package name.</summary>
        public string StoreIdentifier { get { return UnityEngine.Application.identifier; } }
    }

    public static class NPSettings
    {
        static readonly ApplicationSettings _application = new ApplicationSettings();
        public static ApplicationSettings Application { get { return _application; } }
    }
}

namespace VoxelBusters.Utility
{
    /// <summary>Shows an enum field as a mask in the inspector; no inspector here.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumMaskFieldAttribute : PropertyAttribute
    {
        public Type EnumType { get; private set; }
        public EnumMaskFieldAttribute(Type _enumType) { EnumType = _enumType; }
    }

    public static class PlayerSettings
    {
        /// <summary>The app's version as the player was built with it.</summary>
        public static string GetBundleVersion() { return UnityEngine.Application.version; }
    }
}
