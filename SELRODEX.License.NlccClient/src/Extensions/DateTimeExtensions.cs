/*
 * Converts UTC times to the machine's local time.
 */
using System;

namespace SELRODEX.License.NlccClient.Extensions
{
    internal static class DateTimeExtensions
    {
        public static DateTime ConvertUtcToLocalTime(this DateTime source)
        {
            // A source whose Kind is Local throws ArgumentException, and Unspecified is treated as
            // UTC.
            return TimeZoneInfo.ConvertTimeFromUtc(source, TimeZoneInfo.Local);
        }
    }
}
