using System;

namespace SoltaVex.Services.Time
{
	/// <summary>
	/// A trigger of the TimeService: calls back once the service clock reaches scheduledTime, or every
	/// (end - start) when it repeats.
	/// </summary>
	public class Timer
	{
		public DateTime startTime { get; internal set; }
		public DateTime scheduledTime { get; internal set; }
		public Action callback { get; internal set; }
		public bool repeat { get; internal set; }
		public bool isActive { get; internal set; }

		/// <summary>
		/// Time left before the callback; zero once fired or cancelled.
		/// </summary>
		public TimeSpan remainingTime
		{
			get
			{
				if (!isActive) return TimeSpan.Zero;
				TimeSpan left = scheduledTime - TimeService.instance.now;
				return left > TimeSpan.Zero ? left : TimeSpan.Zero;
			}
		}
	}
}
