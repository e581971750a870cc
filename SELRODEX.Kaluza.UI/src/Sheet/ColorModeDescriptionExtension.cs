using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// ColorModeToDescriptionExtension
    /// </summary>
    public static class ColorModeDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The ColorMode from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this ColorMode value)
        {
            // Any value other than Density, Event or Solid gives an empty label.
            switch (value)
            {
                case ColorMode.Density:
                    return Resources.EnumLabel_ColoringMode_Banded;

                case ColorMode.Event:
                    return Resources.EnumLabel_ColoringMode_Event;

                case ColorMode.Solid:
                    return Resources.EnumLabel_ColoringMode_Solid;

                default:
                    //// Many places do use this extension on null values.
                    return string.Empty;
            }
        }
    }
}
