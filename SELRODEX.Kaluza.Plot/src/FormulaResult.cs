/*
 * Turns one evaluation result into what a table cell shows: a display string, an error flag, a
 * label flag and tooltip messages. The first constructor tests the result's type in a fixed order:
 * null, AbsValue, double, int, Percent, ColorTextValue, string, and anything else is cast to
 * InterpreterError. Numeric kinds are formatted through StatisticsFormatProviders with the given
 * host. The second constructor builds an error result from a KaluzaException's messages.
 */
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot {
    public class FormulaResult {
        private readonly object _Result;
        private readonly string _Value;
        private readonly bool _IsError;
        private readonly bool _IsLabel;
        /// <summary>
        /// Set only by the InterpreterError branch and by the exception constructor; in every other
        /// case it stays null, and ToolTip passes it straight to the ToolTip extension.
        /// </summary>
        private readonly IEnumerable<KaluzaMessage> Messages;

        public FormulaResult(IStatisticsHost host, object result) {
            _Result = result;
            // A null result is an error with no messages, and IsLabel stays false.
            if (result == null) {
                _Value = PlotConstants.ErrorValue;
                _IsError = true;
                return;
            }

            if (result is AbsValue) {
                AbsValue absValue = result as AbsValue;
                // An NA value and a missing inner value both show the NA marker; neither is
                // flagged as an error.
                if (absValue.IsNA) {
                    _Value = PlotConstants.NaValue;
                    return;
                }
                if (absValue.Value == null) {
                    _Value = PlotConstants.NaValue;
                    return;
                }

                _Value = StatisticsFormatProviders.FormatWholeNumber(host, absValue.Value, false);
                return;
            }

            // Number branches return before IsLabel is set, so formatted numbers are never labels.
            if (result is double) {
                _Value = StatisticsFormatProviders.FormatFractionalNumber(host, result, false);
                return;
            }

            if (result is int) {
                _Value = StatisticsFormatProviders.FormatWholeNumber(host, result, false);
                return;
            }

            if (result is Percent) {
                _Value = StatisticsFormatProviders.FormatPercentValue(host, result, false);
                return;
            }

            if (result is ColorTextValue) {
                ColorTextValue colorTextValue = result as ColorTextValue;
                _Value = colorTextValue.Text;
                return;
            }

            string s = result as string;
            if (s != null) {
                _Value = s;
                // This is a reference comparison, so only the ErrorValue instance itself counts as
                // an error; an equal string built elsewhere shows as ordinary label text.
                _IsError = ReferenceEquals(s, PlotConstants.ErrorValue);
            }
            else {
                // Any other type reaching this point must be an InterpreterError; otherwise the
                // direct cast throws InvalidCastException.
                InterpreterError error = (InterpreterError)result;
                _Value = PlotConstants.ErrorValue;
                _IsError = true;
                Messages = error.Messages;
            }
            // Reached only by the string and error branches, so text and errors are labels.
            _IsLabel = true;
        }

        public FormulaResult(KaluzaException ex) {
            _Value = PlotConstants.ErrorValue;
            _IsError = true;
            _IsLabel = true;
            Messages = ex.Messages;
        }

        public object Result {
            get { return _Result; }
        }

        public string Value {
            get { return _Value; }
        }

        public bool IsError {
            get { return _IsError; }
        }

        public bool IsLabel {
            get { return _IsLabel; }
        }

        public string ToolTip {
            get { return Messages.ToolTip(); }
        }
    }
}
