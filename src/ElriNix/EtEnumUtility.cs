/*
 * Steps an enum value to its neighbour in GetValues order, wrapping at both ends: with A, B, C,
 * Next of C is A.
 */
using System;

namespace ElriNix
{
    public static class EtEnumUtility
    {
        public static T Previous<T>(this System.Enum tpEnumValue)
        {
            Array values = System.Enum.GetValues(tpEnumValue.GetType());
            // An undefined value gives IndexOf -1, so Previous returns the last value and Next the
            // first.
            int j = System.Array.IndexOf(values, tpEnumValue) - 1;
            return (T)(j < 0 ? values.GetValue(values.Length - 1) : values.GetValue(j));
        }

        public static T Next<T>(this System.Enum tpEnumValue)
        {
            Array values = System.Enum.GetValues(tpEnumValue.GetType());
            int j = System.Array.IndexOf(values, tpEnumValue) + 1;
            return (T) (values.Length == j ? values.GetValue(0) : values.GetValue(j));
        }
    }
}
