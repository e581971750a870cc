/*
 * Implements the base entry control for a string value, accepting text when Validator is null or
 * returns true for it, after trimming when AutoTrim is on. The value is displayed exactly as
 * stored. A Validator change recolours the current text at once and calls a virtual hook so
 * subclasses can react.
 */
using System;
using System.Windows;

namespace SELRODEX.Kaluza.UI.Common.Controls
{
    public abstract class StringControl : InvalidControl<string>
    {
        public static readonly DependencyProperty AutoTrimProperty = Register("AutoTrim", typeof(bool), typeof(StringControl), false, OnAutoTrimChanged);
        public bool AutoTrim
        {
            get { return (bool)GetValue(AutoTrimProperty); }
            set { SetValue(AutoTrimProperty, value); }
        }

        /// <summary>
        /// AutoTrim is read on each TryParse call, so a change only affects the next recolour or
        /// commit.
        /// </summary>
        private static void OnAutoTrimChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

        }


        public static readonly DependencyProperty ValidatorProperty = Register("Validator", typeof(Func<string, bool>), typeof(StringControl), null, OnValidatorChanged);
        public Func<string, bool> Validator
        {
            get { return (Func<string, bool>)GetValue(ValidatorProperty); }
            set { SetValue(ValidatorProperty, value); }
        }

        private static void OnValidatorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Direct cast: this callback is meant only for StringControl instances.
            var control = (StringControl)obj;

            control.SetColor();
            control.OnValidatorChanged();
        }

        protected virtual void OnValidatorChanged() { }
        

        protected override bool TryParse(string text, out string result)
        {
            result = "";

            // With AutoTrim, " abc " is validated and committed as "abc", and the box then shows
            // "abc".
            var output = AutoTrim ? text.Trim() : text;

            if (Validator == null || Validator(output))
            {
                result = output;
                return true;
            }

            // On failure result stays "", which CommitValue ignores because it only uses result
            // when parsing succeeds.
            return false;
        }

        protected override string FormatValueForDisplay(string value)
        {
            return value;
        }

        protected StringControl() : base() { }
    }
}
