using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Performs a Boolean AND operation on two or more boolean values.
    /// </summary>
    public class BooleanAndConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts source values to a value for the binding target. The data binding engine 
        /// calls this method when it propagates the values from source bindings to the 
        /// binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the 
        /// MultiBinding produces. The value DependencyProperty.UnsetValue indicates that 
        /// the source binding has no value to provide for conversion.
        /// </param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// Boolean Conversion
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Starting at true means an empty values array yields true.
            bool result = true;

            // Every value is visited even after a false one, because the result cannot become true
            // again.
            foreach (object value in values)
            {
                bool isTrue = false;

                // Values that are not booleans, such as UnsetValue while a binding is still
                // resolving, throw InvalidCastException and are counted as false.
                try
                {
                    // Unboxing a null throws NullReferenceException rather than
                    // InvalidCastException, so a null value is counted as false before unboxing.
                    isTrue = value != null && (bool)value;
                }
                catch (InvalidCastException)
                {
                }

                // Once result is false it stays false: true,true gives true, while true,"x" gives
                // false.
                result = result ? isTrue : false;
            }

            return result;
        }

        /// <summary>
        /// NotImplemented Convert Back
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetTypes">The array of types to convert to.
        /// The array length indicates the number and types of values that are suggested
        /// for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Throws NotImplementedException</returns>
        /// <exception cref="NotImplementedException">
        /// This feature is not supported exception.
        /// </exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // A MultiBinding with this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
