/*
 * Gives the formula interpreter a context for QC sheet items bound to one Protocol. It declares
 * the formula functions that formulas can call as nested types, resolves the data set numbers,
 * gate names and measurement names a formula uses, and rewrites formula text when those are
 * renamed or renumbered. Statistic functions ask the Engine for a resource in Allocate, while the
 * text functions return a value from Compute. Each rewrite method parses the text after a leading
 * '=', walks the syntax tree with the Find*Tokens helpers to locate literal arguments, and splices
 * in replacements from the last token to the first. A KaluzaException during a rewrite leaves the
 * formula unchanged.
 */
namespace SELRODEX.Kaluza.Model
{
    using SELRODEX.Kaluza.Core;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;

    public sealed class QCSheetItemContext : InterpreterContext
    {
        /// <summary>
        /// Protocol passed to the constructor; the data set count and the data set and gate lookups
        /// read from it.
        /// </summary>
        private Protocol _Owner;

        #region InterpreterFunctions

        /// <summary>
        /// The Arg attributes give the kind of value expected at each argument position. The casts
        /// in Allocate index args by those same positions, so reordering the attributes without
        /// reordering the casts breaks the function.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class ArithmeticMean : InterpreterFunctionInstanceBase<double>
        {
            /// <summary>
            /// Passes the resolved gate, measurement, scale and data set to the Engine, which
            /// builds the statistic resource. This class computes no value itself.
            /// </summary>
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return this.Engine.CreateArithmeticMeanStat(this.Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        /// <summary>
        /// Takes only a gate and a data set index, with no measurement or scale, so its Engine
        /// factory takes two values.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class Count : InterpreterFunctionInstanceBase<int>
        {
            protected override InterpreterResource<int> Allocate(object[] args)
            {
                return this.Engine.CreateCountStat(this.Context, (Gate)args[0], (DataSetRef)args[1]);
            }
        }

        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class AbsCnt : InterpreterFunctionInstanceBase<AbsValue>
        {
            protected override InterpreterResource<AbsValue> Allocate(object[] args)
            {
                return this.Engine.CreateAbsCntStat(this.Context, (Gate)args[0], (DataSetRef)args[1]);
            }
        }

        /// <summary>
        /// Same four arguments and pattern as ArithmeticMean; only the Engine factory differs.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class CV : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return this.Engine.CreateCvStat(this.Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        /// <summary>
        /// Has no Prepare attribute and overrides Compute rather than Allocate, so the name is read
        /// straight from the resolved data set reference.
        /// </summary>
        [Arg(0, ArgType.DataSetIndex)]
        public sealed class DataSetName : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var dataSetRef = (DataSetRef)args[0];
                return dataSetRef.DataSet.Name;
            }
        }

        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class GateName : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var gate = (Gate)args[0];
                // GetGate returns null for an empty gate name, and this turns that into an empty
                // string instead of failing.
                return (gate != null) ? gate.Name : string.Empty;
            }
        }

        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class GeometricMean : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return this.Engine.CreateGeometricMeanStat(this.Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class HPCV : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return this.Engine.CreateHpcvStat(this.Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        /// <summary>
        /// Its one argument is a plain string, not a resolved name, and the Engine gives the
        /// description without any data set check.
        /// </summary>
        [Arg(0, ArgType.String)]
        public sealed class KeyDescription : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var keyword = (string)args[0];
                return this.Engine.GetKeywordDescription(keyword);
            }
        }

        /// <summary>
        /// Returns the keyword unchanged. It fails with a KaluzaException when the chosen data
        /// set's metadata lacks that keyword.
        /// </summary>
        [Arg(0, ArgType.String)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class KeyName : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var keyword = (string)args[0];
                var dataSetRef = (DataSetRef)args[1];
                if (!dataSetRef.DataSet.Metadata.ContainsKey(keyword))
                {
                    int dataSetCount = this.Context.DataSetCount;

                    // With a single data set the message leaves out the data set number. Otherwise
                    // it reports the 1-based number, so a reference with Index 2 is reported as
                    // data set 3.
                    if (dataSetCount == 1)
                    {
                        var simpleMessage = ModelMessages.MissingKeywordInSimpleFormula(keyword);
                        throw new KaluzaException(simpleMessage);
                    }

                    var compositeMessage = ModelMessages.MissingKeywordInCompositeFormula(keyword, dataSetRef.Index + 1);
                    throw new KaluzaException(compositeMessage);
                }

                return keyword;
            }
        }

        /// <summary>
        /// Same existence check and messages as KeyName, but it returns the metadata value stored
        /// under the keyword.
        /// </summary>
        [Arg(0, ArgType.String)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class KeyValue : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var keyword = (string)args[0];
                var dataSetRef = (DataSetRef)args[1];
                if (!dataSetRef.DataSet.Metadata.ContainsKey(keyword))
                {
                    int dataSetCount = Context.DataSetCount;

                    if (dataSetCount == 1)
                    {
                        var simpleMessage = ModelMessages.MissingKeywordInSimpleFormula(keyword);
                        throw new KaluzaException(simpleMessage);
                    }

                    var compositeMessage = ModelMessages.MissingKeywordInCompositeFormula(keyword, dataSetRef.Index + 1);
                    throw new KaluzaException(compositeMessage);
                }

                return dataSetRef.DataSet.Metadata[keyword];
            }
        }

        /// <summary>
        /// Max, Median, MedianBin, Min, Mode and Stdev follow the ArithmeticMean pattern with their
        /// own Engine factory.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class Max : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return this.Engine.CreateMaxStat(this.Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class Median : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return this.Engine.CreateMedianStat(this.Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class MedianBin : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return this.Engine.CreateMedianBinStat(this.Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class Min : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return this.Engine.CreateMinStat(this.Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class Mode : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return this.Engine.CreateModeStat(this.Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        /// <summary>
        /// Returns the description of the measurement the interpreter resolved for the first
        /// argument.
        /// </summary>
        [Arg(0, ArgType.MeasurementName)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class ParameterDescription : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var measurement = (Measurement)args[0];
                return measurement.Description;
            }
        }

        [Arg(0, ArgType.MeasurementName)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class ParameterName : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var measurement = (Measurement)args[0];
                return measurement.Name;
            }
        }

        /// <summary>
        /// Like Count, takes a gate and a data set index, and the Engine returns a Percent
        /// resource.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class PctGated : InterpreterFunctionInstanceBase<Percent>
        {
            protected override InterpreterResource<Percent> Allocate(object[] args)
            {
                return this.Engine.CreatePctGatedStat(this.Context, (Gate)args[0], (DataSetRef)args[1]);
            }
        }

        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class PctTotal : InterpreterFunctionInstanceBase<Percent>
        {
            protected override InterpreterResource<Percent> Allocate(object[] args)
            {
                return this.Engine.CreatePctTotalStat(this.Context, (Gate)args[0], (DataSetRef)args[1]);
            }
        }

        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class Stdev : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return this.Engine.CreateStdevStat(this.Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        #endregion

        #region Protocol
        private Protocol Protocol { get { return this._Owner; } }
        #endregion

        /// <summary>
        /// KeyName and KeyValue use this count; a value of 1 selects the shorter error message that
        /// omits the data set number.
        /// </summary>
        public override int DataSetCount
        {
            get
            {
                return this.Protocol.DataSetRefs.Count;
            }
        }

        /// <summary>
        /// Returns a new FormulaSyntax on each call. Each parse and the quoting helpers use the
        /// instance made for that call.
        /// </summary>
        public override Syntax CreateSyntax()
        {
            return new FormulaSyntax();
        }

        /// <summary>
        /// Read only by GetMeasurement, where it lets a name found in another data set's protocol
        /// pass.
        /// </summary>
        public bool IsValidationMode { get; set; }

        /// <summary>
        /// Lists the distinct measurement names written as literal arguments that apply to the
        /// given data set. A pair with no data set token applies to every data set. An explicit
        /// 1-based number applies only when it equals dataSet.Index + 1. For example, data set text
        /// "2" matches Index 1.
        /// </summary>
        public override IEnumerable<string> GetAllMeasurementNames(string formula, DataSetRef dataSet)
        {
            if (dataSet == null) throw new ArgumentNullException("dataSet");

            try
            {
                // A formula without a leading '=' has no measurement names, and neither does one
                // that fails to parse, because the catch leads to the empty array below.
                if (formula.Length > 0 && formula[0] == '=')
                {
                    string formulaAsString = formula.Substring(1);
                    Syntax syntax = this.CreateSyntax();
                    LexicalAnalyzer lexicalAnalyzer = new LexicalAnalyzer(formulaAsString, syntax, 0);
                    SyntacticAnalyzer syntacticAnalyzer = new SyntacticAnalyzer(lexicalAnalyzer.Tokens, syntax);
                    return (
                        from tokens in FindMeasurementTokens(syntacticAnalyzer.Root) 
                        where tokens[0] == null || Util.Parse(tokens[0].Text, 0) - 1 == dataSet.Index 
                        select tokens[1].Text into name 
                        where name != null 
                        select name).Distinct();
                }
            }
            catch (KaluzaException)
            {
            }

            return new string[0];
        }

        /// <summary>
        /// The index is 1-based, so 3 looks up position 2. Zero or a negative value skips the
        /// lookup and falls through to the error.
        /// </summary>
        public override DataSetRef GetDataSetRef(int index)
        {
            var dataSetRef = index > 0 ? this.Protocol.DataSetRefs.Find(index - 1) : null;
            if (dataSetRef != null) return dataSetRef;

            int dataSetCount = this.Protocol.DataSetRefs.Count;

            // One data set gives a message without a range. Otherwise the message names the valid
            // range 1 to dataSetCount.
            if (dataSetCount == 1)
            {
                var simpleMessage = ModelMessages.MissingDataSetInSimpleProtocol(index);
                throw new KaluzaException(simpleMessage);
            }

            var compositeMessage = ModelMessages.MissingDataSetInCompositeProtocol(index, 1, dataSetCount);
            throw new KaluzaException(compositeMessage);
        }

        /// <summary>
        /// Quotes the name only if it has an operator, a quote or white space, and doubles any
        /// inner quotes. For example, CD4 high becomes "CD4 high", and a"b becomes "a""b". Other
        /// names are returned as they are.
        /// </summary>
        private static string EncodeGate(string target, Syntax syntax)
        {
            bool needsQuotes = false;

            foreach (char c in target)
            {
                if (syntax.IsOperator(c) || syntax.IsQuote(c) || syntax.IsWhiteSpace(c))
                {
                    needsQuotes = true;
                    break;
                }
            }

            string result = target;
            if (needsQuotes) result = '"' + target.Replace("\"", "\"\"") + '"';

            return result;
        }

        /// <summary>
        /// Applies the same quoting rules to measurement names.
        /// </summary>
        private static string EncodeMeasurement(string target, Syntax syntax)
        {
            bool needsQuotes = false;

            foreach (char c in target)
            {
                if (syntax.IsOperator(c) || syntax.IsQuote(c) || syntax.IsWhiteSpace(c))
                {
                    needsQuotes = true;
                    break;
                }
            }

            string result = target;
            if (needsQuotes) result = '"' + target.Replace("\"", "\"\"") + '"';

            return result;
        }

        /// <summary>
        /// Yields one entry for each data set argument position the function defines: the literal
        /// token there and the node's child count. Positions that hold a nested call are skipped.
        /// Positions past the supplied arguments are skipped too, except the one just after the
        /// last, which marks an omitted trailing argument.
        /// </summary>
        private static IEnumerable<object[]> FindDataSetTokens(SyntacticNode node)
        {
            if (node != null)
            {
                var function = FindFunction(node.FunctionName);

                if (function != null)
                {
                    var children = node.Children.ToArray();

                    foreach (int index in function.DataSets)
                    {
                        if (index >= 0)
                        {
                            if (index < children.Length)
                            {
                                var child = children[index];
                                if (child.FunctionName == null)
                                {
                                    yield return new object[] { child.Token, children.Length };
                                }
                            }
                            else if (index == children.Length)
                            {
                                // A zero-length identifier at the node's end token marks where an
                                // omitted data set argument would be inserted. Its empty text is
                                // how the rewrite methods recognise it.
                                var emptyToken = new LexicalToken(node.EndToken.Index, node.EndToken.Line, node.EndToken.Column, LexicalTokenType.Identifier);
                                emptyToken.SetLength(0);
                                yield return new object[] { emptyToken, children.Length };
                            }
                        }
                    }

                    // Recursion happens only below nodes whose name resolves to a known function.
                    foreach (var entry in children.SelectMany(item => FindDataSetTokens(item)))
                    {
                        yield return entry;
                    }
                }
            }
        }

        /// <summary>
        /// Lookup ignores case because of the dictionary's comparer. A null name, as on nodes that
        /// are not function calls, gives null.
        /// </summary>
        private static InterpreterFunctionDefinition FindFunction(string name)
        {
            if (name != null)
            {
                InterpreterFunctionDefinition definition = null;
                if (_Functions.TryGetValue(name, out definition) && definition != null)
                {
                    return definition;
                }
            }

            return null;
        }

        /// <summary>
        /// Pairs every literal data set token with every literal gate token of a call. For example,
        /// two data set literals and one gate literal give two pairs. When no data set literal is
        /// present, each gate is paired with null, meaning the data set the caller asks about.
        /// </summary>
        private static IEnumerable<LexicalToken[]> FindGateTokens(SyntacticNode node)
        {
            if (node != null)
            {
                var function = FindFunction(node.FunctionName);
                if (function != null)
                {
                    var children = node.Children.ToArray();
                    var dataSets = function.DataSets.Where(index => index >= 0 && index < children.Length).Select(index => children[index]).Where(child => child.FunctionName == null).Select(child => child.Token);
                    var gates = function.Gates.Where(index => index >= 0 && index < children.Length).Select(index => children[index]).Where(child => child.FunctionName == null).Select(child => child.Token);
                    var pairs = dataSets.Any() ? dataSets.SelectMany(dataSet => gates.Select(gate => new[] { dataSet, gate })) : gates.Select(gate => new LexicalToken[] { null, gate });

                    foreach (var pair in pairs)
                    {
                        yield return pair;
                    }

                    foreach (var childPair in children.SelectMany(item => FindGateTokens(item)))
                    {
                        yield return childPair;
                    }
                }
            }
        }

        /// <summary>
        /// Same pairing as FindGateTokens, but using the function's measurement positions.
        /// </summary>
        private static IEnumerable<LexicalToken[]> FindMeasurementTokens(SyntacticNode node)
        {
            if (node != null)
            {
                var function = FindFunction(node.FunctionName);
                if (function != null)
                {
                    var children = node.Children.ToArray();
                    var dataSets = function.DataSets.Where(index => index >= 0 && index < children.Length).Select(index => children[index]).Where(child => child.FunctionName == null).Select(child => child.Token);
                    var measurements = function.Measurements.Where(index => index >= 0 && index < children.Length).Select(index => children[index]).Where(child => child.FunctionName == null).Select(child => child.Token);
                    var pairs = dataSets.Any() ? dataSets.SelectMany(dataSet => measurements.Select(measurement => new[] { dataSet, measurement })) : measurements.Select(measurement => new LexicalToken[] { null, measurement });

                    foreach (var pair in pairs)
                    {
                        yield return pair;
                    }

                    foreach (var childPair in children.SelectMany(item => FindMeasurementTokens(item)))
                    {
                        yield return childPair;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike FindFunction, rejects a null name with an exception instead of returning null.
        /// </summary>
        public override InterpreterFunctionDefinition GetFunctionDefinition(string name)
        {
            if (name == null) throw new ArgumentNullException("name");
            return FindFunction(name);
        }

        /// <summary>
        /// An empty name resolves to no gate (null). A null name, or a name not found for ds, ends
        /// in a KaluzaException.
        /// </summary>
        public override Gate GetGate(DataSetRef ds, string name)
        {
            if (name != null)
            {
                if (string.IsNullOrEmpty(name)) return null;

                var gate = this.Protocol.Gates.Find(ds, name);

                if (gate != null)
                {
                    var validity = gate.IsValid;
                    // Any non-null IsValid value is passed to KaluzaException, so a gate that is
                    // found but reported invalid still fails the lookup.
                    if ((object)validity != null) throw new KaluzaException(validity);
                    return gate;
                }
            }

            var dsCnt = this.Protocol.DataSetRefs.Count;

            if (dsCnt == 1)
            {
                var simpleMessage = ModelMessages.MissingGateInSimpleProtocol(name);
                throw new KaluzaException(simpleMessage);
            }

            var compositeMessage = ModelMessages.MissingGateInCompositeProtocol(name, ds.Index + 1);
            throw new KaluzaException(compositeMessage);
        }

        /// <summary>
        /// Replaces every literal use of the gate named source that applies to ds with target,
        /// quoted if needed. Uses in other data sets, and formulas without a leading '=', are left
        /// as they are.
        /// </summary>
        public override string RenameGate(string formula, DataSetRef ds, string source, string target)
        {
            string result = formula;

            try
            {
                if (formula.Length > 0 && formula[0] == '=')
                {
                    string formulaAsString = formula.Substring(1);
                    Syntax syntax = this.CreateSyntax();
                    LexicalAnalyzer lexA = new LexicalAnalyzer(formulaAsString, syntax, 0);
                    SyntacticAnalyzer synA = new SyntacticAnalyzer(lexA.Tokens, syntax);
                    // A pair with no data set token is treated as ds itself. Data set text "2"
                    // maps to Index 1, and names are matched with Gate.NameComparer. Sorting by
                    // descending position lets each splice leave the offsets of the tokens still
                    // to be replaced unchanged.
                    var tokens = FindGateTokens(synA.Root).Select(pair => new { DataSet = pair[0] != null ? Util.Parse(pair[0].Text, 0) - 1 : ds.Index, Token = pair[1] }).Where(item => item.DataSet == ds.Index).Select(item => item.Token).Where(token => Gate.NameComparer.Equals(token.Text, source)).OrderByDescending(token => token.Index).ToArray();

                    foreach (var token in tokens)
                    {
                        // Cuts out the old token by its index and length and inserts the encoded
                        // name. A length change affects only text after the token.
                        formulaAsString = formulaAsString.Substring(0, token.Index) + EncodeGate(target, syntax) + formulaAsString.Substring(token.Index + token.Length);
                    }

                    result = '=' + formulaAsString;
                }
            }
            catch (KaluzaException)
            {
            }

            return result;
        }

        /// <summary>
        /// Mirrors RenameGate for measurements. It matches with Measurement.NameComparer and
        /// encodes the new name once for all replacements.
        /// </summary>
        public override string RenameMeasurement(string formula, DataSetRef ds, string source, string target)
        {
            string result = formula;

            try
            {
                if (formula.Length > 0 && formula[0] == '=')
                {
                    string formulaAsString = formula.Substring(1);
                    Syntax syntax = this.CreateSyntax();
                    LexicalAnalyzer lexA = new LexicalAnalyzer(formulaAsString, syntax, 0);
                    SyntacticAnalyzer synA = new SyntacticAnalyzer(lexA.Tokens, syntax);
                    var tokens = FindMeasurementTokens(synA.Root).Select(pair => new { DataSet = pair[0] != null ? Util.Parse(pair[0].Text, 0) - 1 : ds.Index, Token = pair[1] }).Where(item => item.DataSet == ds.Index).Select(item => new { Token = item.Token, Measurement = item.Token.Text }).Where(item => item.Measurement != null && Measurement.NameComparer.Equals(source, item.Measurement)).Select(item => item.Token).OrderByDescending(token => token.Index).ToArray();

                    string newName = target;
                    string encodedName = EncodeMeasurement(newName, syntax);

                    foreach (var token in tokens)
                    {
                        formulaAsString = formulaAsString.Substring(0, token.Index) + encodedName + formulaAsString.Substring(token.Index + token.Length);
                    }

                    result = '=' + formulaAsString;
                }
            }
            catch (KaluzaException)
            {
            }

            return result;
        }

        public override string RenumberQCDataSet(string formula, int pointedIndex)
        {
            // Every explicit data set index is pointed at pointedIndex; an absent data set
            // argument stays absent.
            if (formula == null) throw new ArgumentNullException("formula");

            string result = formula;

            try
            {
                if (formula.Length > 0 && formula[0] == '=')
                {
                    string exp = formula.Substring(1);
                    Syntax syntax = this.CreateSyntax();
                    SyntacticAnalyzer synA = new SyntacticAnalyzer(new LexicalAnalyzer(exp, syntax).Tokens, syntax);
                    // Entries are processed from the last position to the first so that earlier
                    // token offsets stay valid after each splice.
                    foreach (var entry in FindDataSetTokens(synA.Root).OrderByDescending(item => ((LexicalToken)item[0]).Index))
                    {
                        var token = (LexicalToken)entry[0];
                        // For example, an explicit "3" with pointedIndex 1 becomes "1".
                        string text = token.Text.Length > 0 ? Invariant.Format("{0}", pointedIndex) : token.Text;
                        exp = exp.Substring(0, token.Index) + text + exp.Substring(token.Index + token.Length);
                    }
                    result = "=" + exp;
                }
            }
            catch (KaluzaException)
            {
            }

            return result;
        }

        /// <summary>
        /// Shifts explicit data set numbers whose 0-based index is at least start by delta. It also
        /// fills an omitted data set argument with a number. A delta of 128 or more is rejected
        /// before any parsing.
        /// </summary>
        public override string RenumberDataSet(string formula, int start, int delta)
        {
            if (formula == null) throw new ArgumentNullException("formula");
            if (delta >= 128) throw new ArgumentException("delta too large");

            string result = formula;

            try
            {
                if (formula.Length > 0 && formula[0] == '=')
                {
                    string formulaAsString = formula.Substring(1);
                    Syntax syntax = this.CreateSyntax();
                    LexicalAnalyzer lexA = new LexicalAnalyzer(formulaAsString, syntax, 0);
                    SyntacticAnalyzer synA = new SyntacticAnalyzer(lexA.Tokens, syntax);
                    // Sorted by descending position so that each splice leaves earlier offsets
                    // valid. The array holds the data set number token and the node's child count.
                    var tokens = FindDataSetTokens(synA.Root).OrderByDescending(item => ((LexicalToken)item[0]).Index).ToArray();

                    foreach (var entry in tokens)
                    {
                        var token = (LexicalToken)entry[0];
                        var arg = (int)entry[1];
                        var text = token.Text;
                        string replacement;
                        if (text.Length > 0)
                        {
                            int dataSetNumber = 0;
                            // Text that does not parse, or that refers to an index below start, is
                            // left untouched by the continue. For example, with start 1 and delta
                            // 2, "3" becomes "5" while "1" stays.
                            if (Invariant.TryParse(text, out dataSetNumber) == true && dataSetNumber - 1 >= start)
                            {
                                int newDataSetNumber = dataSetNumber + delta;
                                // A number shifted below start becomes 0. For example, with start
                                // 1 and delta -2, "3" gives 1, whose index 0 is below start, so it
                                // is written as 0.
                                if (newDataSetNumber - 1 < start) newDataSetNumber = 0;
                                replacement = Invariant.Format("{0}", newDataSetNumber);
                            }
                            else continue;
                        }
                        else
                        {
                            // For an omitted argument: with start above 0 it becomes 1. With start
                            // 0 it becomes delta + 1 for a non-negative delta, for example 3 for
                            // delta 2, and 0 otherwise.
                            int newDataSetNumber = 0;
                            if (start > 0) newDataSetNumber = 1;
                            else if (delta >= 0) newDataSetNumber = delta + 1;
                            else newDataSetNumber = 0;

                            // arg is the node's child count. When other arguments exist, the
                            // inserted number needs a leading comma, because the empty token sits
                            // where the argument list ends.
                            string separator = arg > 0 ? ", " : string.Empty;
                            replacement = Invariant.Format("{0}{1}", separator, newDataSetNumber);
                        }

                        formulaAsString = formulaAsString.Substring(0, token.Index) + replacement + formulaAsString.Substring(token.Index + token.Length);
                    }

                    result = '=' + formulaAsString;
                }
            }
            catch (KaluzaException)
            {
            }

            return result;
        }

        /// <summary>
        /// Built once from the nested types of InterpreterContext and of this class, keyed by
        /// definition name without regard to case. Two definitions with the same name, ignoring
        /// case, make ToDictionary throw, which fails the type's initialisation.
        /// </summary>
        private static Dictionary<string, InterpreterFunctionDefinition> _Functions = typeof(InterpreterContext).GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic).Union(typeof(QCSheetItemContext).GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic)).Select(type => new InterpreterFunctionDefinition(type)).ToDictionary(definition => definition.Name, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Validation mode is off unless it is asked for, so by default GetMeasurement looks only
        /// in the data set's own protocol.
        /// </summary>
        public QCSheetItemContext(Protocol protocol, bool isValidationMode=false)
        {
            this._Owner = protocol;
            this.IsValidationMode = isValidationMode;
        }

        /// <summary>
        /// The first lookup uses ds.Protocol, the data set's own protocol, not the owning Protocol.
        /// A name that is found but not valid counts as missing.
        /// </summary>
        public override Measurement GetMeasurement(DataSetRef ds, string name)
        {
            var found = ds.Protocol.Measurements[name];
            if (found != null && found.IsValid) return found;

            //For validation mode, we'll accept measurements with the same name
            //in other datasets

            if (IsValidationMode)
            {
                // Checks the other data sets of the owning Protocol, skipping ds itself and any
                // reference without a protocol.
                foreach (DataSetRef datasetRef in this.Protocol.DataSetRefs)
                {
                    if (datasetRef.Index == ds.Index)
                        continue;

                    if (datasetRef.Protocol == null)
                        continue;

                    Measurement measurement = datasetRef.Protocol.Measurements[name];
                    if (measurement != null && measurement.IsValid)
                    {
                        //Return first valid measurement
                        int measurementIndex = ds.Protocol.Measurements.FirstIndex(item => item.IsValid);
                        if (measurementIndex != -1)
                            return ((IReadOnlyList<Measurement>)ds.Protocol.Measurements)[measurementIndex];
                    }
                }
            }


            // Reached when no valid measurement was returned, either in normal mode or after the
            // validation-mode search.
            var message = ModelMessages.MissingParameterInFormula(name);
            throw new KaluzaException(message);
        }
    }
}
