using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    /// <summary>
    /// Validation Rule for Product Key string.
    /// </summary>
    internal class ProductKeyValidationRule : ValidationRule
    {
        /// <summary>
        /// A null value is validated as an empty string, which fails the format check.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var productKeyInputElement = value ?? string.Empty;
            var input = productKeyInputElement.ToString();
            bool wellFormatted = IsWellFormatProductKey(input);

            return new ValidationResult(wellFormatted, wellFormatted ? string.Empty : Resources.License_ErrorMsg_InvalidProductKey);
        }

        /// <summary>
        /// Test whether the product key string in well formated.
        /// </summary>
        /// <param name="productKey">the input product key string</param>
        /// <returns>true if the product key is well formatted</returns>
        public static bool IsWellFormatProductKey(string productKey)
        {
            // Upper-casing and trimming first means lower-case hex and surrounding spaces still
            // pass, e.g. " abcdef01-2345-6789-abcd-ef0123456789 ".
            string innerProductKey = productKey.ToUpperInvariant().Trim();
            // Form is 8-4-4-4-12 hex digits separated by hyphens, 36 characters in all.
            var pattern = @"^[A-F0-9]{8}-([A-F0-9]{4}-){3}[A-F0-9]{12}$";
            //CultureInfo is not setted up to prevent Exception from occured when Turkey is select as default language
            var regex = new Regex(pattern, RegexOptions.CultureInvariant);
            Match match = regex.Match(innerProductKey);
            return match.Success;
        }
    }
}
