/*
 * Supplies the formula interpreter with the syntax and functions for a customized parameter's
 * formula, where each value is either a scalar double or a ParameterData holding per-event values
 * over a fixed range. A static dictionary, built once by reflection over the nested function
 * classes, maps function names to their definitions case-insensitively, and GetFunctionDefinition
 * serves lookups from it. Each nested class's Compute casts its Context back to this type to reach
 * the shared ParameterOperator, which fixes the data set and event range that every Parameter call
 * reads. The arithmetic and min/max functions accept scalars and ParameterData in any mix,
 * widening a scalar to the other operand's range before combining element by element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Every member about data sets, gates, measurements, renaming or renumbering throws
    /// NotSupportedException here, so a formula evaluated in this context can reach data only
    /// through the Parameter function and the operator.
    /// </summary>
    public class ParameterFormulaContext : InterpreterContext
    {
        /// <summary>
        /// Set only by the constructor; Parameter.Compute reads it through the Context cast, so it
        /// must be non-null before a formula calls Parameter.
        /// </summary>
        public ParameterOperator _ParameterOperator
        {
            get;
            private set;
        }

        public ParameterFormulaContext(ParameterOperator parameterOperator)
        {
            _ParameterOperator = parameterOperator;
        }

        public override Syntax CreateSyntax()
        {
            return new ParameterFormulaSyntax();
        }

        /// <summary>
        /// A null name is rejected with ArgumentNullException, but an unknown name returns null
        /// rather than throwing, so callers must check the result; names differing only in letter
        /// case find the same entry.
        /// </summary>
        public override InterpreterFunctionDefinition GetFunctionDefinition(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            return ParameterFormulaContext.FindFunction(name);
        }

        /// <summary>
        /// A missing key and a null stored definition both give null.
        /// </summary>
        private static InterpreterFunctionDefinition FindFunction(string name)
        {
            if (name != null)
            {
                InterpreterFunctionDefinition result = null;
                if (ParameterFormulaContext._Functions.TryGetValue(name, out result) && result != null)
                {
                    return result;
                }
            }
            return null;
        }

        public override int DataSetCount
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override IEnumerable<string> GetAllMeasurementNames(string formula, DataSetRef dataSet)
        {
            throw new NotSupportedException();
        }

        public override DataSetRef GetDataSetRef(int index)
        {
            throw new NotSupportedException();
        }

        public override Gate GetGate(DataSetRef ds, string name)
        {
            throw new NotSupportedException();
        }

        public override Measurement GetMeasurement(DataSetRef ds, string name)
        {
            throw new NotSupportedException();
        }

        public override string RenameGate(string formula, DataSetRef ds, string source, string target)
        {
            throw new NotSupportedException();
        }

        public override string RenameMeasurement(string formula, DataSetRef ds, string source, string target)
        {
            throw new NotSupportedException();
        }

        public override string RenumberDataSet(string formula, int start, int delta)
        {
            throw new NotSupportedException();
        }

        public override string RenumberQCDataSet(string formula, int pointedIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Built during static initialization from every nested type, public or not, so any nested
        /// type added here becomes a function definition too. ToDictionary throws if two
        /// definitions have Names equal under OrdinalIgnoreCase, which would make the type
        /// initializer fail and leave this class unusable.
        /// </summary>
        private static Dictionary<string, InterpreterFunctionDefinition> _Functions = (from a in typeof(ParameterFormulaContext).GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public)
                                                                                       select new InterpreterFunctionDefinition(a)).ToDictionary((InterpreterFunctionDefinition a) => a.Name, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the data the operator reads for the named parameter over the context's fixed
        /// event range. The argument goes through an as-cast, so a non-string argument arrives as
        /// null; a Context that is not a ParameterFormulaContext makes the cast throw
        /// InvalidCastException.
        /// </summary>
        [Arg(0, ArgType.String)]
        [Prepare(true)]
        internal sealed class Parameter : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                return ((ParameterFormulaContext)Context)._ParameterOperator.GetParameterData(args[0] as string);
            }
        }
        /// <summary>
        /// Dispatches on the runtime types of the two arguments: two ParameterData add element by
        /// element, two doubles add as scalars, and a ParameterData with a double first builds a
        /// ParameterData over the same start and end indices from the scalar. Any other mix, such
        /// as a null or a string, throws KaluzaException with the no-matching-argument-types
        /// message. Element-wise results take the left operand's range and length, so the right
        /// operand must hold at least as many values.
        /// </summary>
        [Arg(0, ArgType.Parameter)]
        [Arg(1, ArgType.Parameter)]
        [Internal(true)]
        internal sealed class Add : InterpreterFunctionInstanceBase<double>
        {
            protected override object Compute(object[] args)
            {
                if (args[0] is ParameterData && args[1] is ParameterData)
                {
                    return ParameterOperator.Add(args[0] as ParameterData, args[1] as ParameterData);
                }
                if (args[0] is double && args[1] is double)
                {
                    return (double)args[0] + (double)args[1];
                }
                if (args[0] is ParameterData && args[1] is double)
                {
                    ParameterData parameterData = args[0] as ParameterData;
                    ParameterData constantData = new ParameterData(parameterData.GetStartIndex(), parameterData.GetEndIndex(), (double)args[1]);
                    return ParameterOperator.Add(parameterData, constantData);
                }
                if (args[1] is ParameterData && args[0] is double)
                {
                    ParameterData parameterData = args[1] as ParameterData;
                    ParameterData constantData = new ParameterData(parameterData.GetStartIndex(), parameterData.GetEndIndex(), (double)args[0]);
                    return ParameterOperator.Add(constantData, parameterData);
                }
                ModelMessage exceptionMsg = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(exceptionMsg);
            }
        }
        /// <summary>
        /// Same four-way dispatch as Add, calling ParameterOperator.Substract for the element-wise
        /// cases and plain subtraction for two doubles.
        /// </summary>
        [Arg(0, ArgType.Parameter)]
        [Arg(1, ArgType.Parameter)]
        [Internal(true)]
        internal sealed class Subtract : InterpreterFunctionInstanceBase<double>
        {
            protected override object Compute(object[] args)
            {
                if (args[0] is ParameterData && args[1] is ParameterData)
                {
                    return ParameterOperator.Substract(args[0] as ParameterData, args[1] as ParameterData);
                }
                if (args[0] is double && args[1] is double)
                {
                    return (double)args[0] - (double)args[1];
                }
                if (args[0] is ParameterData && args[1] is double)
                {
                    ParameterData parameterData = args[0] as ParameterData;
                    ParameterData constantData = new ParameterData(parameterData.GetStartIndex(), parameterData.GetEndIndex(), (double)args[1]);
                    return ParameterOperator.Substract(parameterData, constantData);
                }
                // Keeping the scalar's data as the left operand preserves the formula's order, so
                // the result is the scalar's data minus the parameter, not the parameter minus it.
                if (args[1] is ParameterData && args[0] is double)
                {
                    ParameterData parameterData = args[1] as ParameterData;
                    ParameterData constantData = new ParameterData(parameterData.GetStartIndex(), parameterData.GetEndIndex(), (double)args[0]);
                    return ParameterOperator.Substract(constantData, parameterData);
                }
                ModelMessage exceptionMsg = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(exceptionMsg);
            }
        }
        /// <summary>
        /// Same four-way dispatch as Add, with ParameterOperator.Multiply for the element-wise
        /// cases and plain multiplication for two doubles.
        /// </summary>
        [Arg(0, ArgType.Parameter)]
        [Arg(1, ArgType.Parameter)]
        [Internal(true)]
        internal sealed class Multiply : InterpreterFunctionInstanceBase<double>
        {
            protected override object Compute(object[] args)
            {
                if (args[0] is ParameterData && args[1] is ParameterData)
                {
                    return ParameterOperator.Multiply(args[0] as ParameterData, args[1] as ParameterData);
                }
                if (args[0] is double && args[1] is double)
                {
                    return (double)args[0] * (double)args[1];
                }
                if (args[0] is ParameterData && args[1] is double)
                {
                    ParameterData parameterData = args[0] as ParameterData;
                    ParameterData constantData = new ParameterData(parameterData.GetStartIndex(), parameterData.GetEndIndex(), (double)args[1]);
                    return ParameterOperator.Multiply(parameterData, constantData);
                }
                if (args[1] is ParameterData && args[0] is double)
                {
                    ParameterData parameterData = args[1] as ParameterData;
                    ParameterData constantData = new ParameterData(parameterData.GetStartIndex(), parameterData.GetEndIndex(), (double)args[0]);
                    return ParameterOperator.Multiply(constantData, parameterData);
                }
                ModelMessage exceptionMsg = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(exceptionMsg);
            }
        }
        /// <summary>
        /// Same dispatch, but two doubles also go through ParameterOperator.Divide, so scalar and
        /// element-wise quotients follow one rule: a divisor DoubleUtilities.IsZero accepts gives
        /// 4294967296 (2^32), and any larger quotient is cut to it. Example: 8 / 2 = 4, 1 / 0 =
        /// 4294967296, 1e10 / 1 = 4294967296, while -1e12 / 1 stays -1e12 because only the upper
        /// side is capped.
        /// </summary>
        [Arg(0, ArgType.Parameter)]
        [Arg(1, ArgType.Parameter)]
        [Internal(true)]
        internal sealed class Divide : InterpreterFunctionInstanceBase<double>
        {
            protected override object Compute(object[] args)
            {
                if (args[0] is ParameterData && args[1] is ParameterData)
                {
                    return ParameterOperator.Divide(args[0] as ParameterData, args[1] as ParameterData);
                }
                if (args[0] is double && args[1] is double)
                {
                    return ParameterOperator.Divide((double)args[0], (double)args[1]);
                }
                if (args[0] is ParameterData && args[1] is double)
                {
                    ParameterData parameterData = args[0] as ParameterData;
                    ParameterData constantData = new ParameterData(parameterData.GetStartIndex(), parameterData.GetEndIndex(), (double)args[1]);
                    return ParameterOperator.Divide(parameterData, constantData);
                }
                // Here the scalar is the dividend, so its data is divided by the parameter element
                // by element, and a zero in the parameter gives 4294967296 at that position.
                if (args[1] is ParameterData && args[0] is double)
                {
                    ParameterData parameterData = args[1] as ParameterData;
                    ParameterData constantData = new ParameterData(parameterData.GetStartIndex(), parameterData.GetEndIndex(), (double)args[0]);
                    return ParameterOperator.Divide(constantData, parameterData);
                }
                ModelMessage exceptionMsg = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(exceptionMsg);
            }
        }
        /// <summary>
        /// Same four-way dispatch, taking the larger value per element, or of the two scalars,
        /// through Math.Max; a NaN on either side gives NaN, as Math.Max does.
        /// </summary>
        [Arg(0, ArgType.Parameter)]
        [Arg(1, ArgType.Parameter)]
        [Prepare(true)]
        internal sealed class Max : InterpreterFunctionInstanceBase<double>
        {
            protected override object Compute(object[] args)
            {
                if (args[0] is ParameterData && args[1] is ParameterData)
                {
                    return ParameterOperator.Max(args[0] as ParameterData, args[1] as ParameterData);
                }
                if (args[0] is double && args[1] is double)
                {
                    return Math.Max((double)args[0], (double)args[1]);
                }
                if (args[0] is ParameterData && args[1] is double)
                {
                    ParameterData parameterData = args[0] as ParameterData;
                    ParameterData constantData = new ParameterData(parameterData.GetStartIndex(), parameterData.GetEndIndex(), (double)args[1]);
                    return ParameterOperator.Max(parameterData, constantData);
                }
                if (args[1] is ParameterData && args[0] is double)
                {
                    ParameterData parameterData = args[1] as ParameterData;
                    ParameterData constantData = new ParameterData(parameterData.GetStartIndex(), parameterData.GetEndIndex(), (double)args[0]);
                    return ParameterOperator.Max(constantData, parameterData);
                }
                ModelMessage exceptionMsg = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(exceptionMsg);
            }
        }
        /// <summary>
        /// Mirror of Max using Math.Min, with the same widening of a scalar to the other operand's
        /// range.
        /// </summary>
        [Arg(0, ArgType.Parameter)]
        [Arg(1, ArgType.Parameter)]
        [Prepare(true)]
        internal sealed class Min : InterpreterFunctionInstanceBase<double>
        {
            protected override object Compute(object[] args)
            {
                if (args[0] is ParameterData && args[1] is ParameterData)
                {
                    return ParameterOperator.Min(args[0] as ParameterData, args[1] as ParameterData);
                }
                if (args[0] is double && args[1] is double)
                {
                    return Math.Min((double)args[0], (double)args[1]);
                }
                if (args[0] is ParameterData && args[1] is double)
                {
                    ParameterData parameterData = args[0] as ParameterData;
                    ParameterData constantData = new ParameterData(parameterData.GetStartIndex(), parameterData.GetEndIndex(), (double)args[1]);
                    return ParameterOperator.Min(parameterData, constantData);
                }
                if (args[1] is ParameterData && args[0] is double)
                {
                    ParameterData parameterData = args[1] as ParameterData;
                    ParameterData constantData = new ParameterData(parameterData.GetStartIndex(), parameterData.GetEndIndex(), (double)args[0]);
                    return ParameterOperator.Min(constantData, parameterData);
                }
                ModelMessage exceptionMsg = ModelMessages.NoFunctionMatchingArgumentTypes(Name);
                throw new KaluzaException(exceptionMsg);
            }
        }
    }
}
