/*
 * Shows a bound LicenseException as its Message text.
 */
using System;
using System.Globalization;
using SELRODEX.License.Licensing;
using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Nlcc
{
    /// <summary>
    /// Converts LicenseException to its exeption message.
    /// </summary>
    public class LicenseExceptionToDisplayStringConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var lex=value as LicenseException;
            // Any other value, including null, becomes an empty string.
            return lex == null ? string.Empty : lex.Message;
        }

        /// <summary>
        /// Only one-way use is supported. Converting back always gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
