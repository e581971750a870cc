using SELRODEX.Kaluza.UI.Common.Controls;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;


namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Implements a LJ numeric textbox control, which include NumericTextBox in the radialMenu control
    /// </summary>
    public class LJNumericUpDown : NumericUpDown
    {
        /// <summary>
        /// Formats with the current culture and the DecimalPlaces digit count, for example 1234.5
        /// with 2 places becomes "1,234.50" in en-US. A null value shows as an empty box.
        /// </summary>
        protected override string FormatValueForDisplay(double? value)
        {
            if (value != null)
                return value.Value.ToString("N" + DecimalPlaces, CultureInfo.CurrentCulture);
            return "";
        }
    }
}
