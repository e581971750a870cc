/*
 * Declares an abstract interpreter context whose subclasses supply syntax creation, lookups of
 * data sets, gates, measurements and function definitions, and text rewrites of formulas, and
 * hosts built-in formula functions as nested classes. Each built-in overrides Compute over an
 * object array of arguments. The numeric ones branch on whether each argument is int, double or
 * Percent, and raise a no-matching-types KaluzaException when nothing fits. Comparisons share
 * CompareNumberInternal and CompareNumberByDecimalDigits for a rounded 1-or-0 result, and
 * arithmetic shares CoerceInt to turn whole results of int operands back into int.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Concrete subclasses must implement every abstract member below. None of the nested built-in
    /// function classes call them; they rely only on the private static helpers here, which nested
    /// types may reach because C# lets them access their enclosing type's private members.
    /// </summary>
    public abstract class InterpreterContext
    {
        public abstract Syntax CreateSyntax();
        public abstract DataSetRef GetDataSetRef(int index);
        public abstract int DataSetCount { get; }
        public abstract Gate GetGate(DataSetRef ds, string name);
        public abstract Measurement GetMeasurement(DataSetRef ds, string name);
        public abstract InterpreterFunctionDefinition GetFunctionDefinition(string name);

        /// <summary>
        /// Each rewrite method takes the formula as a string and returns a string, so the caller
        /// gets the rewritten formula as the return value and its own string is left as it was.
        /// </summary>
        public abstract string RenameGate(string formula, DataSetRef ds, string source, string target);
        public abstract string RenameMeasurement(string formula, DataSetRef ds, string source, string target);
        public abstract string RenumberDataSet(string formula, int start, int delta);
        public abstract IEnumerable<string> GetAllMeasurementNames(string formula, DataSetRef dataSet);
        public abstract string RenumberQCDataSet(string formula, int pointedIndex);

        #region Buildin functions

        /// <summary>
        /// Accepts only int, double and Percent on each side and widens both to double, with a
        /// Percent contributing its Value. Any other type on either side, including null, leaves
        /// bCorrectType false and yields -1. The comparison step returns only 0 or 1, so -1 cannot
        /// be confused with a result and callers turn it into an error. Example: left 3 (int) and
        /// right 2.5 (double) become 3.0 and 2.5, and '&gt;' gives 1.
        /// </summary>
        private static int CompareNumberInternal(object leftArgs, object rightArgs, char opera)
        {
            double dLeft = 0;
            double dRight = 0;
            var bCorrectType = false;

            // The outer branch picks the right operand's type and the inner branch the left's. All
            // nine pairs reduce to the same two doubles, so a further numeric type would have to
            // be added at both levels.
            if (rightArgs is int)
            {
                if (leftArgs is int)
                {
                    bCorrectType = true;
                    dLeft = (Int32)leftArgs;
                    dRight = (Int32)rightArgs;
                }
                else if (leftArgs is Double)
                {
                    bCorrectType = true;
                    dLeft = (Double)leftArgs;
                    dRight = (Int32)rightArgs;
                }
                else if (leftArgs is Percent)
                {
                    var pcLeft = (Percent)leftArgs;
                    bCorrectType = true;
                    dLeft = pcLeft.Value;
                    dRight = (Int32)rightArgs;
                }
            }
            else if (rightArgs is Double)
            {
                if (leftArgs is Percent)
                {
                    var pcLeft = (Percent)leftArgs;
                    bCorrectType = true;
                    dLeft = pcLeft.Value;
                    dRight = (Double)rightArgs;
                }
                else if (leftArgs is Int32)
                {
                    bCorrectType = true;
                    dLeft = (Int32)leftArgs;
                    dRight = (Double)rightArgs;
                }
                else if (leftArgs is Double)
                {
                    bCorrectType = true;
                    dLeft = (Double)leftArgs;
                    dRight = (Double)rightArgs;
                }
            }
            else if (rightArgs is Percent)
            {
                if (leftArgs is Percent)
                {
                    var pcLeft = (Percent)leftArgs;
                    bCorrectType = true;
                    dLeft = pcLeft.Value;
                    var pcRight = (Percent)rightArgs;
                    dRight = pcRight.Value;
                }
                else if (leftArgs is Int32)
                {
                    bCorrectType = true;
                    dLeft = (Int32)leftArgs;
                    var pcRight = (Percent)rightArgs;
                    dRight = pcRight.Value;
                }
                else if (leftArgs is Double)
                {
                    bCorrectType = true;
                    dLeft = (Double)leftArgs;
                    var pcRight = (Percent)rightArgs;
                    dRight = pcRight.Value;
                }
            }

            return bCorrectType ? CompareNumberByDecimalDigits(dLeft, dRight, opera) : -1;
        }

        /// <summary>
        /// Both operands are rounded to four decimal places first, so values that differ only
        /// beyond the fourth decimal are treated as equal. Example: 0.12344 and 0.12341 both become
        /// 0.1234, so '=' gives 1 and '&gt;' gives 0. Math.Round without a MidpointRounding
        /// argument rounds exact halves to the even digit.
        /// </summary>
        private static int CompareNumberByDecimalDigits(double left, double right, char opera)
        {
            //Round number to keep only 4 decimal digits
            double dLeft = Math.Round(left, 4);
            double dRight = Math.Round(right, 4);

            switch (opera)
            {
                case '>':
                    return DoubleUtilities.GreaterThan(dLeft, dRight) ? 1 : 0;
                case '<':
                    return DoubleUtilities.LessThan(dLeft, dRight) ? 1 : 0;
                case '=':
                    // Equality is an exact test on the rounded values, while the two ordering
                    // operators go through DoubleUtilities.
                    return dLeft.Equals(dRight) ? 1 : 0;
                // An operator character other than '>', '<' or '=' falls through and returns 0,
                // indistinguishable from a false comparison.
                default:
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Returns a boxed int when the double is a whole number inside the int range, otherwise
        /// the original double. So 6.0 becomes 6, 2.5 stays 2.5, and 4294967296.0 stays a double
        /// because it fails the range check. NaN fails both comparisons and comes back as a double.
        /// </summary>
        private static object CoerceInt(double value)
        {
            // The range test runs before the cast because converting an out-of-range double to int
            // has an unspecified result in C#.
            if (value >= int.MinValue && value <= int.MaxValue)
            {
                int res = (int)value;
                // Comparing the truncated int with the original double detects a fractional part:
                // 7.5 casts to 7, which is not equal to 7.5, so the double is kept.
                if (res == value)
                    return res;
            }
            return value;
        }

        [Arg(1, ArgType.Numeric)]
        [Arg(0, ArgType.Numeric)]
        [Internal(true)]
        internal sealed class Add : InterpreterFunctionInstanceBase<double>
        {
            /// <summary>
            /// Dispatches on the right operand's type, then the left's. Only int + int is summed in
            /// double and passed through CoerceInt, so 2 + 3 yields the int 5 while int.MaxValue +
            /// 1 yields 2147483648.0 instead of wrapping to a negative int. Mixed pairs return an
            /// uncoerced double, so 2 + 3.0 gives 5.0. A Percent paired with int or double loses
            /// its Percent type and adds its Value as a plain number.
            /// </summary>
            protected override object Compute(object[] args)
            {
                if (args[1] is int)
                {
                    if (args[0] is int)
                    {
                        return CoerceInt((double)(int)args[0] + (int)args[1]);
                    }
                    else if (args[0] is double)
                    {
                        return (double)args[0] + (int)args[1];
                    }
                    else if (args[0] is Percent)
                    {
                        var arg0 = (Percent)args[0];
                        return arg0.Value + (int)args[1];
                    }
                }
                else if (args[1] is double)
                {
                    if (args[0] is int)
                    {
                        return (int)args[0] + (double)args[1];
                    }
                    else if (args[0] is double)
                    {
                        return (double)args[0] + (double)args[1];
                    }
                    else if (args[0] is Percent)
                    {
                        var arg0 = (Percent)args[0];
                        return arg0.Value + (double)args[1];
                    }
                }
                else if (args[1] is Percent)
                {
                    if (args[0] is int)
                    {
                        return (int)args[0] + ((Percent)args[1]).Value;
                    }
                    else if (args[0] is double)
                    {
                        return (double)args[0] + ((Percent)args[1]).Value;
                    }
                    else if (args[0] is Percent)
                    {
                        // Only Percent + Percent keeps the Percent type, wrapping the sum of both
                        // Values.
                        var arg0 = (Percent)args[0];
                        return new Percent(arg0.Value + ((Percent)args[1]).Value);
                    }
                }

                // Reached for any type other than int, double or Percent on either side, null
                // included.
                ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(message);
            }
        }

        [Internal(true)]
        [Arg(0, ArgType.String)]
        [Arg(1, ArgType.String)]
        internal sealed class Concatenate : InterpreterFunctionInstanceBase<string>
        {
            /// <summary>
            /// Both arguments are cast straight to string with no type dispatch; a null argument
            /// contributes nothing to the joined result.
            /// </summary>
            protected override object Compute(object[] args)
            {
                return (string)args[0] + (string)args[1];
            }
        }

        [Arg(0, ArgType.Numeric)]
        [Internal(true)]
        [Arg(1, ArgType.Numeric)]
        internal sealed class Divide : InterpreterFunctionInstanceBase<double>
        {
            /// <summary>
            /// Every one of the nine type pairs checks its divisor against zero before dividing, so
            /// a zero divisor raises DivideByZero rather than yielding infinity or NaN. int / int
            /// divides in double and goes through CoerceInt: 7 / 2 yields 3.5 and 6 / 3 yields the
            /// int 2, never C# integer truncation.
            /// </summary>
            protected override object Compute(object[] args)
            {
                if (args[1] is int)
                {
                    if (args[0] is int)
                    {
                        int arg1 = (int)args[1];
                        if (arg1 == 0)
                            throw new KaluzaException(ModelMessages.DivideByZero());
                        return CoerceInt((int)args[0] / (double)arg1);
                    }
                    else if (args[0] is double)
                    {
                        int arg1 = (int)args[1];
                        if (arg1 == 0)
                            throw new KaluzaException(ModelMessages.DivideByZero());
                        return (double)args[0] / arg1;
                    }
                    else if (args[0] is Percent)
                    {
                        int arg1 = (int)args[1];
                        if (arg1 == 0)
                            throw new KaluzaException(ModelMessages.DivideByZero());
                        // A Percent dividend over an int divisor returns a plain double, not a
                        // Percent.
                        var arg0 = (Percent)args[0];
                        return arg0.Value / arg1;
                    }
                }
                else if (args[1] is double)
                {
                    if (args[0] is int)
                    {
                        var arg1 = (double)args[1];
                        // The zero test is exact, so a tiny nonzero divisor such as 1e-300 passes
                        // and 1 / 1e-300 returns 1e300; negative zero compares equal to 0 and is
                        // rejected.
                        if (arg1 == 0)
                            throw new KaluzaException(ModelMessages.DivideByZero());
                        return (int)args[0] / arg1;
                    }
                    else if (args[0] is double)
                    {
                        var arg1 = (double)args[1];
                        if (arg1 == 0)
                            throw new KaluzaException(ModelMessages.DivideByZero());
                        return (double)args[0] / arg1;
                    }
                    else if (args[0] is Percent)
                    {
                        var arg1 = (double)args[1];
                        if (arg1 == 0)
                            throw new KaluzaException(ModelMessages.DivideByZero());
                        var arg0 = (Percent)args[0];
                        return arg0.Value / arg1;
                    }
                }
                else if (args[1] is Percent)
                {
                    if (args[0] is int)
                    {
                        var arg1 = ((Percent)args[1]).Value;
                        if (arg1 == 0)
                            throw new KaluzaException(ModelMessages.DivideByZero());
                        return (int)args[0] / arg1;
                    }
                    else if (args[0] is double)
                    {
                        var arg1 = ((Percent)args[1]).Value;
                        if (arg1 == 0)
                            throw new KaluzaException(ModelMessages.DivideByZero());
                        return (double)args[0] / arg1;
                    }
                    else if (args[0] is Percent)
                    {
                        // Percent / Percent keeps the Percent type, with the zero test made on the
                        // divisor's Value.
                        var arg1 = ((Percent)args[1]).Value;
                        if (arg1 == 0)
                            throw new KaluzaException(ModelMessages.DivideByZero());
                        return new Percent(((Percent)args[0]).Value / arg1);
                    }
                }

                ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(message);
            }
        }

        [Arg(0, ArgType.Numeric)]
        [Arg(1, ArgType.Numeric)]
        [Internal(true)]
        internal sealed class Exponent : InterpreterFunctionInstanceBase<double>
        {
            /// <summary>
            /// Uses Math.Pow for all nine pairs, so the arithmetic is always in double. Only int ^
            /// int is coerced back: 2 ^ 10 yields the int 1024, 2 ^ -1 yields 0.5, and 10 ^ 10
            /// stays a double because it exceeds the int range. Whatever Math.Pow returns,
            /// including NaN for a negative base with a fractional exponent, is passed on as it is.
            /// </summary>
            protected override object Compute(object[] args)
            {
                if (args[1] is int)
                {
                    if (args[0] is int)
                    {
                        return CoerceInt(Math.Pow((int)args[0], (int)args[1]));
                    }
                    else if (args[0] is double)
                    {
                        return Math.Pow((double)args[0], (int)args[1]);
                    }
                    else if (args[0] is Percent)
                    {
                        var arg0 = ((Percent)args[0]).Value;
                        return Math.Pow(arg0, (int)args[1]);
                    }
                }
                else if (args[1] is double)
                {
                    if (args[0] is int)
                    {
                        return Math.Pow((int)args[0], (double)args[1]);
                    }
                    else if (args[0] is double)
                    {
                        return Math.Pow((double)args[0], (double)args[1]);
                    }
                    else if (args[0] is Percent)
                    {
                        var arg0 = ((Percent)args[0]).Value;
                        return Math.Pow(arg0, (double)args[1]);
                    }
                }
                else if (args[1] is Percent)
                {
                    if (args[0] is int)
                    {
                        return Math.Pow((int)args[0], ((Percent)args[1]).Value);
                    }
                    else if (args[0] is double)
                    {
                        return Math.Pow((double)args[0], ((Percent)args[1]).Value);
                    }
                    else if (args[0] is Percent)
                    {
                        // Percent ^ Percent is the only pair that wraps its result in a Percent; a
                        // Percent with any other exponent returns a plain double.
                        var arg0 = ((Percent)args[0]).Value;
                        double result = Math.Pow(arg0, ((Percent)args[1]).Value);
                        return new Percent(result);
                    }
                }

                ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(message);
            }
        }

        [Arg(0, ArgType.String)]
        [Arg(1, ArgType.String)]
        [Arg(2, ArgType.OptionalInteger)]
        internal sealed class Find : InterpreterFunctionInstanceBase<string>
        {
            /// <summary>
            /// Returns the 1-based position of the first ordinal, case-sensitive match of args[0]
            /// inside args[1]; the text to look for comes first and the text searched second. The
            /// optional third argument is a 1-based start. Example: looking for 'b' in 'abcb' from
            /// 3 gives start index 2, IndexOf finds index 3, and 4 is returned. A missing match
            /// throws FindTextNotFound instead of returning 0 or -1.
            /// </summary>
            protected override object Compute(object[] args)
            {
                var arg0 = (string)args[0];
                var arg1 = (string)args[1];
                var index = -1;
                if (args[2] != null)
                {
                    var start = (int)args[2] - 1;
                    // Valid starts run from 1 to the text length plus one. A start index equal to
                    // Length is accepted by IndexOf, and only an empty search string can match
                    // there.
                    if (start < 0 || start > arg1.Length)
                    {
                        ModelMessage message1 = ModelMessages.FindInvalidStartPosition();
                        throw new KaluzaException(message1);
                    }
                    index = arg1.IndexOf(arg0, start, System.StringComparison.Ordinal);
                }
                else
                {
                    // Without a start, an empty search string matches at index 0, so the function
                    // returns 1.
                    index = arg1.IndexOf(arg0, System.StringComparison.Ordinal);
                }

                if (index < 0)
                {
                    ModelMessage message = ModelMessages.FindTextNotFound(arg0, arg1);
                    throw new KaluzaException(message);
                }

                return index + 1;
            }
        }

        [Arg(0, ArgType.String)]
        internal sealed class Len : InterpreterFunctionInstanceBase<string>
        {
            /// <summary>
            /// Returns the character count as an int, taken from String.Length, which counts UTF-16
            /// code units.
            /// </summary>
            protected override object Compute(object[] args)
            {
                return ((string)args[0]).Length;
            }
        }

        [Prepare(true)]
        [Arg(2, ArgType.String)]
        [Arg(0, ArgType.Numeric)]
        [Arg(1, ArgType.String)]
        internal sealed class IF : InterpreterFunctionInstanceBase<string>
        {
            /// <summary>
            /// The condition in args[0] is tested by type: an int counts as false only when exactly
            /// 0, while double and Percent values go through DoubleUtilities.IsZero. The comparison
            /// built-ins return the ints 1 or 0, which select args[1] and args[2] here. The chosen
            /// branch is returned without conversion, so its runtime type passes through. A
            /// condition of any other type, such as a string, raises the no-matching-types error.
            /// </summary>
            protected override object Compute(object[] args)
            {
                if (args[0] is int)
                {
                    if ((int)args[0] == 0)
                    {
                        return args[2];//False
                    }
                    else
                    {
                        return args[1];
                    }
                }
                else if (args[0] is double)
                {
                    if (DoubleUtilities.IsZero((Double)args[0]))
                    {
                        return args[2];//False
                    }
                    else
                    {
                        return args[1];
                    }
                }
                else if (args[0] is Percent)
                {
                    if (DoubleUtilities.IsZero(((Percent)args[0]).Value))
                    {
                        return args[2];//False
                    }
                    else
                    {
                        return args[1];
                    }
                }

                ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(message);
            }
        }

        [Prepare(true)]
        [Arg(1, ArgType.String)]
        [Arg(0, ArgType.String)]
        internal sealed class COLORTEXT : InterpreterFunctionInstanceBase<string>
        {

            /// <summary>
            /// Maps accepted colour names to WPF brushes. The dictionary uses the default string
            /// comparer, so lookups are case-sensitive and 'red' is not accepted where 'Red' is.
            /// </summary>
            private static Dictionary<string, SolidColorBrush> _SupportedColor = new Dictionary<string, SolidColorBrush>()
            {
                {"Red", Brushes.Red},
                {"Green", Brushes.Green},
                {"Blue", Brushes.Blue},
                {"Purple", Brushes.Purple},
                {"Brown", Brushes.Brown},
                {"Pink", Brushes.Pink},
                {"Gold", Brushes.Gold},
                {"DarkRed", Brushes.DarkRed},
                {"LightBlue", Brushes.LightBlue},
                {"DarkBlue", Brushes.DarkBlue},
                {"LightGreen", Brushes.LightGreen},
                {"DarkGreen", Brushes.DarkGreen},
            };


            /// <summary>
            /// Pairs the text in args[0] with the brush named by args[1] in a ColorTextValue. A
            /// null or non-string argument fails the type test, and an unknown colour name also
            /// falls through to the no-matching-types error, so callers cannot tell a bad name from
            /// a bad argument type.
            /// </summary>
            protected override object Compute(object[] args)
            {

                if (args[0] is string && args[1] is string)
                {
                    var text = args[0] as string;
                    var colorName = args[1] as string;

                    // Checking ContainsKey first keeps an unknown name from reaching the indexer,
                    // which would throw KeyNotFoundException.
                    if (_SupportedColor.ContainsKey(colorName))
                    {
                        return new ColorTextValue
                        {
                            Text = text,
                            Color = _SupportedColor[colorName],
                        };
                    }
                }


                ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(message);
            }
        }

        [Arg(1, ArgType.Numeric)]
        [Internal(true)]
        [Arg(0, ArgType.Numeric)]
        internal sealed class GREATERTHAN : InterpreterFunctionInstanceBase<Int32>
        {
            /// <summary>
            /// Returns the int 1 or 0 from the four-decimal comparison, and turns the -1 sentinel
            /// into an error so a non-numeric operand never reaches the caller as a result.
            /// Example: 1.00004 &gt; 1 rounds the left side to 1.0 and gives 0.
            /// </summary>
            protected override object Compute(object[] args)
            {
                int output = CompareNumberInternal(args[0], args[1], '>');
                if (output == -1)
                {
                    ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                    throw new KaluzaException(message);
                }
                return output;
            }
        }

        [Arg(0, ArgType.Numeric)]
        [Internal(true)]
        [Arg(1, ArgType.Numeric)]
        internal sealed class LESSTHAN : InterpreterFunctionInstanceBase<Int32>
        {
            /// <summary>
            /// Works like GREATERTHAN with '&lt;'. Example: 0.99996 &lt; 1 rounds the left side to
            /// 1.0 and gives 0.
            /// </summary>
            protected override object Compute(object[] args)
            {
                int output = CompareNumberInternal(args[0], args[1], '<');
                if (output == -1)
                {
                    ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                    throw new KaluzaException(message);
                }
                return output;
            }
        }

        [Arg(1, ArgType.String)]
        [Arg(0, ArgType.String)]
        internal sealed class COMPARESTRING : InterpreterFunctionInstanceBase<Int32>
        {
            /// <summary>
            /// Accepts plain strings or ColorTextValue results, using their Text, so output of
            /// COLORTEXT can be compared with plain text. String.CompareTo compares under the
            /// current culture, so callers should rely only on the sign of the result. A null or
            /// other-typed argument leaves its side null and raises the no-matching-types error.
            /// </summary>
            protected override object Compute(object[] args)
            {
                string left = null;
                string right = null;

                if (args[0] is string)
                {
                    left = args[0] as string;
                }
                else if (args[0] is ColorTextValue)
                {
                    left = (args[0] as ColorTextValue).Text;

                }

                if (args[1] is string)
                {
                    right = args[1] as string;
                }
                else if (args[1] is ColorTextValue)
                {
                    right = (args[1] as ColorTextValue).Text;

                }

                if (left != null && right != null)
                {
                    return left.CompareTo(right);
                }


                ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(message);
            }
        }

        [Arg(0, ArgType.Numeric)]
        [Arg(1, ArgType.Numeric)]
        internal sealed class Equal : InterpreterFunctionInstanceBase<Int32>
        {
            /// <summary>
            /// Equality is decided on values rounded to four decimals, so 2.00001 = 2 gives 1.
            /// Mixing int, double and Percent is allowed because both sides are compared as
            /// doubles.
            /// </summary>
            protected override object Compute(object[] args)
            {
                int output = CompareNumberInternal(args[0], args[1], '=');
                if (output == -1)
                {
                    ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                    throw new KaluzaException(message);
                }
                return output;
            }
        }

        [Arg(0, ArgType.Numeric)]
        internal sealed class Log : InterpreterFunctionInstanceBase<double>
        {
            /// <summary>
            /// Computes the base-10 logarithm; value stays null for unsupported types, which leads
            /// to the no-matching-types error. Zero and negative inputs are rejected before
            /// Math.Log10 sees them. A Percent input gives a Percent result, while int and double
            /// inputs give a double that skips CoerceInt, so Log(100) returns 2.0 rather than the
            /// int 2.
            /// </summary>
            protected override object Compute(object[] args)
            {
                double? value = null;
                bool isPercent = false;
                if (args[0] is int)
                {
                    value = (int)args[0];
                }
                else if (args[0] is double)
                {
                    value = (double)args[0];
                }
                else if (args[0] is Percent)
                {
                    value = ((Percent)args[0]).Value;
                    isPercent = true;
                }

                if (value.HasValue)
                {
                    if (value.Value <= 0)
                        throw new KaluzaException(ModelMessages.ArgumentForLogShouldBeGreaterThanZero(Name));
                    var result = Math.Log10(value.Value);
                    if (isPercent)
                        return new Percent(result);
                    else
                        return result;
                }

                ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(message);
            }
        }

        [Arg(1, ArgType.Integer)]
        [Arg(0, ArgType.String)]
        [Arg(2, ArgType.OptionalInteger)]
        internal sealed class Mid : InterpreterFunctionInstanceBase<string>
        {
            /// <summary>
            /// Extracts a substring from a 1-based start in args[1] with an optional length in
            /// args[2]. A start of 0 or less throws MidInvalidStartPosition, while a start past the
            /// end returns an empty string. A length running past the end returns the rest instead:
            /// Mid('abc', 2, 10) gives start index 1, 1 + 10 exceeds 3, so 'bc' is returned;
            /// Mid('abcdef', 2, 3) gives 'bcd'.
            /// </summary>
            protected override object Compute(object[] args)
            {
                var arg0 = (string)args[0];
                var start = (int)args[1] - 1;
                if (start < 0)
                {
                    ModelMessage message = ModelMessages.MidInvalidStartPosition();
                    throw new KaluzaException(message);
                }
                else if (start > arg0.Length)
                {
                    return string.Empty;
                }
                else if (args[2] != null)
                {
                    var length = (int)args[2];
                    if (start + length <= arg0.Length)
                        return arg0.Substring(start, length);
                }

                return arg0.Substring(start);
            }
        }

        [Arg(1, ArgType.Numeric)]
        [Internal(true)]
        [Arg(0, ArgType.Numeric)]
        internal sealed class Multiply : InterpreterFunctionInstanceBase<double>
        {
            /// <summary>
            /// int * int multiplies in double and goes through CoerceInt. So 6 * 7 yields the int
            /// 42, while 65536 * 65536 stays the double 4294967296.0 instead of wrapping to 0 as
            /// int multiplication would. Percent * Percent keeps the Percent type; a Percent mixed
            /// with int or double gives a plain double from its Value.
            /// </summary>
            protected override object Compute(object[] args)
            {
                if (args[1] is int)
                {
                    if (args[0] is int)
                    {
                        return CoerceInt((double)(int)args[0] * (int)args[1]);
                    }
                    else if (args[0] is double)
                    {
                        return (double)args[0] * (int)args[1];
                    }
                    else if (args[0] is Percent)
                    {
                        var arg0 = ((Percent)args[0]).Value;
                        return arg0 * (int)args[1];
                    }
                }
                else if (args[1] is double)
                {
                    if (args[0] is int)
                    {
                        return (int)args[0] * (double)args[1];
                    }
                    else if (args[0] is double)
                    {
                        return (double)args[0] * (double)args[1];
                    }
                    else if (args[0] is Percent)
                    {
                        var arg0 = ((Percent)args[0]).Value;
                        return arg0 * (double)args[1];
                    }
                }
                else if (args[1] is Percent)
                {
                    if (args[0] is int)
                    {
                        return (int)args[0] * ((Percent)args[1]).Value;
                    }
                    else if (args[0] is double)
                    {
                        return (double)args[0] * ((Percent)args[1]).Value;
                    }
                    else if (args[0] is Percent)
                    {
                        var arg0 = ((Percent)args[0]).Value;
                        return new Percent(arg0 * ((Percent)args[1]).Value);
                    }
                }

                ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(message);
            }
        }

        [Arg(0, ArgType.Numeric)]
        [Internal(true)]
        internal sealed class Negate : InterpreterFunctionInstanceBase<double>
        {
            /// <summary>
            /// An int is negated in double because the negation of int.MinValue does not fit in an
            /// int. Through CoerceInt it comes back as the double 2147483648.0, while -5 comes back
            /// as the int -5. A Percent stays a Percent with its Value negated.
            /// </summary>
            protected override object Compute(object[] args)
            {
                if (args[0] is int)
                {
                    return CoerceInt(-(double)(int)args[0]);
                }
                else if (args[0] is double)
                {
                    return -(double)args[0];
                }
                else if (args[0] is Percent)
                {
                    var arg0 = (Percent)args[0];
                    return new Percent(-arg0.Value);
                }

                ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(message);
            }
        }

        [Arg(0, ArgType.Numeric)]
        internal sealed class Pct : InterpreterFunctionInstanceBase<Percent>
        {
            /// <summary>
            /// Converts a plain number to a Percent by dividing it by 100, so 25 builds a Percent
            /// from 0.25. A Percent argument is returned unchanged, so applying Pct twice does not
            /// divide twice.
            /// </summary>
            protected override object Compute(object[] args)
            {
                if (args[0] is int)
                {
                    return new Percent((int)args[0] / 100.0);
                }
                else if (args[0] is double)
                {
                    return new Percent((double)args[0] / 100.0);
                }
                else if (args[0] is Percent)
                {
                    return (Percent)args[0];
                }

                ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(message);
            }
        }

        [Internal(true)]
        [Arg(0, ArgType.Numeric)]
        [Arg(1, ArgType.Numeric)]
        internal sealed class Subtract : InterpreterFunctionInstanceBase<double>
        {
            /// <summary>
            /// int - int subtracts in double and goes through CoerceInt, so 5 - 2 yields the int 3
            /// and int.MinValue - 1 yields the double -2147483649.0 instead of wrapping. Percent -
            /// Percent stays a Percent; a Percent mixed with int or double gives a plain double
            /// from its Value.
            /// </summary>
            protected override object Compute(object[] args)
            {
                if (args[1] is int)
                {
                    if (args[0] is int)
                    {
                        return CoerceInt((double)(int)args[0] - (int)args[1]);
                    }
                    else if (args[0] is double)
                    {
                        return (double)args[0] - (int)args[1];
                    }
                    else if (args[0] is Percent)
                    {
                        var arg0 = (Percent)args[0];
                        return arg0.Value - (int)args[1];
                    }
                }
                else if (args[1] is double)
                {
                    if (args[0] is int)
                    {
                        return (int)args[0] - (double)args[1];
                    }
                    else if (args[0] is double)
                    {
                        return (double)args[0] - (double)args[1];
                    }
                    else if (args[0] is Percent)
                    {
                        var arg0 = (Percent)args[0];
                        return arg0.Value - (double)args[1];
                    }
                }
                else if (args[1] is Percent)
                {
                    if (args[0] is int)
                    {
                        return (int)args[0] - ((Percent)args[1]).Value;
                    }
                    else if (args[0] is double)
                    {
                        return (double)args[0] - ((Percent)args[1]).Value;
                    }
                    else if (args[0] is Percent)
                    {
                        var arg0 = (Percent)args[0];
                        return new Percent(arg0.Value - ((Percent)args[1]).Value);
                    }
                }

                // Reached for any type outside int, double and Percent on either side, null
                // included.
                ModelMessage message = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(message);
            }
        }

        #endregion
    }
}
