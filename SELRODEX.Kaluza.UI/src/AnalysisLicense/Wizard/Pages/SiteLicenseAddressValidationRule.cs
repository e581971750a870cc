/*
 * Checks that a site license host name was entered. Validate turns the bound value into a
 * ValidationResult, and the static IsValidAddress holds the test so the converter can share it.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    internal class SiteLicenseAddressValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var inputValue = value as string;
            // A null or non-string value fails with the same empty host name message as blank
            // text.
            if (null == inputValue)
            {
                return new ValidationResult(false, Resources.License_ErrorMsg_HostNameCannotBeEmpty);
            }

            bool validAddress = IsValidAddress(inputValue);
            var result = new ValidationResult(validAddress, validAddress ? String.Empty : Resources.License_ErrorMsg_HostNameCannotBeEmpty);

            return result;
        }

        public static bool IsValidAddress(string address)
        {
            var inputValue = address;
            // Empty, null and whitespace-only text such as "  " all fail, and any other text
            // passes with no format check.
            if (string.IsNullOrEmpty(inputValue) || string.IsNullOrWhiteSpace(inputValue))
            {
                return false;
            }
            return true;
        }
    }
}
