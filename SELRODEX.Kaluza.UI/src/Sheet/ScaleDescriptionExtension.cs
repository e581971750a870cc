/*
 * Maps each Scale value to a localized label and reuses the TransformationType resources for
 * Linear, Logicle and Log.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// ScaleToDescriptionExtension
    /// </summary>
    public static class ScaleDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The Scale from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this Scale value)
        {
            switch (value)
            {
                case Scale.Linear:
                    return Resources.EnumLabel_TransformationType_Linear;

                case Scale.Logicle:
                    return Resources.EnumLabel_TransformationType_Logicle;

                case Scale.Log:
                    return Resources.EnumLabel_TransformationType_Log;

                // Unknown is a defined member that gets an empty label without raising an error.
                // Only values with no case reach the throwing default.
                case Scale.Unknown:
                    return string.Empty;

                // The error message is read from the TransformationType resource, not from a
                // Scale-specific one.
                default:
                    throw new InvalidOperationException(Resources.InvalidEnumValue_TransformationType);
            }
        }
    }
}
