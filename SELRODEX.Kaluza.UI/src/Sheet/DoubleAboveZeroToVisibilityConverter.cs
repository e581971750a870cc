using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Converts a double whose value is above zero to a System.Windows.Visibility value.
    /// </summary>
    public class DoubleAboveZeroToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-double value, such as an int or a string, hides the element instead of
            // raising an error.
            if (value == null || !(value is double))
            {
                return Visibility.Collapsed;
            }

            double doubleValue = (double)value;
            // Zero and negative values collapse the element; only values strictly greater than
            // zero show it. NaN also fails the comparison, so it shows.
            return doubleValue <= 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way and must only be used in OneWay or OneTime bindings.
            throw new NotImplementedException();
        }
    }
}
