/*
 * Connects the game to the Mentor analytics service. Initialize builds a fixed configuration,
 * hands it the game manager's user data, attaches a logger, starts the error reporter, and then
 * reports a session start. After that, Unity's pause and quit callbacks become session end and
 * begin events. An install event goes out on request when the user data marks a new install.
 */
using UnityEngine;

using ElriNix;

using SoltaVex.Core;
using SoltaVex.Services.Mentor;

namespace QuestForBuds {
	public class MentorPlugin : MonoBehaviour {
        #region Methods

		public static string FormatString(string input)
		{
			return input;
		}

		/// <summary>
		/// Initialize Mentor.
		/// </summary>
		public void Initialize()
		{
			// Setup must come first, and session events are only sent once Mentor reports that it
			// can send events.
			MentorSetup();

			// app has progressed to final splash, send session began
			SendMentorSessionEvent(false);
		}

		private void OnApplicationPause(bool paused)
		{
			SendMentorSessionEvent(paused);
		}

		private void OnApplicationQuit()
		{
			SendMentorSessionEvent(true);
		}

		/// <summary>
		/// Setup for Mentor.  Pulls from user data.
		/// </summary>
		private void MentorSetup()
		{
			SoltaVex.Services.Mentor.MentorConfig mentorConfig = new MentorConfig ();
			mentorConfig.isDevGame = false;
			mentorConfig.showDebugEvents = false;
			mentorConfig.showEventResponse = false;
			mentorConfig.appId = "YOUR_MENTOR_APP_ID";
			mentorConfig.appSecret = "YOUR_MENTOR_APP_SECRET";
			mentorConfig.clientVersion = UnityEngine.Application.version;
			mentorConfig.platform = "android";
			mentorConfig.platformRevenueCutPercent = 0.30f;

            // Reads the user data from the game manager singleton, so that manager must already
            // exist and hold its data before Initialize runs.
            IMentorUserData userData = EtSingletonComponent<CdGameManager>.Instance.userData;
			
			Mentor.Instance.Setup(mentorConfig, userData);
            Mentor.Instance.AddLogger<MentorLogger>();

            MentorErrorReporter reporter = EtSingletonComponent<MentorErrorReporter>.Instance;
            reporter.Initialize();
		}

		public void SendNewInstallEvent() {
			// If we need to send an install event, now we call it simply.
			if (EtSingletonComponent<CdGameManager>.Instance.userData.newInstall)
            {
				Mentor.Instance.SendEvent(new InstallEvent(InstallEvent.InstallType.New, string.Empty, string.Empty));
            }
		}
		
		private void SendMentorSessionEvent(bool paused) {
			if (Mentor.Instance.canSendEvents) {

				if (paused) {
					Mentor.Instance.SendEvent(new SessionEndEvent(null, null, null));
				}
				else {
					Mentor.Instance.SendEvent(new SessionBeginEvent());
				}
			}
		}
		
        #endregion
    }
}
