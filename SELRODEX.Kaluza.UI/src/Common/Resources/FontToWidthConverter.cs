using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Common.Resources
{
    /// <summary>
    /// Measures the width of the text given as parameter in the font given as values (family,
    /// size, stretch, style, weight).
    /// </summary>
    public class FontToWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return FontMeasure.Format(values, parameter, culture).WidthIncludingTrailingWhitespace;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Measures the line height of the text given as parameter in the font given as values
    /// (family, size, stretch, style, weight).
    /// </summary>
    public class FontToHeightConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return FontMeasure.Format(values, parameter, culture).Height;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal static class FontMeasure
    {
        internal static FormattedText Format(object[] values, object parameter, CultureInfo culture)
        {
            var typeface = new Typeface((FontFamily)values[0], (FontStyle)values[3], (FontWeight)values[4], (FontStretch)values[2]);
            return new FormattedText(System.Convert.ToString(parameter, culture) ?? string.Empty, culture,
                FlowDirection.LeftToRight, typeface, System.Convert.ToDouble(values[1], culture), Brushes.Black);
        }
    }
}
