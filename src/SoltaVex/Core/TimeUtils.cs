using System;

namespace SoltaVex.Core
{
	/// <summary>
	/// Class is used to have some better handling of time utilities, 
	/// and also how to store it.
	/// </summary>
	public class TimeUtils {

		public TimeUtils () {
		}

		public static long GetUnixTimeStampInSeconds () {
			DateTime unixTimeStart = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Cast truncates fractional seconds, e.g. 1.9 s after the epoch gives 1.
			return (long)(DateTime.UtcNow - unixTimeStart).TotalSeconds;
		}

		public static long GetUnixTimeStampInMilliseconds () {
			DateTime unixTimeStart = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			return (long)(DateTime.UtcNow - unixTimeStart).TotalMilliseconds;
		}

		/// <summary>
		/// The result is in UTC; a value outside the DateTime range makes AddSeconds throw.
		/// </summary>
		public static DateTime UnixTimeStampToDateTime (double unixTimeStampInSeconds)
		{
			DateTime dtDateTime = new DateTime(1970,1,1,0,0,0,0,System.DateTimeKind.Utc);
			dtDateTime = dtDateTime.AddSeconds( unixTimeStampInSeconds );
			return dtDateTime;
		}
	}
}
