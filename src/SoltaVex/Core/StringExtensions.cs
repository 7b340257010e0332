/*
 * Extension methods that shorten a string to a maximum length from its end or its start,
 * optionally with an ellipsis. The start variants reverse the string, truncate its end and reverse
 * it back.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Net.Sockets;

namespace SoltaVex.Core {
    public static class StringExtensions {
        public static string Truncate(this string value, int maxLength, bool trim = true) {
            if (string.IsNullOrEmpty(value)) {
                return value;
            }
            return value.Length <= maxLength ? value.TrimEnd() : value.Substring(0, maxLength).TrimEnd();
        }

        public static string TruncateWithEllipsis(this string value, int maxLength, bool trim = true) {
            if (string.IsNullOrEmpty(value)) {
                return value;
            }
            
            // The ellipsis counts toward maxLength: "abcdefgh" with maxLength 6 gives "abc...".
            // When truncation happens, maxLength must be at least 3.
            return value.Length <= maxLength ? (trim) ? value.TrimEnd() : value : (trim) ? value.Substring(0, maxLength - 3).TrimEnd() + "..." : value.Substring(0, maxLength - 3) + "...";
        }
        
        public static string Reverse(this string value) {
            if (value == null) {
                // Returning null lets the TruncateStart methods pass null straight through.
                return null;
            }
            char[] charArray = value.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Keeps the tail: "hello world" with maxLength 5 reverses to "dlrow olleh", is cut to
        /// "dlrow" and reversed back to "world".
        /// </summary>
        public static string TruncateStart(this string value, int maxLength, bool trim = true){
            string reversed = value.Reverse();
            reversed = reversed.Truncate(maxLength, trim);
            return reversed.Reverse();
        }

        /// <summary>
        /// The ellipsis ends up at the front: "abcdefgh" with maxLength 6 becomes "hgf..."
        /// reversed, then "...fgh".
        /// </summary>
        public static string TruncateStartWithEllipsis(this string value, int maxLength, bool trim = true) {
            string reversed = value.Reverse();
            reversed = reversed.TruncateWithEllipsis(maxLength, trim);
            return reversed.Reverse();
        }
    }
}
