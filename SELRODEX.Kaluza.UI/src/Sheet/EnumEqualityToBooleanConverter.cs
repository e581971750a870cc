using System;
using System.Globalization;
using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Provide string equals to enum string comparison
    /// </summary>
    public class EnumEqualityToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Checks if two Objects are Equal
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>two object comparison result if the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Object.Equals compares by type and value, so a boxed enum never equals its name as a
            // string; the parameter must be passed as a typed enum value.
            return Object.Equals(value, parameter);
        }

        /// <summary>
        /// CovertBack Method.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Throws NotImplementedException.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writing back is not supported, so a TwoWay binding such as a radio button IsChecked
            // throws when the user changes it.
            throw new NotImplementedException();
        }
    }
}
