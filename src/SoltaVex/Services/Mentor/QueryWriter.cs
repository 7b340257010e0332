using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// Writes data as a form query, "key=value" pairs joined by '&amp;' in ordinal key order, so the
    /// same data always gives the same text to sign.
    /// </summary>
    public static class QueryWriter
    {
        public static string WriteData(Hashtable data)
        {
            List<string> keys = new List<string>();
            foreach (object key in data.Keys)
            {
                keys.Add(key.ToString());
            }
            keys.Sort(string.CompareOrdinal);

            string[] pairs = new string[keys.Count];
            for (int i = 0; i < keys.Count; i++)
            {
                string value = Convert.ToString(data[keys[i]], CultureInfo.InvariantCulture);
                pairs[i] = WebUtility.UrlEncode(keys[i]) + "=" + WebUtility.UrlEncode(value);
            }
            return string.Join("&", pairs);
        }
    }
}
