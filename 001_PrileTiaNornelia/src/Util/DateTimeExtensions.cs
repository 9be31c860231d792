using System;
using System.Globalization;

namespace PrileTia.Nornelia.Util
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Reads an ISO-8601 time as UTC; a time without an offset is taken to be UTC.
        /// </summary>
        public static DateTime FromIso8601String(this string s)
        {
            return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }
}
