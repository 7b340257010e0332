/*
 * Reports remote-notification registration; the shown check always answers false.
 */
using UnityEngine;

namespace SoltaVex.Services.Notifications
{
	public class NotificationUtils
	{
		public NotificationUtils ()
		{
		}

		public static bool IsRegisteredForRemoteNotifications()
		{
			return false;
		}
	}
}
