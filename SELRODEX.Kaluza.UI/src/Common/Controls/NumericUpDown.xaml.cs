/*
 * Provides a numeric up/down control built on NumericControl, plus subclasses that change how text
 * is parsed and shown. The up and down buttons first commit any pending text, then step Value by
 * Change and clamp it to Minimum and Maximum. The legacy variant accepts typed text only inside
 * bounds rounded to DecimalPlaces. The other variants mostly differ in display format, decimal
 * places, button visibility and whether blank text is allowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Common.Controls
{
    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    public partial class NumericUpDown : NumericControl
    {
        public NumericUpDown()
        {
            InitializeComponent();
            // Hands the XAML text box and a border-recoloring action to the NumericControl base,
            // which uses them for editing and highlighting.
            TextBox = NUDTextBox;
            SetBorderBrush = brush => Border.SetValue(Control.BorderBrushProperty, brush);
        }

        private void Down_Click(object sender, RoutedEventArgs e)
        {
            // Commits pending text first, so the step starts from the number the user typed rather
            // than the last committed Value.
            CommitValue();
            // With no value, Down starts at Maximum; otherwise it subtracts Change and clamps the
            // result. For example, Value 0.5 with Change 1 and Minimum 0 gives -0.5, which is
            // clamped to 0.
            double newValue = Value == null ? Maximum : Value.Value - Change;
            
            if (newValue < Minimum) Value = Minimum;
            else if (newValue > Maximum) Value = Maximum;
            else Value = newValue;

            // Puts keyboard focus back in the text box after the button click.
            if (TextBox != null) TextBox.Focus();
        }

        private void Up_Click(object sender, RoutedEventArgs e)
        {
            CommitValue();
            // With no value, Up starts at Minimum; otherwise it adds Change and clamps the result.
            // For example, Value 9.5 with Change 1 and Maximum 10 gives 10.5, which is clamped to
            // 10.
            double newValue = Value == null ? Minimum : Value.Value + Change;
            
            if (newValue > Maximum) Value = Maximum;
            else if (newValue < Minimum) Value = Minimum;
            else Value = newValue;

            if (TextBox != null) TextBox.Focus();
        }

        public static readonly DependencyProperty ChangeProperty =
            Register(nameof(Change), typeof(double), typeof(NumericUpDown), 1.0, OnChangeChanged);
        public double Change
        {
            get { return (double)GetValue(ChangeProperty); }
            set { SetValue(ChangeProperty, value); }
        }
        private static void OnChangeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }
    }

    public class LegacyNumericUpDown : NumericUpDown
    {
        protected override bool TryParse(string text, out double? result)
        {
            result = null;
            // Blank text yields null only when IsAllowNull is set; otherwise blank text falls
            // through and fails to parse.
            if (string.IsNullOrEmpty(text.Trim()) && IsAllowNull) return true;

            double decimalValue;
            // Bounds are rounded to DecimalPlaces and then compared with an IsZero tolerance. For
            // example, Minimum 0.004 with DecimalPlaces 2 becomes 0.00, so typed "0" is accepted.
            var minimum = Math.Round(Minimum, DecimalPlaces);
            var maximum = Math.Round(Maximum, DecimalPlaces);

            // Accepts a sign, a decimal point and group separators in the current culture. Text
            // that does not parse, or is out of range, returns false with result still null.
            if (Double.TryParse(text, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.CurrentCulture, out decimalValue))
                if (decimalValue > minimum || (decimalValue - minimum).IsZero())
                    if (decimalValue < maximum || (decimalValue - maximum).IsZero())
                    {
                        result = decimalValue;
                        return true;
                    }

            return false;
        }

        protected override string FormatValueForDisplay(double? value)
        {
            // The "N" format uses the current culture: with DecimalPlaces 2, 1234.5 shows as
            // "1,234.50" in an en-US culture, and null shows as empty text.
            if (value.HasValue)
                return value.Value.ToString("N" + DecimalPlaces, System.Globalization.CultureInfo.CurrentCulture);
            return "";
        }
    }

    public class GateDisplayNumericUpDown : LegacyNumericUpDown
    {
        public GateDisplayNumericUpDown()
        {
            DecimalPlaces = 2;
        }
    }

    public class DecadeNumericUpDown : NumericUpDown
    {
        protected override string FormatValueForDisplay(double? value)
        {
            if (value.HasValue)
                return value.Value.ToString("N" + DecimalPlaces, System.Globalization.CultureInfo.CurrentCulture);
            return "";
        }
    }

    public class NoUpDownNumeric : NumericUpDown
    {
        public NoUpDownNumeric()
        {
            // Whole numbers only, no step buttons, and blank input is allowed as null.
            DecimalPlaces = 0;
            _UpButton.Visibility = Visibility.Collapsed;
            _DownButton.Visibility = Visibility.Collapsed;
            IsAllowNull = true;
        }

        protected override string FormatValueForDisplay(double? value)
        {
            if (value.HasValue)
                return value.Value.ToString("N" + DecimalPlaces, System.Globalization.CultureInfo.CurrentCulture);
            return "";
        }
    }
}
