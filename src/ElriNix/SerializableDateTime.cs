/*
 * Stores a DateTime as seven integer properties in the GSObject store so it can be serialized, and
 * rebuilds the value with ToDateTime. Each getter passes the matching component of
 * DateTime.MinValue as its fallback, so an unset object reads as year 1, month 1, day 1 at
 * midnight. Only whole milliseconds are kept; finer ticks and the DateTime's Kind are dropped.
 */
using System;
using SoltaVex.GenericStore;

namespace ElriNix
{
	public class SerializableDateTime : GSObject
	{
		
	#region Properties

		public int year { 
			get { return GetProperty<int>( DateTime.MinValue.Year, "year" ); } 
			set { SetProperty<int>( value, "year" ); }
		}

		public int month { 
			get { return GetProperty<int>( DateTime.MinValue.Month, "month" ); } 
			set { SetProperty<int>( value, "month" ); }
		}

		public int day { 
			get { return GetProperty<int>( DateTime.MinValue.Day, "day" ); } 
			set { SetProperty<int>( value, "day" ); }
		}

		public int hour { 
			get { return GetProperty<int>( DateTime.MinValue.Hour, "hour" ); } 
			set { SetProperty<int>( value, "hour" ); }
		}

		public int minute { 
			get { return GetProperty<int>( DateTime.MinValue.Minute, "minute" ); } 
			set { SetProperty<int>( value, "minute" ); }
		}

		public int second { 
			get { return GetProperty<int>( DateTime.MinValue.Second, "second" ); } 
			set { SetProperty<int>( value, "second" ); }
		}

		public int millisecond { 
			get { return GetProperty<int>( DateTime.MinValue.Millisecond, "millisecond" ); } 
			set { SetProperty<int>( value, "millisecond" ); }
		}

	#endregion


	#region Constructors

		public SerializableDateTime()
		{
		}

		/// <summary>
		/// Copies each component separately, so the stored fields describe the input's own local or
		/// UTC clock reading without recording which it was.
		/// </summary>
		public SerializableDateTime( DateTime pDateTime )
		{
			year = pDateTime.Year;
			month = pDateTime.Month;
			day = pDateTime.Day;

			hour = pDateTime.Hour;
			minute = pDateTime.Minute;
			second = pDateTime.Second;
			millisecond = pDateTime.Millisecond;
		}

	#endregion

		/// <summary>
		/// The result has Kind Unspecified. Stored values outside DateTime's valid ranges, such as
		/// month 13, make the constructor throw ArgumentOutOfRangeException.
		/// </summary>
		public DateTime ToDateTime()
		{
			return new DateTime( year, month, day, hour, minute, second, millisecond );
		}
	}
}
