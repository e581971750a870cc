namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;

    /// <summary>
    /// Plot extension methods.
    /// </summary>
    public static class PlotExtensionMethods
    {
        #region Fields

        #region internal

        internal static InterpreterEngine SyntaxEngine = new SyntaxCheckEngine();

        #endregion internal

        #region private

        /// <summary>
        /// A random number generator shared by the classes in this module
        /// </summary>
        private static readonly Random RandomValue = new Random();

        #endregion

        #endregion

        #region Methods

        #region public

        /// <summary>
        /// Converts a coordinator from the display coordinates to the object model coordinates.
        /// </summary>
        /// <param name="axis">
        /// The axis.
        /// </param>
        /// <param name="coordinate">
        /// The coordinate.
        /// </param>
        /// <returns>
        /// The world coordinate.
        /// </returns>
        public static double DisplayToWorld(this Axis axis, double coordinate)
        {
            // Checked here and not left to the instance call, so a null axis raises
            // ArgumentNullException rather than NullReferenceException.
            if (axis == null)
            {
                throw new ArgumentNullException("axis");
            }

            // The axis converts arrays only, so the value is wrapped in a one-element array and
            // the single result is read back out.
            return axis.DisplayToWorld(new[] { coordinate })[0];
        }

        /// <summary>
        /// Converts a coordinator from the object model coordinates to the display coordinates.
        /// </summary>
        /// <param name="axis">
        /// The axis.
        /// </param>
        /// <param name="coordinate">
        /// The coordinate.
        /// </param>
        /// <returns>
        /// The display coordinate.
        /// </returns>
        public static double WorldToDisplay(this Axis axis, double coordinate)
        {
            // This overload always rounds the display coordinate. Call the three-argument form
            // with false to keep the exact fraction.
            return axis.WorldToDisplay(coordinate, true);
        }

        /// <summary>
        /// Converts a coordinator from the object model coordinates to the display coordinates.
        /// </summary>
        /// <param name="axis">
        /// The axis.
        /// </param>
        /// <param name="coordinate">
        /// The coordinate.
        /// </param>
        /// <param name="round">
        /// The round flag.
        /// </param>
        /// <returns>
        /// The display coordinate.
        /// </returns>
        public static double WorldToDisplay(this Axis axis, double coordinate, bool round)
        {
            // Checked here because the one-element array call below would otherwise fail with a
            // less useful exception.
            if (axis == null)
            {
                throw new ArgumentNullException("axis");
            }

            // Same single-element wrapping as DisplayToWorld. The round flag is passed through
            // unchanged.
            return axis.WorldToDisplay(new[] { coordinate }, round)[0];
        }

        /// <summary>
        /// Converts the string array to csv format.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="separator">
        /// The separator.
        /// </param>
        /// <returns>
        /// The converted string.
        /// </returns>
        public static string ToCsv(this string[,] data, string separator)
        {
            // With no prefixes, every row begins directly with its first cell.
            return data.ToCsv(null, null, separator);
        }

        /// <summary>
        /// Converts the string array to csv format.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="dataPrefix">
        /// The data prefix.
        /// </param>
        /// <param name="separator">
        /// The separator.
        /// </param>
        /// <returns>
        /// The converted string.
        /// </returns>
        public static string ToCsv(this string[,] data, string dataPrefix, string separator)
        {
            // Header and data rows get the same prefix. Use the four-argument form to give the
            // first row a different one.
            return data.ToCsv(dataPrefix, dataPrefix, separator);
        }

        /// <summary>
        /// Converts the string array to csv format.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="headerPrefix">
        /// The header prefix.
        /// </param>
        /// <param name="dataPrefix">
        /// The data prefix.
        /// </param>
        /// <param name="separator">
        /// The separator.
        /// </param>
        /// <returns>
        /// The converted string.
        /// </returns>
        public static string ToCsv(this string[,] data, string headerPrefix, string dataPrefix, string separator)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // An empty separator would run the cells together, so it is refused along with null.
            if (string.IsNullOrEmpty(separator))
            {
                throw new ArgumentNullException("separator");
            }

            var builder = new StringBuilder();
            int rows = data.GetLength(0);
            int columns = data.GetLength(1);
            // Row 0 is treated as the header, so only the first row gets headerPrefix. For
            // example, with headerPrefix "#", dataPrefix ">" and separator ",", the rows {a,b} and
            // {1,2} give "#a,b" then ">1,2", each ending in a newline.
            string prefix = headerPrefix;

            for (int i = 0; i < rows; i++)
            {
                // A null or empty prefix writes nothing, so the row starts at its first cell.
                if (!string.IsNullOrEmpty(prefix))
                {
                    builder.Append(prefix);
                }

                // The separator goes between cells only, never before the first one or after the
                // last one, so a row of 3 cells holds exactly 2 separators.
                string sep = string.Empty;
                for (int j = 0; j < columns; j++)
                {
                    builder.Append(sep);
                    // Cell text is appended as it is, with no quoting or escaping. A cell that
                    // contains the separator or a newline will therefore shift the columns when
                    // the text is read back.
                    builder.Append(data[i, j]);
                    sep = separator;
                }

                // Every row ends with a newline, including the last one. An array with zero rows
                // gives an empty string.
                builder.Append(Environment.NewLine);

                // From the second row onward, the data prefix replaces the header prefix.
                prefix = dataPrefix;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts the given value to a double.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The evaluated result.
        /// </returns>
        public static double ToDouble(this object value)
        {
            // Only boxed double and int are recognised. Any other type, including float, long or
            // decimal, and also null, gives NaN instead of an exception.
            if (value is double)
            {
                return (double)value;
            }

            if (value is int)
            {
                return (int)value;
            }
            
            return double.NaN;
        }

        /// <summary>
        /// Checks the syntax of the given text.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <returns>
        /// The <see cref="InterpreterError"/>.
        /// </returns>
        public static InterpreterError CheckSyntax(this InterpreterContext context, string text)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Null or empty text counts as valid, and null means no error.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // The interpreter is disposed after every check, so each call builds and prepares a
            // fresh one.
            using (var interpreter = new Interpreter(text, context, SyntaxEngine))
            {
                // Prepare must run before Evaluate.
                interpreter.Prepare();
                return interpreter.Evaluate() as InterpreterError;
            }
        }

        /// <summary>
        /// Converts a collection of Kaluza messages to a tooltip string.
        /// </summary>
        /// <param name="messages">
        /// The messages.
        /// </param>
        /// <returns>
        /// The tooltip string.
        /// </returns>
        public static string ToolTip(this IEnumerable<KaluzaMessage> messages)
        {
            // A null or empty sequence gives an empty string instead of throwing.
            var builder = new StringBuilder();

            if (messages != null)
            {
                // Separators are only placed between messages, so the tooltip has no trailing
                // newline.
                string seperator = string.Empty;

                foreach (var message in messages)
                {
                    builder.Append(seperator);
                    // A null element gives an empty line, because the single-message overload
                    // turns null into an empty string.
                    builder.Append(message.ToolTip());
                    seperator = Environment.NewLine;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts a Kaluza message to a tooltip string.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <returns>
        /// The tooltip string.
        /// </returns>
        public static string ToolTip(this KaluzaMessage message)
        {
            if (message == null)
            {
                return string.Empty;
            }

            // The text and the error code are filled into a format taken from PlotConstants, and
            // the current culture decides how the code number is written.
            return string.Format(CultureInfo.CurrentCulture, PlotConstants.ErrorCodeToolTipFormat, message.Message, message.ErrorCode);
        }
        
        /// <summary>
        /// Determines whether [is population statistic] [the specified correlation statistic].
        /// </summary>
        /// <param name="correlationStatistic">
        /// The correlation statistic.
        /// </param>
        /// <returns>
        /// The <see langword="true"/> if the given statistic is a population statistic.
        /// </returns>
        public static bool IsPopulationStatistic(this CorrelationStatistic correlationStatistic)
        {
            // Population statistics describe gate counts or proportions, while the false group
            // describes values of a measured parameter.
            switch (correlationStatistic)
            {
                case CorrelationStatistic.Count:
                case CorrelationStatistic.PercentTotal:
                case CorrelationStatistic.RelativePercent:
                case CorrelationStatistic.PercentGated:
                case CorrelationStatistic.GatedEvents:
                    return true;
                case CorrelationStatistic.Median:
                case CorrelationStatistic.MedianBin:
                case CorrelationStatistic.Mode:
                case CorrelationStatistic.Minimum:
                case CorrelationStatistic.Maximum:
                case CorrelationStatistic.ArithmeticMean:
                case CorrelationStatistic.GeometricMean:
                case CorrelationStatistic.StdDev:
                case CorrelationStatistic.CV:
                case CorrelationStatistic.HPCV:
                case CorrelationStatistic.Peak_Position:
                    return false;
            }

            // Any enum value not listed above throws here. A new CorrelationStatistic member must
            // be added to one of the two groups, or both this method and IsParameterStatistic will
            // fail for it.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether [is parameter statistic] [the specified correlation statistic].
        /// </summary>
        /// <param name="correlationStatistic">
        /// The correlation statistic.
        /// </param>
        /// <returns>
        /// The <see langword="true"/> if the given statistic is a parameter statistic.
        /// </returns>
        public static bool IsParameterStatistic(this CorrelationStatistic correlationStatistic)
        {
            // Defined as the opposite of IsPopulationStatistic, so it throws for the same unlisted
            // values.
            return !correlationStatistic.IsPopulationStatistic();
        }
        
        #endregion public

        #endregion

        #region Classes

        #region internal

        /// <summary>
        /// Provides thin syntax checking.
        /// </summary>
        internal sealed class SyntaxCheckEngine : InterpreterEngine
        {
            #region Methods

            /// <summary>
            /// Creates an arithmetic mean resource.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="measurement">
            /// The measurement.
            /// </param>
            /// <param name="scale">
            /// The scale.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see langword="double"/>.
            /// </returns>
            public override InterpreterResource<double> CreateArithmeticMeanStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
            {
                return new SyntaxCheckDoubleResource();
            }

            /// <summary>
            /// Creates a count statistic.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see langword="int"/>.
            /// </returns>
            public override InterpreterResource<int> CreateCountStat(InterpreterContext context, Gate gate, DataSetRef data)
            {
                return new SyntaxCheckIntResource();
            }

            /// <summary>
            /// Creates a coefficient of variance statistic.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="measurement">
            /// The measurement.
            /// </param>
            /// <param name="scale">
            /// The scale.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see langword="double"/>.
            /// </returns>
            public override InterpreterResource<double> CreateCvStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
            {
                return new SyntaxCheckDoubleResource();
            }

            /// <summary>
            /// Creates a geometric mean statistic.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="measurement">
            /// The measurement.
            /// </param>
            /// <param name="scale">
            /// The scale.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see langword="double"/>.
            /// </returns>
            public override InterpreterResource<double> CreateGeometricMeanStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
            {
                return new SyntaxCheckDoubleResource();
            }

            /// <summary>
            /// Creates an HPCV statistic.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="measurement">
            /// The measurement.
            /// </param>
            /// <param name="scale">
            /// The scale.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see langword="double"/>.
            /// </returns>
            public override InterpreterResource<double> CreateHpcvStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
            {
                return new SyntaxCheckDoubleResource();
            }

            /// <summary>
            /// Creates a maximum statistic.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="measurement">
            /// The measurement.
            /// </param>
            /// <param name="scale">
            /// The scale.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see langword="double"/>.
            /// </returns>
            public override InterpreterResource<double> CreateMaxStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
            {
                return new SyntaxCheckDoubleResource();
            }

            /// <summary>
            /// Creates a median statistic.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="measurement">
            /// The measurement.
            /// </param>
            /// <param name="scale">
            /// The scale.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see langword="double"/>.
            /// </returns>
            public override InterpreterResource<double> CreateMedianStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
            {
                return new SyntaxCheckDoubleResource();
            }

            /// <summary>
            /// Creates a median bin statistic.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="measurement">
            /// The measurement.
            /// </param>
            /// <param name="scale">
            /// The scale.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see langword="double"/>.
            /// </returns>
            public override InterpreterResource<double> CreateMedianBinStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
            {
                return new SyntaxCheckDoubleResource();
            }

            /// <summary>
            /// Creates a minimum statistic.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="measurement">
            /// The measurement.
            /// </param>
            /// <param name="scale">
            /// The scale.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see langword="double"/>.
            /// </returns>
            public override InterpreterResource<double> CreateMinStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
            {
                return new SyntaxCheckDoubleResource();
            }

            /// <summary>
            /// Creates a mode statistic.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="measurement">
            /// The measurement.
            /// </param>
            /// <param name="scale">
            /// The scale.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see langword="double"/>.
            /// </returns>
            public override InterpreterResource<double> CreateModeStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
            {
                return new SyntaxCheckDoubleResource();
            }

            /// <summary>
            /// Creates a percent gated statistic.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see cref="Percent"/>.
            /// </returns>
            public override InterpreterResource<Percent> CreatePctGatedStat(InterpreterContext context, Gate gate, DataSetRef data)
            {
                return new SyntaxCheckPercentResource();
            }

            /// <summary>
            /// Creates a percent total statistic.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see cref="Percent"/>.
            /// </returns>
            public override InterpreterResource<Percent> CreatePctTotalStat(InterpreterContext context, Gate gate, DataSetRef data)
            {
                return new SyntaxCheckPercentResource();
            }

            /// <summary>
            /// Creates a standard deviation statistic.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="measurement">
            /// The measurement.
            /// </param>
            /// <param name="scale">
            /// The scale.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see langword="double"/>.
            /// </returns>
            public override InterpreterResource<double> CreateStdevStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
            {
                return new SyntaxCheckDoubleResource();
            }

            /// <summary>
            /// Creates an absolute count statistic.
            /// </summary>
            /// <param name="context">
            /// The context.
            /// </param>
            /// <param name="gate">
            /// The gate.
            /// </param>
            /// <param name="data">
            /// The data.
            /// </param>
            /// <returns>
            /// An interpreter resource of <see cref="AbsValue"/>.
            /// </returns>
            public override InterpreterResource<AbsValue> CreateAbsCntStat(InterpreterContext context, Gate gate, DataSetRef data)
            {
                return new SyntaxCheckAbsCntResource();
            }

            /// <summary>
            /// Gets the value of the keyword description.
            /// </summary>
            /// <param name="keyword">
            /// The keyword.
            /// </param>
            /// <returns>
            /// The value of the keyword description.
            /// </returns>
            public override string GetKeywordDescription(string keyword)
            {
                // The keyword is echoed back as its own description, because a syntax check needs
                // no real descriptions.
                return keyword;
            }

            /// <summary>
            /// Notifies of the step been executed.
            /// </summary>
            /// <param name="phase">
            /// The phase.
            /// </param>
            /// <param name="name">
            /// The name.
            /// </param>
            /// <param name="args">
            /// The arguments.
            /// </param>
            /// <param name="result">
            /// The result.
            /// </param>
            public override void StepExecuted(string phase, string name, object[] args, object result)
            {
            }

            /// <summary>
            /// Converts a <see langword="double"/> to a string.
            /// </summary>
            /// <param name="value">
            /// The value.
            /// </param>
            /// <returns>
            /// The <see langword="string"/>.
            /// </returns>
            public override string ToString(double value)
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }

            /// <summary>
            /// Converts a <see langword="int"/> to a string.
            /// </summary>
            /// <param name="value">
            /// The value.
            /// </param>
            /// <returns>
            /// The <see langword="string"/>.
            /// </returns>
            public override string ToString(int value)
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }

            /// <summary>
            /// Converts a <see cref="InterpreterError"/> to a string.
            /// </summary>
            /// <param name="value">
            /// The value.
            /// </param>
            /// <returns>
            /// The <see langword="string"/>.
            /// </returns>
            public override string ToString(InterpreterError value)
            {
                // Calls the instance ToString on value, so a null error throws.
                return value.ToString();
            }

            /// <summary>
            /// Converts a <see cref="Percent"/> to a string.
            /// </summary>
            /// <param name="value">
            /// The value.
            /// </param>
            /// <returns>
            /// The <see langword="string"/>.
            /// </returns>
            public override string ToString(Percent value)
            {
                // Only the numeric part is formatted, with no percent sign.
                return value.Value.ToString(CultureInfo.CurrentCulture);
            }

            /// <summary>
            /// Converts a <see langword="string"/> to a string.
            /// </summary>
            /// <param name="value">
            /// The value.
            /// </param>
            /// <returns>
            /// The <see langword="string"/>.
            /// </returns>
            public override string ToString(string value)
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }

            #endregion
        }

        /// <summary>
        /// A syntax check interpreter integer resource.
        /// </summary>
        private sealed class SyntaxCheckIntResource : InterpreterResource<int>
        {
            #region Properties

            #region public

            /// <summary>
            /// Gets the value of the interpreter resource.
            /// </summary>
            public override int Value
            {
                get
                {
                    // Next(int.MaxValue - 1) gives 0 to int.MaxValue - 2, so the result is 1 to
                    // int.MaxValue - 1. It is never zero, so a formula that divides by a count
                    // cannot fail the check with a division by zero.
                    return 1 + RandomValue.Next(int.MaxValue - 1);
                }
            }

            #endregion public

            #endregion

            #region Methods

            #region protected

            /// <summary>
            /// Disposes the resource.
            /// </summary>
            /// <param name="disposing">
            /// The value indicating whether to perform managed clean-up.
            /// </param>
            protected override void Dispose(bool disposing)
            {
                // EMPTY
            }

            #endregion

            #endregion
        }

        /// <summary>
        /// A syntax check interpreter nullable integer resource.
        /// </summary>
        private sealed class SyntaxCheckIntNullResource : InterpreterResource<int?>
        {
            #region Properties

            #region public

            /// <summary>
            /// Gets the value of the interpreter resource.
            /// </summary>
            public override int? Value
            {
                get
                {
                    // Same range as the int resource, 1 to int.MaxValue - 1. The value is never
                    // null.
                    return 1 + RandomValue.Next(int.MaxValue - 1);
                }
            }

            #endregion public

            #endregion

            #region Methods

            #region protected

            /// <summary>
            /// Disposes the resource.
            /// </summary>
            /// <param name="disposing">
            /// The value indicating whether to perform managed clean-up.
            /// </param>
            protected override void Dispose(bool disposing)
            {
                // EMPTY
            }

            #endregion

            #endregion
        }

        /// <summary>
        /// A syntax check interpreter AbsCount resource.
        /// </summary>
        private sealed class SyntaxCheckAbsCntResource : InterpreterResource<AbsValue>
        {
            #region Properties

            #region public

            /// <summary>
            /// Gets the value of the interpreter resource.
            /// </summary>
            public override AbsValue Value
            {
                get
                {
                    // The same range, 1 to int.MaxValue - 1, converted to double before it is
                    // wrapped.
                    return new AbsValue((double)(1 + RandomValue.Next(int.MaxValue - 1)));
                }
            }

            #endregion public

            #endregion

            #region Methods

            #region protected

            /// <summary>
            /// Disposes the resource.
            /// </summary>
            /// <param name="disposing">
            /// The value indicating whether to perform managed clean-up.
            /// </param>
            protected override void Dispose(bool disposing)
            {
                // EMPTY
            }

            #endregion

            #endregion
        }

        /// <summary>
        /// A syntax check interpreter double resource.
        /// </summary>
        private sealed class SyntaxCheckDoubleResource : InterpreterResource<double>
        {
            #region Properties

            #region public

            /// <summary>
            /// Gets the value of the interpreter resource.
            /// </summary>
            public override double Value
            {
                get
                {
                    // NextDouble gives a value in [0, 1), so the result is in [1, 2). It stays
                    // above zero, which keeps division and logarithms from failing the check.
                    return 1.0 + RandomValue.NextDouble();
                }
            }

            #endregion public

            #endregion

            #region Methods

            #region protected

            /// <summary>
            /// Disposes the resource.
            /// </summary>
            /// <param name="disposing">
            /// The value indicating whether to perform managed clean-up.
            /// </param>
            protected override void Dispose(bool disposing)
            {
                // EMPTY
            }

            #endregion

            #endregion
        }

        /// <summary>
        /// A syntax check interpreter percent resource.
        /// </summary>
        private sealed class SyntaxCheckPercentResource : InterpreterResource<Percent>
        {
            #region Properties

            #region public

            /// <summary>
            /// Gets the value of the interpreter resource.
            /// </summary>
            public override Percent Value
            {
                get
                {
                    // The same [1, 2) range as the double resource, wrapped in a Percent.
                    return new Percent(1.0 + RandomValue.NextDouble());
                }
            }

            #endregion public

            #endregion

            #region Methods

            #region protected

            /// <summary>
            /// Disposes the resource.
            /// </summary>
            /// <param name="disposing">
            /// The value indicating whether to perform managed clean-up.
            /// </param>
            protected override void Dispose(bool disposing)
            {
                // EMPTY
            }

            #endregion

            #endregion
        }

        #endregion internal

        #endregion
    }
}
