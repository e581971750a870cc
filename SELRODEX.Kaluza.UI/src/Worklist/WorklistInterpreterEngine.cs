/*
 * Interpreter engine for the worklist that only formats values and describes keywords. Every
 * statistic factory throws NotSupportedException, so evaluating a statistic through this engine
 * fails. Number-to-text conversion follows user settings: thousands-separator flags and
 * decimal-place counts are combined with format patterns from PlotConstants. NaN shows as the
 * constant NA text, and any interpreter error shows as the constant error text. Executed steps are
 * ignored.
 */
using System;
using System.Globalization;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
    public class WorklistInterpreterEngine : InterpreterEngine
    {
        #region Implementation methods

        /// <summary>
        /// This and each Create*Stat override below throw NotSupportedException, so no gate
        /// statistic can be produced with this engine.
        /// </summary>
        public override InterpreterResource<double> CreateArithmeticMeanStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        public override InterpreterResource<int> CreateCountStat(InterpreterContext context, Gate gate, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        public override InterpreterResource<AbsValue> CreateAbsCntStat(InterpreterContext context, Gate gate, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        public override InterpreterResource<double> CreateCvStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        public override InterpreterResource<double> CreateGeometricMeanStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        public override InterpreterResource<double> CreateHpcvStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        public override InterpreterResource<double> CreateMaxStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        public override InterpreterResource<double> CreateMedianStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        public override InterpreterResource<double> CreateMedianBinStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        public override InterpreterResource<double> CreateMinStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        public override InterpreterResource<double> CreateModeStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        public override InterpreterResource<Percent> CreatePctGatedStat(InterpreterContext context, Gate gate, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        public override InterpreterResource<Percent> CreatePctTotalStat(InterpreterContext context, Gate gate, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        public override InterpreterResource<double> CreateStdevStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// An unknown keyword is returned unchanged, so callers get some display text rather than
        /// nothing.
        /// </summary>
        public override string GetKeywordDescription(string keyword)
        {
            if (!KeywordDescriptions.Descriptions.Contains(keyword))
            {
                return keyword;
            }

            return KeywordDescriptions.Descriptions[keyword];
        }

        /// <summary>
        /// Intentionally empty: this engine does not track execution steps.
        /// </summary>
        public override void StepExecuted(string phase, string name, object[] args, object result)
        {
        }

        /// <summary>
        /// Works in two passes. The first String.Format places the configured number of float
        /// decimal places into the chosen pattern to build a format string. The second formats the
        /// value with that result. NaN is caught before any formatting.
        /// </summary>
        public override string ToString(double value)
        {
            if (double.IsNaN(value))
                return PlotConstants.NaValue;

            string format = String.Format(CultureInfo.CurrentCulture, Settings.Default.User_Options_Statistics_Float_UseThousandsSeparator
                ? PlotConstants.FractionalNumberWithGroupSeparatorFormat
                : PlotConstants.FractionalNumberFormat, Settings.Default.User_Options_Statistics_Float_NumberDecimalPlaces);

            return String.Format(CultureInfo.CurrentCulture, format, value);
        }

        /// <summary>
        /// No NaN case and no decimal-place count apply to integers; only the thousands-separator
        /// option picks the pattern.
        /// </summary>
        public override string ToString(int value)
        {
            string format = Settings.Default.User_Options_Statistics_Integer_UseThousandsSeparator ? PlotConstants.WholeNumberWithGroupSeparatorFormat : PlotConstants.WholeNumberFormat;

            return String.Format(CultureInfo.CurrentCulture, format, value);
        }

        /// <summary>
        /// The error's details are not shown; every error becomes the same marker text.
        /// </summary>
        public override string ToString(InterpreterError value)
        {
            return PlotConstants.ErrorValue;
        }

        /// <summary>
        /// Uses the float thousands-separator flag together with the percent decimal-place count.
        /// The stored Value is formatted as it is, with no scaling done here.
        /// </summary>
        public override string ToString(Percent value)
        {
            if (double.IsNaN(value.Value))
                return PlotConstants.NaValue;

            string format = String.Format(CultureInfo.CurrentCulture, Settings.Default.User_Options_Statistics_Float_UseThousandsSeparator
                ? PlotConstants.FractionalNumberWithGroupSeparatorFormat
                : PlotConstants.FractionalNumberFormat, Settings.Default.User_Options_Statistics_Percent_NumberDecimalPlaces);

            return String.Format(CultureInfo.CurrentCulture, format, value.Value);
        }

        /// <summary>
        /// Strings pass through unchanged.
        /// </summary>
        public override string ToString(string value)
        {
            return value;
        }

        #endregion
    }
}
