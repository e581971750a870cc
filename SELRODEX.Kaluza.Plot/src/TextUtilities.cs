/*
 * Builds WPF FormattedText for the plot overlays using the current culture, left-to-right flow and
 * one fixed typeface. The overloads differ by argument shape and color: the one-string form draws
 * in black, the brush form uses the caller's brush and the remaining forms draw in blue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot {

    public class TextUtilities {

        public static FormattedText GetText(String format, String text, Double fontsize) {
            return new FormattedText(String.Format(CultureInfo.CurrentCulture, format, text),
                            CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Microsoft Yahei"),
                            fontsize,
                            Brushes.Black);
        }

        /// <summary>
        /// The second and third strings fill {0} and {1} of the format, and this overload serves
        /// the algorithm caption and name.
        /// </summary>
        public static FormattedText GetText(String format, String algorithm, String type, Double fontsize) {
            return new FormattedText(String.Format(CultureInfo.CurrentCulture, format, algorithm, type),
                            CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Microsoft Yahei"),
                            fontsize,
                            Brushes.Blue);
        }

        public static FormattedText GetText(String format, String text, Double fontsize, Brush br) {
            return new FormattedText(String.Format(CultureInfo.CurrentCulture, format, text),
                            CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Microsoft Yahei"),
                            fontsize,
                            br);
        }

        /// <summary>
        /// The inner String.Format fills the phase and numbers using the current culture; the outer
        /// call has no arguments, so it passes that text through as a format string, and braces in
        /// a phase label are parsed as format syntax.
        /// </summary>
        public static FormattedText GetText(String phase, String format, Double result, Double mean, Double fontsize) {
            return new FormattedText(String.Format(CultureInfo.CurrentCulture, String.Format(format, phase, result, mean)),
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface("Microsoft Yahei"),
            fontsize,
            Brushes.Blue);
        }

        /// <summary>
        /// Uses the same two-step formatting as the mean overload, for lines with a single number
        /// such as the S percentage or the CV.
        /// </summary>
        public static FormattedText GetText(String phase, String format, Double result, Double fontsize) {
            return new FormattedText(String.Format(CultureInfo.CurrentCulture, String.Format(format, phase, result)),
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface("Microsoft Yahei"),
            fontsize,
            Brushes.Blue);
        }
    }

}
