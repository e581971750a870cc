using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Internal
{
    /// <summary>
    /// Get the displayed application name for the current application mode.
    /// </summary>
    internal static class ApplicationName
    {
        /// <summary>
        /// Gets the application name.
        /// </summary>
        public static string Name
        {
            get
            {
                // Unknown is treated like Analysis, so a mode that has not been set yet still
                // shows the Analysis name.
                switch (ApplicationMode.CurrentMode)
                {
                    case KaluzaModes.Unknown:
                    case KaluzaModes.Analysis:
                        return Resources.Common_AppName_KaluzaA;
                    case KaluzaModes.Clinical:
                        return Resources.Common_AppName_KaluzaC;
                    // Any other mode throws, so adding a new mode needs a matching case here.
                    default:
                        throw new NotImplementedException();
                }
            }
        }
    }
}
