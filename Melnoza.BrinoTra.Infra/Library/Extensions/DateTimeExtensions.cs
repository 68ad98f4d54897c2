using System;
using System.Globalization;

namespace Melnoza.BrinoTra.Infra.Library.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// A date that the server sent in UTC, in the device's time zone. A value already marked
        /// local is returned as it is.
        /// </summary>
        public static DateTime UTCToLocalTime(this DateTime utc, CultureInfo culture = null)
        {
            if (utc.Kind == DateTimeKind.Local)
            {
                return utc;
            }
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), TimeZoneInfo.Local);
        }
    }
}
