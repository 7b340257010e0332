using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoltaVex.Services.Time
{
	/// <summary>
	/// The game's clock and trigger scheduler. It creates its own host object on first use and checks
	/// its triggers every frame, so callbacks run on the main thread.
	/// </summary>
	public class TimeService : MonoBehaviour
	{
		private static TimeService _instance;
		private readonly List<Timer> _timers = new List<Timer>();

		public static TimeService instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject host = new GameObject("TimeService");
					DontDestroyOnLoad(host);
					_instance = host.AddComponent<TimeService>();
				}
				return _instance;
			}
		}

		/// <summary>
		/// The service clock: the device clock.
		/// </summary>
		public DateTime now
		{
			get { return DateTime.Now; }
		}

		public Timer CreateTrigger(DateTime start, DateTime end, Action callback, bool repeat = false)
		{
			Timer timer = new Timer();
			AmendTrigger(timer, start, end, callback, repeat, true);
			return timer;
		}

		/// <summary>
		/// Gives a trigger a new window, callback and repeat mode; a fired or cancelled trigger is armed
		/// again when activate is set.
		/// </summary>
		public void AmendTrigger(Timer timer, DateTime start, DateTime end, Action callback, bool repeat, bool activate = true)
		{
			timer.startTime = start;
			timer.scheduledTime = end;
			timer.callback = callback;
			timer.repeat = repeat;
			if (activate)
			{
				timer.isActive = true;
				if (!_timers.Contains(timer))
				{
					_timers.Add(timer);
				}
			}
		}

		public void CancelTrigger(ref Timer timer)
		{
			if (timer != null)
			{
				timer.isActive = false;
				_timers.Remove(timer);
			}
			timer = null;
		}

		private void Update()
		{
			DateTime current = now;
			foreach (Timer timer in _timers.ToArray())
			{
				if (!timer.isActive || current < timer.scheduledTime)
				{
					continue;
				}
				TimeSpan interval = timer.scheduledTime - timer.startTime;
				if (timer.repeat && interval > TimeSpan.Zero)
				{
					timer.startTime = timer.scheduledTime;
					timer.scheduledTime = timer.scheduledTime + interval;
				}
				else
				{
					timer.isActive = false;
					_timers.Remove(timer);
				}
				try
				{
					if (timer.callback != null)
					{
						timer.callback();
					}
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}
			}
		}
	}
}
