/*
 * Value converter that passes a value through when its ToString() text is non-empty, and otherwise
 * returns the localized Sheet_NoFormulaDefined resource; ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public class FormulaConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Whitespace-only text counts as non-empty and is returned unchanged.
            if (value != null && !String.IsNullOrEmpty(value.ToString())) 
                return value;
            
            return Resources.Sheet_NoFormulaDefined;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
