/*
 * Binding converter that turns a site address into true when it holds non-whitespace text, reusing
 * SiteLicenseAddressValidationRule.IsValidAddress. A non-string value becomes null through the as
 * cast and so gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    /// <summary>
    /// Convert SiteAddress (string) to Boolean value
    /// </summary>
    internal class SiteAddressToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var inputValue = value as string;
            return SiteLicenseAddressValidationRule.IsValidAddress(inputValue);
        }

        /// <summary>
        /// ConvertBack hands back the value's string form.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var inputValue = value.ToString();
            return inputValue;
        }
    }
}
