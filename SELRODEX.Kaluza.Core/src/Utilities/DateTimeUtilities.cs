using System;

namespace SELRODEX.Kaluza.Core.Utilities
{
    /// <summary>
    /// Date and time helpers.
    /// </summary>
    public static class DateTimeUtilities
    {
        /// <summary>
        /// The last instant (tick) of the day of the value: 2020-01-05 10:00 gives
        /// 2020-01-05 23:59:59.9999999.
        /// </summary>
        public static DateTime GetLastInstant(DateTime value)
        {
            return value.Date.AddDays(1).AddTicks(-1);
        }
    }
}
