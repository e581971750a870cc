/*
 * Implements the base entry control for a nullable double. TryParse reads the text in the current
 * culture, rounds it to DecimalPlaces and accepts it only within Minimum..Maximum; empty text
 * means null only when IsAllowNull is set. FormatValueForDisplay uses a fixed-decimals "N" format
 * when the value already fits DecimalPlaces and the full number otherwise. ForceValue follows
 * every Value change as a non-null copy that falls back to Minimum, and InitialValue fills a Value
 * that is still null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Common.Controls
{
    public class NumericControl : InvalidControl<double?>
    {
        public static readonly DependencyProperty IsAllowNullProperty = Register("IsAllowNull", typeof(bool), typeof(NumericControl), false, OnIsAllowNullValueChanged);
		public bool IsAllowNull
		{
			get { return (bool)GetValue(IsAllowNullProperty); }
			set { SetValue(IsAllowNullProperty, value); }
		}

		private static void OnIsAllowNullValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{

		}

		/// <summary>
		/// Registered as double? with a boxed 0.0 default while the getter casts to double; its
		/// only writer is the ValueChanged handler in the constructor.
		/// </summary>
		public static readonly DependencyProperty ForceValueProperty = Register("ForceValue", typeof(double?), typeof(NumericControl), 0.0, OnForceValueChanged);
		public double ForceValue
		{
			get { return (double)GetValue(ForceValueProperty); }
			private set { SetValue(ForceValueProperty, value); }
		}

		private static void OnForceValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{

		}



		/// <summary>
		/// A change only reformats the current Value; the value itself is not rounded again.
		/// </summary>
		public static readonly DependencyProperty DecimalPlacesProperty = Register("DecimalPlaces", typeof(int), typeof(NumericControl), 0, OnDecimalPlacesChanged);
        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        private static void OnDecimalPlacesChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            NumericControl control = obj as NumericControl;

            if (control == null)
                return;

            control.SetTextToValue();
        }


        public static readonly DependencyProperty MaximumProperty = Register("Maximum", typeof(double), typeof(NumericControl), double.MaxValue, OnMaximumChanged);
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Bounds changes only recolour the current text; a Value that is now out of range is kept
        /// until the next commit.
        /// </summary>
        private static void OnMaximumChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            NumericControl control = obj as NumericControl;

            if (control == null)
                return;

            control.SetColor();
        }


        public static readonly DependencyProperty MinimumProperty = Register("Minimum", typeof(double), typeof(NumericControl), double.MinValue, OnMinimumChanged);
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static void OnMinimumChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            NumericControl control = obj as NumericControl;

            if (control == null)
                return;

            control.SetColor();
        }


        /// <summary>
        /// The value the box takes while its Value is still null.
        /// </summary>
        public static readonly DependencyProperty InitialValueProperty = Register("InitialValue", typeof(double?), typeof(NumericControl), null, OnInitialValueChanged);
        public double? InitialValue
        {
            get { return (double?)GetValue(InitialValueProperty); }
            set { SetValue(InitialValueProperty, value); }
        }

        private static void OnInitialValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            NumericControl control = obj as NumericControl;

            // Applies only while Value is null; once Value has a number, later InitialValue
            // changes are ignored.
            if (control == null || control.Value.HasValue)
                return;

            control.Value = control.InitialValue;
        }


        public NumericControl() : base()
        {
            ValueChanged += (sender,e)=> 
            {
                // A null Value falls back to Minimum, e.g. with Minimum 0 a cleared box gives
                // ForceValue 0; with the default Minimum this is double.MinValue.
                ForceValue = Value.HasValue ? Value.Value : this.Minimum;                
            };
        }

        protected override bool TryParse(string text, out double? result)
        {
            result = null;

            // Whitespace-only text counts as empty. Without IsAllowNull it falls through to
            // double.TryParse, which rejects it.
            if (string.IsNullOrEmpty(text.Trim()) && IsAllowNull) 
            {
                return true;
            }

            double parsedValue;

            // Leading or trailing spaces and exponents are not among the allowed styles, so " 5"
            // and "1e3" are rejected. With DecimalPlaces 2 in en-US, "1,234.567" is read as
            // 1234.567 and rounded to 1234.57.
            if (double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out parsedValue))
            {
                parsedValue = Math.Round(parsedValue, DecimalPlaces);

                // Bounds are checked after rounding: with Maximum 10 and DecimalPlaces 0, "10.4"
                // becomes 10 and is accepted, while "10.6" becomes 11 and is rejected.
                if (parsedValue >= Minimum && parsedValue <= Maximum)
                {
                    result = parsedValue;
                    return true;
                }
            }

            return false;
        }

        protected override string FormatValueForDisplay(double? value)
        {
            if (value != null)
            {
                // Values with more digits than DecimalPlaces are shown in full rather than hiding
                // digits. With DecimalPlaces 2 in en-US, 3.14159 shows as "3.14159", while 1234
                // shows as "1,234.00".
                if (Math.Round((double)value, DecimalPlaces) != value)
                {
                    return ((double)value).ToString(CultureInfo.CurrentCulture);
                }
                else
                {
                    return ((double)value).ToString("N" + DecimalPlaces, CultureInfo.CurrentCulture);
                }
            }

            // Null shows as empty text, which parses back to null only when IsAllowNull is set.
            return "";
        }
    }
}
