/*
 * Writes license-related failures to the shared application log through ExceptionLoggerUtilities.
 * Every public Log overload writes a marker line, then its content as warning and/or exception
 * records, then a marker line again, so each license entry is framed by marker lines in the log.
 * The event-args overload passes the event's exception on to the other overloads.
 */
namespace SELRODEX.Kaluza.UI.AnalysisLicense
{
    using System;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.License.Licensing;
    using System.Globalization;
    using SELRODEX.Kaluza.UI.Common;
    using _Rex = SELRODEX.Kaluza.UI.Properties.Resources;


    public static class LicenseErrorLogger
    {
        /// <summary>
        /// Both marker fields are read once, at type initialization, from the same resource string,
        /// so the opening and closing lines of an entry carry the same text.
        /// </summary>
        private static readonly String _LicenseModuleLogStartMarker = _Rex.LicenseModuleLogMarker;
        private static readonly String _LicenseModuleLogEndMarker = _Rex.LicenseModuleLogMarker;

        public static void Log(LicenseErrorEventArgs e)
        {
            // Which overload runs depends on the declared type of e.Exception.
            LicenseErrorLogger.Log(e.Exception);
        }

        /// <summary>
        /// Writes the library's diagnostics text as a warning, or "NA" when DiagnoticsLog is null,
        /// and then writes the exception record.
        /// </summary>
        public static void Log(LicenseException ex)
        {
            AddLicenseLogStartMarker();

            ExceptionLoggerUtilities.AppendWarningToLogFile(
                String.Format(CultureInfo.InvariantCulture,
                              "\tDiagnotics Info: \r\n{0}\r\n",
                              ex.DiagnoticsLog??"NA")
                );
            ExceptionLoggerUtilities.AppendExceptionToLogFile(ex);

            AddLicenseLogEndMarker();
        }

        /// <summary>
        /// Writes a fixed unknown-license-error warning, then writes an extra line only when
        /// additions is neither null nor empty (the default "" skips it), then writes the
        /// exception.
        /// </summary>
        public static void Log(Exception ex, String additions = "")
        {
            AddLicenseLogStartMarker();

            ExceptionLoggerUtilities.AppendWarningToLogFile(_Rex.LicenseUnknowException);

            if (!String.IsNullOrEmpty(additions))
            {
                ExceptionLoggerUtilities.AppendWarningToLogFile(
                    String.Format(CultureInfo.InvariantCulture,
                                  "Addtion Info: {0}",
                                  additions)
                    );
            }

            ExceptionLoggerUtilities.AppendExceptionToLogFile(ex);

            AddLicenseLogEndMarker();
        }

        /// <summary>
        /// Writes the given text as a single warning between the markers.
        /// </summary>
        public static void Log(String logInfo)
        {
            AddLicenseLogStartMarker();
            ExceptionLoggerUtilities.AppendWarningToLogFile(logInfo);
            AddLicenseLogEndMarker();
        }

        private static void AddLicenseLogStartMarker()
        {
            ExceptionLoggerUtilities.AppendWarningToLogFile(LicenseErrorLogger._LicenseModuleLogStartMarker);
        }

        private static void AddLicenseLogEndMarker()
        {
            ExceptionLoggerUtilities.AppendWarningToLogFile(LicenseErrorLogger._LicenseModuleLogEndMarker);
        }
    }
}
