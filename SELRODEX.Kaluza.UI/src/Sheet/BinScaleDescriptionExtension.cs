using System;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// BinScaleToDescriptionExtension
    /// </summary>
    public static class BinScaleDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The BinScale from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this BinScale value)
        {
            // Any value other than Count, Percent or PercentMax throws instead of producing a
            // blank label.
            switch (value)
            {
                case BinScale.Count:
                    return Resources.EnumLabel_BinScale_Count;

                case BinScale.Percent:
                    return Resources.EnumLabel_BinScale_Percent;

                case BinScale.PercentMax:
                    return Resources.EnumLabel_BinScale_PercentMax;

                default:
                    throw new InvalidOperationException(Resources.InvalidEnumValue_BinScale);
            }
        }
    }
}
