/*
 * Returns the localized label for each of the five ImageSize members. Case order in a switch has
 * no effect, so a new size can be added at any position.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// ImageSizeToDescriptionExtension
    /// </summary>
    public static class ImageSizeDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The ImageSize from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this ImageSize value)
        {
            switch (value)
            {
                case ImageSize.Size128:
                    return Resources.EnumLabel_ImageSize_Size128;

                case ImageSize.Size1024:
                    return Resources.EnumLabel_ImageSize_Size1024;

                case ImageSize.Size2048:
                    return Resources.EnumLabel_ImageSize_Size2048;

                case ImageSize.Size256:
                    return Resources.EnumLabel_ImageSize_Size256;

                case ImageSize.Size512:
                    return Resources.EnumLabel_ImageSize_Size512;

                // A value with no case returns an empty string instead of throwing, so an
                // undefined size shows as a blank label.
                default:
                    return string.Empty;
            }
        }
    }
}
