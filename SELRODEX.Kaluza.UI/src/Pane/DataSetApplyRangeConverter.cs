/*
 * Two-way converter between a string setting and a check state. Convert reports whether the bound
 * value's text equals the parameter's text, ignoring case. ConvertBack returns the parameter text
 * when checked and null otherwise, so each checkable control on one binding writes its own
 * parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.Pane
{
    class DataSetApplyRangeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }
            string valueText = value.ToString();
            string parameterText = parameter.ToString();
            return valueText.Equals(parameterText, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return null;
            }
            // The cast expects the target to send a bool, and unchecking yields null rather than a
            // value.
            bool isChecked = (bool)value;
            if (isChecked)
            {
                return parameter.ToString();
            }
            else
            {
                return null;
            }
        }
    }
}
