using System;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// FitStyleToDescriptionExtension
    /// </summary>
    public static class FitStyleDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The FitStyle from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this FitStyle value)
        {
            // An undefined FitStyle value throws instead of producing an empty label, unlike the
            // null-tolerant extensions.
            switch (value)
            {
                case FitStyle.Fit:
                    return Resources.EnumLabel_FitStyle_Fit;
                case FitStyle.MaintainAspectRatio:
                    return Resources.EnumLabel_FitStyle_MaintainAspectRatio;
                default:
                    throw new InvalidOperationException(Resources.InvalidEnumValue_FitStyle);
            }
        }
    }
}
