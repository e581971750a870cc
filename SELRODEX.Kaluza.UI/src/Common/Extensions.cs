using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.License.Licensing;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Container type descrption extension.
    /// </summary>
    public static class ContainerTypeDescriptionExtension
    {
        /// <summary>
        /// Extension method for descriptions for container type.
        /// </summary>
        /// <param name="value">A container type.</param>
        /// <returns>A display string value.</returns>
        public static string Description(this SELRODEX.Kaluza.Model.ContainerType value)
        {
            // Only Protocol, Sheet and CompensationMatrix have text. Sheet is shown with the
            // Composite resource, not a sheet-named one. Every other value yields an empty string
            // rather than throwing.
            switch (value)
            {
                case ContainerType.Protocol:
                    return Properties.Resources.Common_Protocol;
                case ContainerType.Sheet:
                    return Properties.Resources.Common_Composite;
                case ContainerType.CompensationMatrix:
                    return Properties.Resources.Common_Compensation;
                default:
                    return String.Empty;
            }
        }
    }

    /// <summary>
    /// License type description extension.
    /// </summary>
    public static class LicenseTypeDescriptionExtension
    {
        /// <summary>
        /// Extension method for descriptions for license type.
        /// </summary>
        /// <param name="value">A license type.</param>
        /// <returns>Return a display string value.</returns>
        public static string Description(this LicenseType value)
        {
            // The default branch covers values cast from integers outside the declared members.
            // These get an empty string, while Unknown has its own text.
            switch (value)
            {
                case LicenseType.Trial:
                    return Properties.Resources.LicenseType_Trial;
                case LicenseType.Subscription:
                    return Properties.Resources.LicenseType_Subscription;
                case LicenseType.Perpetual:
                    return Properties.Resources.LicenseType_Perpetual;
                case LicenseType.Unknown:
                    return Properties.Resources.LicenseType_Unknown;
                default:
                    return String.Empty;
            }
        }
    }

    /// <summary>
    /// KaluzaMessageType description extension.
    /// </summary>
    public static class KaluzaMessageTypeDescriptionExtension
    {
        /// <summary>
        /// Extension method for descriptions for KaluzaMessageType.
        /// </summary>
        /// <param name="value">A KaluzaMessageType value.</param>
        /// <returns>Return a display string value.</returns>
        public static string Description(this KaluzaMessageType value)
        {
            // Unlisted message types return an empty string, so a caller building a caption should
            // allow for blank text.
            switch (value)
            {
                case KaluzaMessageType.Error:
                    return Properties.Resources.KaluzaMessageType_Error;
                case KaluzaMessageType.Warning:
                    return Properties.Resources.KaluzaMessageType_Warning;
                case KaluzaMessageType.Information:
                    return Properties.Resources.KaluzaMessageType_Information;
                default:
                    return String.Empty;
            }
        }
    }

    /// <summary>
    /// SheetType description extension.
    /// </summary>
    public static class SheetTypeDescriptionExtension
    {
        /// <summary>
        /// Extension method for descriptions for SheetType.
        /// </summary>
        /// <param name="value">A SheetType value.</param>
        /// <returns>Return a display string value.</returns>
        public static string Description(this SheetType value)
        {
            // Only Plot and Report are described. A newly added SheetType shows as empty text
            // until a case is added here.
            switch (value)
            {
                case SheetType.Plot:
                    return Properties.Resources.SheetType_Plot;
                case SheetType.Report:
                    return Properties.Resources.SheetType_Report;
                default:
                    return String.Empty;
            }
        }
    }

    /// <summary>
    /// ScaleModeType description extension.
    /// </summary>
    public static class ScaleModeTypeExtension
    {
        /// <summary>
        /// Extension method for descriptions for ScaleModeType.
        /// </summary>
        /// <param name="value">A ScaleModeType value.</param>
        /// <returns>Return a display string value.</returns>
        public static string Description(this ScaleModeType value)
        {
            switch (value)
            {
                // Astrios uses the resource named AstriosMode, while the others drop the Mode
                // suffix. Unlisted modes fall back to an empty string.
                case ScaleModeType.FullRange:
                    return Properties.Resources.ScaleModeType_FullRange;
                case ScaleModeType.Legacy:
                    return Properties.Resources.ScaleModeType_Legacy;
                case ScaleModeType.Astrios:
                    return Properties.Resources.ScaleModeType_AstriosMode;
                default:
                    return String.Empty;
            }
        }
    }
}
