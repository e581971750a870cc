using System;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Internal
{
    /// <summary>
    /// Get the displayed descrition for protected features.
    /// </summary>
    internal static class FeatureIDsDescription
    {
        /// <summary>
        /// Gets the license feature description.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <returns>Formated string of description and id.</returns>
        public static string GetLicenseFeatureDescription(int featureId)
        {
            // Only feature ids 1000 and 3000 have a description.
            switch (featureId)
            {
                case 1000:
                    return Resources.Hasp_Feature1000;
                case 3000:
                    return Resources.Hasp_Feature3000;
                // Any other id throws, so callers must pass one of the listed ids.
                default:
                    throw new NotImplementedException(string.Format($"The feature Id:{featureId} is not implemented yet."));
            }
        }

      
    }
}
