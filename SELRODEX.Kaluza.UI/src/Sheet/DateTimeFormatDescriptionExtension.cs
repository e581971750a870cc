/*
 * Gives the localized display label for each of the five DateTimeFormat values. Any other value
 * throws InvalidOperationException with a localized message, so callers must pass a defined
 * member.
 */
using System;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// DateTimeFormatToDescriptionExtension
    /// </summary>
    public static class DateTimeFormatDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The DateTimeFormat from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this DateTimeFormat value)
        {
            switch (value)
            {
                case DateTimeFormat.LongDate:
                    return Resources.EnumLabel_DateTimeFormat_LongDate;
                case DateTimeFormat.LongDateTime:
                    return Resources.EnumLabel_DateTimeFormat_LongDateTime;
                case DateTimeFormat.ShortDate:
                    return Resources.EnumLabel_DateTimeFormat_ShortDate;
                case DateTimeFormat.ShortDateTime:
                    return Resources.EnumLabel_DateTimeFormat_ShortDateTime;
                case DateTimeFormat.Time:
                    return Resources.EnumLabel_DateTimeFormat_Time;
                // An undefined value, such as an integer cast to the enum that matches no member,
                // reaches this branch and throws instead of getting a label.
                default:
                    throw new InvalidOperationException(Resources.InvalidEnumValue_DateTimeFormat);
            }
        }
    }
}
