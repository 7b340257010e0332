/*
 * Holds inspector references to the Mentor, notification, billing and video ad components and
 * starts them in turn. A separate call gives error reporting the player's ID as its Crashlytics
 * user identifier.
 */
using UnityEngine;
using ElriNix;
using SoltaVex.Core;
using SoltaVex.Services.Mentor;
using SoltaVex.Services;
using Fabric.Crashlytics;

namespace QuestForBuds {
	public class PluginManager : MonoBehaviour {
		#region Properties
		[SerializeField]
		private MentorPlugin _mentorPlugin;
		public MentorPlugin mentorPlugin { get {return _mentorPlugin;} }
		
		[SerializeField]
		private NotificationPlugin _notificationPlugin;
		
		[SerializeField]
		private BillingPlugin _billingPlugin;

		[SerializeField]
		private VideoAdsManager _videoAdsManager;
		#endregion

		#region Methods
		public void InitializeErrorReporting() {
			Crashlytics.SetUserIdentifier(PlayerID.GetPlayerID());
		}
		
		public void Initialize() {
			// Mentor starts first, so its session-begin event is sent before the other plugins
			// initialize.
			_mentorPlugin.Initialize();
			
			_notificationPlugin.Initialize();
			
			_billingPlugin.Initialize();

			_videoAdsManager.Initialize();
		}
		#endregion
	}
}
