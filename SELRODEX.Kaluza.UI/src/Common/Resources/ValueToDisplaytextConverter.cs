/*
 * Shows a double as text, using the Common_Options_InvalidNum resource string for NaN. Parses text
 * back into a double and turns that same string back into NaN, so the placeholder survives a round
 * trip through the binding.
 */
using System;
using System.Windows;
using System.Windows.Data;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common.Resources
{
    /// <summary>
    /// Class to convert values to display text and vice versa
    /// </summary>
    public class ValueToDisplaytextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string returnstring;
            try
            {
                var val = (double)value;
                // ToString uses the thread's current culture rather than the culture argument, so
                // 2.5 may show as "2,5" where the comma is the decimal separator.
                returnstring = double.IsNaN(val) ? Properties.Resources.Common_Options_InvalidNum : val.ToString();
            }
            catch (ArgumentException)
            {
                return Properties.Resources.Common_Options_InvalidNum;
            }
            return returnstring;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value.ToString().Equals(Properties.Resources.Common_Options_InvalidNum)) return double.NaN;
                // Non-numeric text throws FormatException, which reaches the general catch and
                // returns UnsetValue. ArgumentException and its subclasses return NaN instead.
                return double.Parse(value.ToString());

            }
            catch (ArgumentException)
            {
                return double.NaN;
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
