/*
 * Maps each of the three PageNumberFormat values to its localized label. Anything else throws, so
 * an undefined format surfaces as an error rather than as a blank label.
 */
using System;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// PageNumberFormatToDescriptionExtension
    /// </summary>
    public static class PageNumberFormatDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The PageNumberFormat from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this PageNumberFormat value)
        {
            switch (value)
            {
                case PageNumberFormat.CurrentPageOnly:
                    return Resources.EnumLabel_PageNumberFormat_CurrentPageOnly;
                case PageNumberFormat.Long:
                    return Resources.EnumLabel_PageNumberFormat_Long;
                case PageNumberFormat.Short:
                    return Resources.EnumLabel_PageNumberFormat_Short;
                // The exception message is itself a localized resource, so the error text follows
                // the UI language.
                default:
                    throw new InvalidOperationException(Resources.InvalidEnumValue_PageNumberFormat);
            }
        }
    }
}
