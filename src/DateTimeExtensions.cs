using System;
using System.Security;

/// <summary>
/// Date math that clamps to the DateTime limits instead of throwing on overflow.
/// </summary>
public static class DateTimeExtensions {


	/// <summary>
	/// Returns a new DateTime that subtracts a specified time interval from this instance with limits to max/min (no exceptions thrown)
	/// </summary>
	/// <param name="timeSpan">Time interval</param>
	/// <returns>A DateTime that substracts the value of this instance by the specified time interval</returns>
	public static DateTime SafeSubtract(this DateTime self, TimeSpan timeSpan) {
		try {
			return self.Subtract(timeSpan);
		} catch( ArgumentOutOfRangeException ) {
			// A past-the-minimum result clamps. Example: DateTime.MinValue minus one day gives
			// MinValue. A negative span that goes past the maximum gives MaxValue.
			return(timeSpan.TotalMilliseconds >= 0) ? DateTime.MinValue : DateTime.MaxValue;
		} catch(Exception ex) {
			throw ex;
		}
	}

	/// <summary>
	/// Returns a new DateTime that adds a specified time interval to this instance with limits to max/min (no exceptions thrown)
	/// </summary>
	/// <param name="timeSpan">Time interval</param>
	/// <returns>A DateTime that adds the value of this instance by the specified time interval</returns>
	public static DateTime SafeAdd(this DateTime self, TimeSpan timeSpan) {
		try {
			return self.Add(timeSpan);
		} catch( ArgumentOutOfRangeException ) {
			// Mirrors SafeSubtract. MaxValue plus one day stays MaxValue.
			return(timeSpan.TotalMilliseconds >= 0) ? DateTime.MaxValue : DateTime.MinValue;
		} catch(Exception ex) {
			throw ex;
		}
	}
}
