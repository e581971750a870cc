using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Shows a fraction as a percentage with the decimals given as the second value, and reads
    /// typed percentages back as fractions.
    /// </summary>
    public class DoubleToPercentConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2 || !(values[0] is double) || !(values[1] is int))
                return string.Empty;
            return CommonUtilities.FormatNumberWithDecimalPlaces((double)values[0] * 100.0, (int)values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            double percent;
            if (!double.TryParse(System.Convert.ToString(value, culture), NumberStyles.Float, culture, out percent))
                return new object[] { Binding.DoNothing, Binding.DoNothing };
            return new object[] { percent / 100.0, Binding.DoNothing };
        }
    }

    /// <summary>
    /// True when the two values are the same text, as the two detectors of a diagonal cell are.
    /// </summary>
    public class StringEqualityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Length == 2 && string.Equals(values[0] as string, values[1] as string, StringComparison.Ordinal);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Gives the input state of a spillover value, as the pane checks typed values.
    /// </summary>
    public class SpilloverValidationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double ? CompensationPresenter.CheckSpilloverValid((double)value) : InputState.Okay;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Gives the largest of the numbers bound, such as the tallest of several headers.
    /// </summary>
    public class MaxConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var numbers = values.OfType<double>().ToList();
            return numbers.Count == 0 ? DependencyProperty.UnsetValue : (object)numbers.Max();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
