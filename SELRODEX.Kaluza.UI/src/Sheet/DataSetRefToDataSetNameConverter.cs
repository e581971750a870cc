using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{ 
    /// <summary>
    /// DataSetRefToDataSetNameConverter
    /// </summary>
    public class DataSetRefToDataSetNameConverter : IValueConverter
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
            DataSetRef dataSetRef = value as DataSetRef;

            if (dataSetRef == null)
            {
                // UnsetValue lets the binding fall back to its FallbackValue or the property
                // default when the value is not a DataSetRef.
                return DependencyProperty.UnsetValue;
            }

            // The index is zero-based, so one is added for display: an Index of 0 is shown as data
            // set 1 in front of its display name. DataSet is dereferenced without a null check.
            return string.Format(culture, Resources.Common_HeaderAndIndexAndValue, Resources.Common_DataSet, (dataSetRef.Index + 1).ToString(culture), dataSetRef.DataSet.DisplayName);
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
            throw new NotImplementedException();
        }
    }
}
