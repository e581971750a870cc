using System;
using System.Globalization;
using System.Windows.Data;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Shows a source type or signal measurement as the display string its combo box lists; a value
    /// without one shows nothing. The panes commit choices themselves, so nothing converts back.
    /// </summary>
    public class EnumDisplayTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is SourceType)
                    return EnumTranslator.GetString((SourceType)value);
                if (value is SignalMeasurement)
                    return EnumTranslator.GetString((SignalMeasurement)value);
            }
            catch (ArgumentException)
            {
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
