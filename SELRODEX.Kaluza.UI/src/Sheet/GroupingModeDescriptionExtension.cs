using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// GroupingModeToDescriptionExtension
    /// </summary>
    public static class GroupingModeDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The GroupingMode from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this GroupingMode value)
        {
            // Undefined values produce an empty string rather than an exception, so callers can
            // bind to them without failing.
            switch (value)
            {
                case GroupingMode.Freeform:
                    return Resources.EnumLabel_GroupingMode_Freeform;

                case GroupingMode.ByDataSet:
                    return Resources.EnumLabel_GroupingMode_DataSet;

                default:
                    //// Many places do use this extension on null values.
                    return string.Empty;
            }
        }
    }
}
