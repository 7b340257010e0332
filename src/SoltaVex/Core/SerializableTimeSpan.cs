using System;
using UnityEngine;

namespace SoltaVex.Core
{
    /// <summary>
    /// Struct wrapper for TimeSpan that provides <see cref="ISerializationCallbackReceiver"/> capabilities for persistent storage.
    /// </summary>
    [Serializable]
    public struct SerializableTimeSpan : ISerializationCallbackReceiver, IComparable, IComparable<SerializableTimeSpan>, IComparable<TimeSpan>,
        IEquatable<SerializableTimeSpan>, IEquatable<TimeSpan>
    {
        [SerializeField]
        private int _seconds;

        [SerializeField]
        private int _minutes;

        [SerializeField]
        private int _hours;

        [SerializeField]
        private int _days;

        /// <summary>
        /// Rebuilt from the four saved fields after deserialization; a default-constructed struct
        /// holds TimeSpan.Zero.
        /// </summary>
        [NonSerialized]
        private TimeSpan _timeSpan;

        /// <summary>
        /// Create a new <see cref="SerializableTimeSpan"/> from a <see cref="System.TimeSpan"/>.
        /// </summary>
        /// <param name="timeSpan"><see cref="System.TimeSpan"/> to instantiate the struct with.</param>
        private SerializableTimeSpan(TimeSpan timeSpan)
        {
            _seconds = timeSpan.Seconds;
            _minutes = timeSpan.Minutes;
            _hours = timeSpan.Hours;
            _days = timeSpan.Days;

            // Example: 1.5 seconds is stored as 1 second, so milliseconds reads 0 afterwards.
            _timeSpan = new TimeSpan(_days, _hours, _minutes, _seconds);
        }

        /// <summary>
        /// Returns the milliseconds portion of the time span represented by the current <see cref="SerializableTimeSpan"/> object.
        /// </summary>
        public int milliseconds
        {
            get { return _timeSpan.Milliseconds; }
        }

        /// <summary>
        /// Returns the seconds portion of the time span represented by the current <see cref="SerializableTimeSpan"/> object.
        /// </summary>
        public int seconds
        {
            get { return _timeSpan.Seconds; }
        }

        /// <summary>
        /// Returns the minutes portion of the time span represented by the current <see cref="SerializableTimeSpan"/> object.
        /// </summary>
        public int minutes
        {
            get { return _timeSpan.Minutes; }
        }

        /// <summary>
        /// Returns the hours portion of the time span represented by the current <see cref="SerializableTimeSpan"/> object.
        /// </summary>
        public int hours
        {
            get { return _timeSpan.Hours; }
        }

        /// <summary>
        /// Returns the days portion of the time span represented by the current <see cref="SerializableTimeSpan"/> object.
        /// </summary>
        public int days
        {
            get { return _timeSpan.Days; }
        }

        /// <summary>
        /// Gets the value of the current <see cref="SerializableTimeSpan"/> structure expressed in whole and fractional milliseconds.
        /// </summary>
        public double totalMilliseconds
        {
            get { return _timeSpan.TotalMilliseconds; }
        }

        /// <summary>
        /// Gets the value of the current <see cref="SerializableTimeSpan"/> structure expressed in whole and fractional seconds.
        /// </summary>
        public double totalSeconds
        {
            get { return _timeSpan.TotalSeconds; }
        }

        /// <summary>
        /// Gets the value of the current <see cref="SerializableTimeSpan"/> structure expressed in whole and fractional minutes.
        /// </summary>
        public double totalMinutes
        {
            get { return _timeSpan.TotalMinutes; }
        }

        /// <summary>
        /// Gets the value of the current <see cref="SerializableTimeSpan"/> structure expressed in whole and fractional hours.
        /// </summary>
        public double totalHours
        {
            get { return _timeSpan.TotalHours; }
        }

        /// <summary>
        /// Gets the value of the current <see cref="SerializableTimeSpan"/> structure expressed in whole and fractional days.
        /// </summary>
        public double totalDays
        {
            get { return _timeSpan.TotalDays; }
        }

        /// <summary>
        /// Gets the number of Ticks that represent the value of the current <see cref="SerializableTimeSpan"/> structure.
        /// </summary>
        public long ticks
        {
            get { return _timeSpan.Ticks; }
        }

        /// <summary>
        /// Implementation of ISerializationCallbackReceiver.OnAfterDeserialize().
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            _timeSpan = new TimeSpan(_days, _hours, _minutes, _seconds);
        }

        /// <summary>
        /// Does nothing on serialization.
        /// </summary>
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Returns a new <see cref="TimeSpan"/> object whose value is the sum of a specified time interval.
        /// </summary>
        /// <param name="timeSpan">The time interval to add</param>
        public TimeSpan Add(TimeSpan timeSpan)
        {
            return _timeSpan.Add(timeSpan);
        }

        /// <summary>
        /// Returns a new <see cref="TimeSpan"/> whose value is the absolute value of the current <see cref="SerializableTimeSpan"/> object.
        /// </summary>
        public TimeSpan Duration()
        {
            return _timeSpan.Duration();
        }

        /// <summary>
        /// Returns a new <see cref="TimeSpan"/> whose value is the negated value of this instance.
        /// </summary>
        public TimeSpan Negate()
        {
            return _timeSpan.Negate();
        }

        /// <summary>
        /// Returns a new <see cref="TimeSpan"/> object whose value is the difference between the specified time interval and the the current <see cref="SerializableTimeSpan"/> object.
        /// </summary>
        /// <param name="timeSpan">The time interval to subtract.</param>
        /// <returns>The difference between the specified <see cref="TimeSpan"/> value and this instance.</returns>
        public TimeSpan Subtract(TimeSpan timeSpan)
        {
            return _timeSpan.Subtract(timeSpan);
        }

        /// <summary>
        /// Compares this instance to a specified object and returns an integer that indicates whether the value of this instance is less than, equal to, or greater than the value of the specified object.
        /// </summary>
        /// <param name="obj">An object to compare, or null.</param>
        /// <returns>One of the following values: Value Description A negative integer: The value of this instance is less than the value of value. Zero: The value of this instance is equal to the value of value. A positive integer: The value of this instance is greater than the value of value. </returns>
        public int CompareTo(object obj)
        {
            // A SerializableTimeSpan is compared by its wrapped value; anything else delegates to
            // TimeSpan.CompareTo(object), which accepts only TimeSpan or null.
            if (obj is SerializableTimeSpan)
            {
                return CompareTo((SerializableTimeSpan)obj);
            }

            return _timeSpan.CompareTo(obj);
        }

        /// <summary>
        /// Compares this instance to a specified <see cref="SerializableTimeSpan"/> object and returns an integer that indicates whether the value of this instance is less than, equal to, or greater than the value of the specified <see cref="SerializableTimeSpan"/> object..
        /// </summary>
        /// <param name="timeSpan">A <see cref="SerializableTimeSpan"/> object to compare to the value of this <see cref="SerializableTimeSpan"/> instance.</param>
        /// <returns>One of the following values: Value Description A negative integer: The value of this instance is less than the value of value. Zero: The value of this instance is equal to the value of value. A positive integer: The value of this instance is greater than the value of value. </returns>
        public int CompareTo(SerializableTimeSpan timeSpan)
        {
            return _timeSpan.CompareTo(timeSpan._timeSpan);
        }

        /// <summary>
        /// Compares this instance to a specified <see cref="TimeSpan"/> object and returns an integer that indicates whether the value of this instance is less than, equal to, or greater than the value of the specified <see cref="TimeSpan"/> object..
        /// </summary>
        /// <param name="timeSpan">A <see cref="TimeSpan"/> object to compare to the value of this <see cref="SerializableTimeSpan"/> instance.</param>
        /// <returns>One of the following values: Value Description A negative integer: The value of this instance is less than the value of value. Zero: The value of this instance is equal to the value of value. A positive integer: The value of this instance is greater than the value of value. </returns>
        public int CompareTo(TimeSpan timeSpan)
        {
            return _timeSpan.CompareTo(timeSpan);
        }

        /// <summary>
        /// Returns a value indicating whether the value of this instance is equal to the value of the specified <see cref="SerializableTimeSpan"/> instance.
        /// </summary>
        /// <param name="timeSpan">The <see cref="SerializableTimeSpan"/> object to compare to this instance.</param>
        /// <returns>true if the value of the value parameter is equal to the value of this instance; otherwise, false.</returns>
        public bool Equals(SerializableTimeSpan timeSpan)
        {
            return _timeSpan.Equals(timeSpan._timeSpan);
        }

        /// <summary>
        /// Returns a value indicating whether the value of this instance is equal to the value of the specified <see cref="TimeSpan"/> instance.
        /// </summary>
        /// <param name="timeSpan">The <see cref="TimeSpan"/> object to compare to this instance.</param>
        /// <returns>true if the value of the value parameter is equal to the value of this instance; otherwise, false.</returns>
        public bool Equals(TimeSpan timeSpan)
        {
            return _timeSpan.Equals(timeSpan);
        }

        /// <summary>
        /// Returns a value indicating whether this instance is equal to a specified object.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>true if obj is a <see cref="SerializableTimeSpan"/> equal to this instance; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            if (obj is SerializableTimeSpan)
            {
                return Equals((SerializableTimeSpan)obj);
            }

            // A plain TimeSpan equal to the truncated value also counts as equal.
            return _timeSpan.Equals(obj);
        }

        /// <summary>
        /// Returns the hash code for this <see cref="SerializableTimeSpan"/>.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            return _timeSpan.GetHashCode();
        }

        /// <summary>
        /// Represents a time interval of zero.
        /// </summary>
        public static readonly SerializableTimeSpan zero = new SerializableTimeSpan(TimeSpan.Zero);

        /// <summary>
        /// Represents the minimum <see cref="SerializableTimeSpan"/> value.
        /// </summary>
        public static readonly SerializableTimeSpan minValue = new SerializableTimeSpan(TimeSpan.MinValue);

        /// <summary>
        /// Represents the maximum <see cref="SerializableTimeSpan"/> value.
        /// </summary>
        public static readonly SerializableTimeSpan maxValue = new SerializableTimeSpan(TimeSpan.MaxValue);

        /// <summary>
        /// Implicitly cast <see cref="SerializableTimeSpan"/> to <see cref="TimeSpan"/>.
        /// </summary>
        /// <param name="timeSpan">The <see cref="SerializableTimeSpan"/> to cast.</param>
        public static implicit operator TimeSpan(SerializableTimeSpan timeSpan)
        {
            // Rebuilt from the stored fields rather than returning _timeSpan; both hold the same
            // whole-second value.
            return new System.TimeSpan(timeSpan._days, timeSpan._hours, timeSpan._minutes, timeSpan._seconds);
        }

        /// <summary>
        /// Implicitly cast <see cref="TimeSpan"/> to <see cref="SerializableTimeSpan"/>.
        /// </summary>
        /// <param name="timeSpan">The <see cref="TimeSpan"/> to cast.</param>
        public static implicit operator SerializableTimeSpan(TimeSpan timeSpan)
        {
            return new SerializableTimeSpan(timeSpan);
        }

        /// <summary>
        /// Implicitly interact <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when performing addition.
        /// </summary>
        public static TimeSpan operator +(SerializableTimeSpan left, TimeSpan right)
        {
            return left._timeSpan + right;
        }

        /// <summary>
        /// Implicitly interact <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when performing addition.
        /// </summary>
        public static TimeSpan operator +(TimeSpan left, SerializableTimeSpan right)
        {
            return left + right._timeSpan;
        }

        /// <summary>
        /// Implicitly interact <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when performing addition.
        /// </summary>
        public static TimeSpan operator +(SerializableTimeSpan left, SerializableTimeSpan right)
        {
            return left._timeSpan + right._timeSpan;
        }

        /// <summary>
        /// Implicitly interact <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when performing addition.
        /// </summary>
        public static TimeSpan operator +(SerializableTimeSpan timeSpan)
		{
			return timeSpan;
		}

        /// <summary>
        /// Implicitly interact <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when performing subtraction.
        /// </summary>
        public static TimeSpan operator -(SerializableTimeSpan left, TimeSpan right)
        {
            return left._timeSpan - right;
        }

        /// <summary>
        /// Implicitly interact <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when performing subtraction.
        /// </summary>
        public static TimeSpan operator -(TimeSpan left, SerializableTimeSpan right)
        {
            return left - right._timeSpan;
        }

        /// <summary>
        /// Implicitly interact <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when performing subtraction.
        /// </summary>
        public static TimeSpan operator -(SerializableTimeSpan left, SerializableTimeSpan right)
        {
            return left._timeSpan - right._timeSpan;
        }

        /// <summary>
        /// Implicitly interact <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when performing subtraction.
        /// </summary>
        public static TimeSpan operator -(SerializableTimeSpan timeSpan)
		{
			return -timeSpan._timeSpan;
		}

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for equality.
        /// </summary>
        public static bool operator ==(SerializableTimeSpan left, TimeSpan right)
        {
            return left._timeSpan == right;
        }

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for equality.
        /// </summary>
        public static bool operator ==(TimeSpan left, SerializableTimeSpan right)
		{
			return left == right._timeSpan;
		}

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for equality.
        /// </summary>
        public static bool operator ==(SerializableTimeSpan left, SerializableTimeSpan right)
		{
			return left._timeSpan == right._timeSpan;
		}

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for inequality.
        /// </summary>
        public static bool operator !=(SerializableTimeSpan left, TimeSpan right)
        {
            return left._timeSpan != right;
        }

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for inequality.
        /// </summary>
        public static bool operator !=(TimeSpan left, SerializableTimeSpan right)
		{
			return left != right._timeSpan;
		}

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for inequality.
        /// </summary>
        public static bool operator !=(SerializableTimeSpan left, SerializableTimeSpan right)
		{
			return left._timeSpan != right._timeSpan;
		}

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for greater than.
        /// </summary>
        public static bool operator >(SerializableTimeSpan left, TimeSpan right)
        {
            return left._timeSpan > right;
        }

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for greater than.
        /// </summary>
        public static bool operator >(TimeSpan left, SerializableTimeSpan right)
		{
			return left > right._timeSpan;
		}

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for greater than.
        /// </summary>
        public static bool operator >(SerializableTimeSpan left, SerializableTimeSpan right)
		{
			return left._timeSpan > right._timeSpan;
		}

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for less than.
        /// </summary>
        public static bool operator <(SerializableTimeSpan left, TimeSpan right)
        {
            return left._timeSpan < right;
        }

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for less than.
        /// </summary>
        public static bool operator <(TimeSpan left, SerializableTimeSpan right)
		{
			return left < right._timeSpan;
		}

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for less than.
        /// </summary>
        public static bool operator <(SerializableTimeSpan left, SerializableTimeSpan right)
		{
			return left._timeSpan < right._timeSpan;
		}

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for greater than or equal to.
        /// </summary>
        public static bool operator >=(SerializableTimeSpan left, TimeSpan right)
        {
            return left._timeSpan >= right;
        }

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for greater than or equal to.
        /// </summary>
        public static bool operator >=(TimeSpan left, SerializableTimeSpan right)
		{
			return left >= right._timeSpan;
		}

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for greater than or equal to.
        /// </summary>
        public static bool operator >=(SerializableTimeSpan left, SerializableTimeSpan right)
		{
			return left._timeSpan >= right._timeSpan;
		}

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for less than or equal to.
        /// </summary>
        public static bool operator <=(SerializableTimeSpan left, TimeSpan right)
        {
            return left._timeSpan <= right;
        }

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for less than or equal to.
        /// </summary>
        public static bool operator <=(TimeSpan left, SerializableTimeSpan right)
		{
			return left <= right._timeSpan;
		}

        /// <summary>
        /// Implicitly compare <see cref="TimeSpan"/> and <see cref="SerializableTimeSpan"/> when checking for less than or equal to.
        /// </summary>
        public static bool operator <=(SerializableTimeSpan left, SerializableTimeSpan right)
		{
			return left._timeSpan <= right._timeSpan;
		}
    }
}
