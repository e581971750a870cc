using System;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// BivariateAxisToDescriptionExtension
    /// </summary>
    public static class BivariateAxisDescriptionExtension
    {
        /// <summary>
        /// Converts a <see cref="BivariateAxis"/> value to its description.
        /// </summary>
        /// <param name="axis">The bivariate axis to convert.</param>
        /// <returns>A string description of the supplied axis.</returns>
        public static string Description(this BivariateAxis axis)
        {
            // Only X and Y are valid; any other value throws with an unknown-axis message.
            switch (axis)
            {
                case BivariateAxis.X:
                    return Resources.Sheet_BivariateAxisLabel_X;
                case BivariateAxis.Y:
                    return Resources.Sheet_BivariateAxisLabel_Y;
                default:
                    throw new InvalidOperationException(Resources.Sheet_Exception_UnknownAxis);
            }
        }
    }
}
