using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// ColorBandModeToDescriptionExtension
    /// </summary>
    public static class ColorBandModeDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The ColorBandMode from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this ColorBandMode value)
        {
            // Any value other than the four contour and density modes gives an empty label.
            switch (value)
            {
                case ColorBandMode.Contour:
                    return Resources.EnumLabel_ColorBandMode_Contour;

                case ColorBandMode.Density:
                    return Resources.EnumLabel_ColorBandMode_Density;

                case ColorBandMode.ContourDensity:
                    return Resources.EnumLabel_ColorBandMode_ContourDensity;

                case ColorBandMode.ContourOutliers:
                    return Resources.EnumLabel_ColorBandMode_ContourOutliers;

                default:
                    //// Many places do use this extension on null values.
                    return string.Empty;
            }
        }
    }
}
