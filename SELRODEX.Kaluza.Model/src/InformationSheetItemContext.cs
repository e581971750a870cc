/*
 * Supplies the formula interpreter with everything an information sheet item's formulas need,
 * resolving 1-based data-set indices, gates, measurements and function definitions against the
 * owning protocol. It also rewrites formula text when gates, measurements or data sets are renamed
 * or renumbered. Only text starting with '=' is treated as a formula: the rest is lexed and parsed
 * with FormulaSyntax, and the Find*Tokens walkers pick argument tokens out of the tree using each
 * function definition's DataSets, Gates and Measurements position lists from the static _Functions
 * table. Rewrites splice new text in at token offsets from last to first, so offsets not yet used
 * stay valid. The nested classes are the formula functions, which reflection gathers into
 * _Functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    public sealed class InformationSheetItemContext : InterpreterContext
    {
        /// <summary>
        /// Size of the owning protocol's data-set list; KeyName and KeyValue use it to choose
        /// between the single and multiple data-set wording of their errors.
        /// </summary>
        public override int DataSetCount
        {
            get { return Protocol.DataSetRefs.Count; }
        }

        /// <summary>
        /// A fresh FormulaSyntax per call; each parse and both Encode* helpers in this class use
        /// the syntax from the same call.
        /// </summary>
        public override Syntax CreateSyntax()
        {
            return new FormulaSyntax();
        }

        /// <summary>
        /// Returns the distinct measurement names that the formula references for the given data
        /// set. Text without a leading '=' or text that fails to parse with a KaluzaException gives
        /// an empty sequence.
        /// </summary>
        public override IEnumerable<string> GetAllMeasurementNames(string formula, DataSetRef dataSet)
        {
            if (dataSet == null)
                throw new ArgumentNullException("dataSet");

            try
            {
                // A plain label with no leading '=' holds no references, so it falls through to
                // the empty result.
                if (formula.Length > 0 && formula[0] == '=')
                {
                    var expression = formula.Substring(1);

                    var syntax = CreateSyntax();
                    LexicalAnalyzer la = new LexicalAnalyzer(expression, syntax);
                    SyntacticAnalyzer sa = new SyntacticAnalyzer(la.Tokens, syntax);
                    // Each pair is [data-set token or null, measurement token]. A null data-set
                    // token means the call named no data set, so the measurement counts for every
                    // data set. An explicit index is 1-based: the text "2" matches dataSet.Index
                    // 1. Distinct uses the default string comparison, so names differing only in
                    // case are both returned.
                    return FindMeasurementTokens(sa.Root)
                        .Where(a => (a[0] == null || Util.Parse(a[0].Text) - 1 == dataSet.Index))
                        .Select(a => a[1].Text)
                        .Where(a => a != null)
                        .Distinct();
                }
            }
            catch (KaluzaException)
            {
            }

            // Reached for non-formula text and for formulas whose parsing threw a KaluzaException.
            return new string[0];
        }

        /// <summary>
        /// The index is 1-based, as written in formulas: index 3 looks up Find(2), and an index of
        /// 0 or less skips the lookup and goes straight to the error. For a missing data set, a
        /// single data-set protocol gets its own message, while a larger one reports the valid
        /// range 1..count.
        /// </summary>
        public override DataSetRef GetDataSetRef(int index)
        {
            var dataSet = index > 0 ? Protocol.DataSetRefs.Find(index - 1) : null;

            if (dataSet != null)
                return dataSet;

            var count = Protocol.DataSetRefs.Count;

            if (count == 1)
            {
                var message = ModelMessages.MissingDataSetInSimpleProtocol(index);
                throw new KaluzaException(message);
            }

            {
                var message = ModelMessages.MissingDataSetInCompositeProtocol(index, 1, count);
                throw new KaluzaException(message);
            }
        }

        /// <summary>
        /// Unknown names give null rather than an exception; only a null name throws.
        /// </summary>
        public override InterpreterFunctionDefinition GetFunctionDefinition(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            return FindFunction(name);
        }

        /// <summary>
        /// An empty name returns null instead of failing; GateName then renders such a gate as an
        /// empty string. A gate that is found but whose IsValid holds a message throws with that
        /// message. A null name or a gate that is not found ends in the missing-gate error, which
        /// shows the data set 1-based.
        /// </summary>
        public override Gate GetGate(DataSetRef ds, string name)
        {
            if (name != null)
            {
                if (string.IsNullOrEmpty(name))
                    return null;

                var gate = Protocol.Gates.Find(ds, name);

                if (gate != null)
                {
                    // IsValid holds an error message, with null meaning the gate is usable.
                    var message = gate.IsValid;

                    if (message != null)
                        throw new KaluzaException(message);

                    return gate;
                }
            }

            // Reached when the lookup found no gate; the message wording depends on whether the
            // protocol has one data set.
            var count = Protocol.DataSetRefs.Count;

            if (count == 1)
            {
                var message = ModelMessages.MissingGateInSimpleProtocol(name);
                throw new KaluzaException(message);
            }

            {
                var message = ModelMessages.MissingGateInCompositeProtocol(name, ds.Index + 1);
                throw new KaluzaException(message);
            }
        }

        /// <summary>
        /// Looks the name up in the data set's own protocol, not in this context's Protocol
        /// property. A missing measurement and one whose IsValid is false both raise the same
        /// missing-parameter error.
        /// </summary>
        public override Measurement GetMeasurement(DataSetRef ds, string name)
        {
            var measurement = ds.Protocol.Measurements[name];

            if (measurement != null && measurement.IsValid)
                return measurement;

            var error = ModelMessages.MissingParameterInFormula(name);
            throw new KaluzaException(error);
        }

        /// <summary>
        /// Replaces every reference to gate `source` that belongs to data set ds with `target`,
        /// quoting target as EncodeGate requires. Non-formula text or a parse failure returns the
        /// formula unchanged.
        /// </summary>
        public override string RenameGate(string formula, DataSetRef ds, string source, string target)
        {
            var result = formula;

            try
            {
                if (formula.Length > 0 && formula[0] == '=')
                {
                    var exp = formula.Substring(1);

                    var syntax = CreateSyntax();
                    LexicalAnalyzer la = new LexicalAnalyzer(exp, syntax);
                    SyntacticAnalyzer sa = new SyntacticAnalyzer(la.Tokens, syntax);
                    // A gate with no data-set argument is attributed to ds itself, so unqualified
                    // references are renamed too. Names match by Gate.NameComparer. Sorting by
                    // descending Index matters: in "Count(A)+Count(A)" the tokens sit at 6 and 15,
                    // and replacing 15 first leaves offset 6 correct even when the new name is
                    // longer.
                    var gates = FindGateTokens(sa.Root)
                        .Select(a => new { DataSet = a[0] != null ? Util.Parse(a[0].Text) - 1 : ds.Index, Token = a[1] })
                        .Where(a => a.DataSet == ds.Index)
                        .Select(a => a.Token)
                        .Where(a => Gate.NameComparer.Equals(a.Text, source))
                        .OrderByDescending(a => a.Index)
                        .ToArray();

                    var encodedTarget = EncodeGate(target, syntax);

                    // Token offsets are relative to exp, which has no '=', because the lexer ran
                    // on exp.
                    foreach (var a in gates)
                        exp = exp.Substring(0, a.Index) + encodedTarget + exp.Substring(a.Index + a.Length);

                    // Restores the '=' prefix that was stripped before lexing.
                    result = "=" + exp;
                }
            }
            catch (KaluzaException)
            {
            }

            return result;
        }

        /// <summary>
        /// Mirrors RenameGate for measurement references, matched with Measurement.NameComparer.
        /// Tokens with null Text are dropped before comparing.
        /// </summary>
        public override string RenameMeasurement(string formula, DataSetRef ds, string source, string target)
        {
            var result = formula;

            try
            {
                if (formula.Length > 0 && formula[0] == '=')
                {
                    var exp = formula.Substring(1);

                    var syntax = CreateSyntax();
                    LexicalAnalyzer la = new LexicalAnalyzer(exp, syntax);
                    SyntacticAnalyzer sa = new SyntacticAnalyzer(la.Tokens, syntax);
                    // Despite its name, this array holds measurement tokens, ordered last-first
                    // for splicing.
                    var gates = FindMeasurementTokens(sa.Root)
                        .Select(a => new { DataSet = a[0] != null ? Util.Parse(a[0].Text) - 1 : ds.Index, Token = a[1] })
                        .Where(a => a.DataSet == ds.Index)
                        .Select(a => new { Token = a.Token, Measurement = a.Token.Text })
                        .Where(a => a.Measurement != null && Measurement.NameComparer.Equals(source, a.Measurement))
                        .Select(a => a.Token)
                        .OrderByDescending(a => a.Index)
                        .ToArray();

                    var encodedTarget = EncodeMeasurement(target, syntax);

                    foreach (var a in gates)
                        exp = exp.Substring(0, a.Index) + encodedTarget + exp.Substring(a.Index + a.Length);

                    result = "=" + exp;
                }
            }
            catch (KaluzaException)
            {
            }

            return result;
        }

        /// <summary>
        /// Shifts explicit 1-based data-set index arguments whose 0-based value is at least `start`
        /// by `delta`; an index pushed below start becomes 0. Zero-length placeholder tokens for an
        /// omitted trailing index get an explicit index inserted. Non-formula text or a parse
        /// failure returns the input unchanged.
        /// </summary>
        public override string RenumberDataSet(string formula, int start, int delta)
        {
            if (formula == null)
                throw new ArgumentNullException("formula");

            // A delta of 128 or more is rejected; negative deltas are accepted.
            if (delta >= 128)
                throw new ArgumentException("delta too large");

            var result = formula;

            try
            {
                if (formula.Length > 0 && formula[0] == '=')
                {
                    var exp = formula.Substring(1);

                    var syntax = CreateSyntax();
                    LexicalAnalyzer la = new LexicalAnalyzer(exp, syntax);
                    SyntacticAnalyzer sa = new SyntacticAnalyzer(la.Tokens, syntax);
                    // Each entry is [token, argument count of the call]; descending offsets keep
                    // earlier splice positions valid.
                    var tokens = FindDataSetTokens(sa.Root)
                        .OrderByDescending(a => ((LexicalToken)a[0]).Index)
                        .ToArray();

                    foreach (var a in tokens)
                    {
                        var token = (LexicalToken)a[0];
                        var count = (int)a[1];
                        var text = token.Text;

                        if (text.Length > 0)
                        {
                            var value = 0;

                            // Text that does not parse as an integer is left alone. With start=1
                            // and delta=-1: "3" becomes "2"; "2" gives newValue 1, whose 0-based 0
                            // is below start, so it becomes "0"; "1" has 0-based 0 < start and
                            // stays "1".
                            if (Invariant.TryParse(text, out value) && value - 1 >= start)
                            {
                                var newValue = value + delta;

                                if (newValue - 1 < start)
                                    newValue = 0;

                                text = Invariant.Format("{0}", newValue);
                            }
                        }
                        else
                        {
                            // Empty text marks a call that omitted its data-set index. start > 0
                            // inserts 1. start 0 with a non-negative delta inserts delta + 1, so
                            // delta 2 gives 3. start 0 with a negative delta inserts 0.
                            var index = 0;

                            if (start > 0)
                                index = 1;
                            else if (delta >= 0)
                                index = delta + 1;
                            else
                                index = 0;

                            // A call that already has arguments needs a comma before the new one,
                            // so a one-argument call gets ", 3" inserted at its end token's
                            // offset.
                            var separator = count > 0 ? ", " : string.Empty;

                            text = Invariant.Format("{0}{1}", separator, index);
                        }

                        // For a placeholder, token.Length is 0, so this inserts without removing
                        // any text.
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
        /// Replaces every explicit data-set index argument with pointedIndex, taken as-is with no
        /// range check. Placeholders for omitted indices are spliced back empty, so those calls
        /// stay unchanged. A parse failure returns the input unchanged.
        /// </summary>
        public override string RenumberQCDataSet(string formula, int pointedIndex)
        {
            if (formula == null)
                throw new ArgumentNullException("formula");

            var result = formula;

            try
            {
                if (formula.Length > 0 && formula[0] == '=')
                {
                    var exp = formula.Substring(1);

                    var syntax = CreateSyntax();
                    LexicalAnalyzer la = new LexicalAnalyzer(exp, syntax);
                    SyntacticAnalyzer sa = new SyntacticAnalyzer(la.Tokens, syntax);
                    var tokens = FindDataSetTokens(sa.Root)
                        .OrderByDescending(a => ((LexicalToken)a[0]).Index)
                        .ToArray();

                    foreach (var a in tokens)
                    {
                        var token = (LexicalToken)a[0];
                        var text = token.Text;

                        if (text.Length > 0)
                        {
                            text = Invariant.Format("{0}", pointedIndex);
                        }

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
        /// Resolved through whichever owner the constructor set; each constructor sets exactly one,
        /// and _InfoExOwner is used when _Owner is null.
        /// </summary>
        private Protocol Protocol
        {
            get 
            {
                if (_Owner != null)
                    return _Owner.Owner.Sheet._Owner._Owner;
                else
                    return _InfoExOwner.Owner.Sheet._Owner._Owner;
            }
        }

        /// <summary>
        /// Returns target bare unless some character is an operator, quote or whitespace under the
        /// syntax. In that case it wraps target in double quotes and doubles embedded quotes, so
        /// Live cells becomes "Live cells" and a"b becomes "a""b".
        /// </summary>
        private static string EncodeGate(string target, Syntax syntax)
        {
            var quote = false;

            foreach (var c in target)
            {
                if (syntax.IsOperator(c) || syntax.IsQuote(c) || syntax.IsWhiteSpace(c))
                {
                    quote = true;
                    break;
                }
            }

            var result = target;

            if (quote)
            {
                result = '"' + target.Replace("\"", "\"\"") + '"';
            }

            return result;
        }

        /// <summary>
        /// Same quoting rule as EncodeGate, applied to measurement names.
        /// </summary>
        private static string EncodeMeasurement(string target, Syntax syntax)
        {
            var quote = false;

            foreach (var c in target)
            {
                if (syntax.IsOperator(c) || syntax.IsQuote(c) || syntax.IsWhiteSpace(c))
                {
                    quote = true;
                    break;
                }
            }

            var result = target;

            if (quote)
            {
                result = '"' + target.Replace("\"", "\"\"") + '"';
            }

            return result;
        }

        /// <summary>
        /// Recursively yields [token, argument count] for each data-set argument position of a
        /// known function call. A position holding a nested call is skipped, since there is no
        /// literal to rewrite. A position exactly one past the last argument yields a zero-length
        /// placeholder. Positions further out are ignored. A node whose FunctionName is not in
        /// _Functions, such as a literal leaf, ends the walk for its whole subtree.
        /// </summary>
        private static IEnumerable<object[]> FindDataSetTokens(SyntacticNode node)
        {
            if (node == null)
                yield break;

            var f = FindFunction(node.FunctionName);

            if (f == null)
                yield break;

            var children = node.Children.ToArray();

            foreach (var ds in f.DataSets)
            {
                if (ds < 0)
                    continue;

                if (ds < children.Length)
                {
                    var child = children[ds];

                    if (child.FunctionName != null)
                        continue;

                    yield return new object[] { child.Token, children.Length };
                }
                else if (ds == children.Length)
                {
                    // The placeholder takes the end token's offset, line and column and has zero
                    // length, so a later splice inserts text there without replacing anything.
                    var child = new LexicalToken(node.EndToken.Index, node.EndToken.Line, node.EndToken.Column, LexicalTokenType.Identifier);
                    child.SetLength(0);
                    yield return new object[] { child, children.Length };
                }
            }

            // Child calls are visited after this node's own tokens; callers sort by offset anyway.
            foreach (var a in children.SelectMany(a => FindDataSetTokens(a)))
                yield return a;
        }

        /// <summary>
        /// A case-insensitive lookup, since _Functions uses OrdinalIgnoreCase. A null or unknown
        /// name returns null, which the walkers treat as a non-call node.
        /// </summary>
        private static InterpreterFunctionDefinition FindFunction(string name)
        {
            if (name != null)
            {
                var df = (InterpreterFunctionDefinition)null;

                if (_Functions.TryGetValue(name, out df))
                {
                    if (df != null)
                        return df;
                }
            }

            return null;
        }

        /// <summary>
        /// For each known call, pairs every direct data-set argument with every gate argument. If
        /// the call wrote no data-set argument, each gate is paired with null. Arguments that are
        /// nested calls are left out, and the walk then recurses into the children. With DataSets
        /// {3} and Gates {0}, the call X(G, M, S, 2) yields [2, G].
        /// </summary>
        private static IEnumerable<LexicalToken[]> FindGateTokens(SyntacticNode node)
        {
            if (node == null)
                yield break;

            var f = FindFunction(node.FunctionName);

            if (f == null)
                yield break;

            var children = node.Children.ToArray();

            var dataSets = f.DataSets
                .Where(a => a >= 0 && a < children.Length)
                .Select(a => children[a])
                .Where(a => a.FunctionName == null)
                .Select(a => a.Token);

            var gates = f.Gates
                .Where(a => a >= 0 && a < children.Length)
                .Select(a => children[a])
                .Where(a => a.FunctionName == null)
                .Select(a => a.Token);

            if (dataSets.Any())
            {
                foreach (var ds in dataSets)
                    foreach (var g in gates)
                        yield return new[] { ds, g };
            }
            else
            {
                foreach (var g in gates.Select(g => new[] { null, g }))
                    yield return g;
            }

            foreach (var a in children.SelectMany(a => FindGateTokens(a)))
                yield return a;
        }

        /// <summary>
        /// Same pairing as FindGateTokens but over the definition's Measurements positions. With
        /// DataSets {3} and Measurements {1}, X(G, M, S, 2) yields [2, M], and X(G, M) yields
        /// [null, M].
        /// </summary>
        private static IEnumerable<LexicalToken[]> FindMeasurementTokens(SyntacticNode node)
        {
            if (node == null)
                yield break;

            var f = FindFunction(node.FunctionName);

            if (f == null)
                yield break;

            var children = node.Children.ToArray();

            var dataSets = f.DataSets
                .Where(a => a >= 0 && a < children.Length)
                .Select(a => children[a])
                .Where(a => a.FunctionName == null)
                .Select(a => a.Token);

            var measurements = f.Measurements
                .Where(a => a >= 0 && a < children.Length)
                .Select(a => children[a])
                .Where(a => a.FunctionName == null)
                .Select(a => a.Token);

            if (dataSets.Any())
            {
                foreach (var ds in dataSets)
                    foreach (var m in measurements)
                        yield return new[] { ds, m };
            }
            else
            {
                foreach (var m in measurements.Select(a => new[] { null, a }))
                    yield return m;
            }

            foreach (var a in children.SelectMany(a => FindMeasurementTokens(a)))
                yield return a;
        }

        /// <summary>
        /// An item context built here resolves its Protocol through this owner.
        /// </summary>
        internal InformationSheetItemContext(InformationSheetItem owner)
        {
            _Owner = owner;
        }

        /// <summary>
        /// The alternative owner, used by Protocol when _Owner is left null.
        /// </summary>
        internal InformationSheetItemContext(InformationExSheetItem owner)
        {
            _InfoExOwner = owner;
        }

        private InformationSheetItem _Owner;
        private InformationExSheetItem _InfoExOwner;

        /// <summary>
        /// Built once per process from the nested types of InterpreterContext and of this class, so
        /// adding a nested function class here registers it automatically. Union drops repeated
        /// Type objects only; ToDictionary throws on two definitions with the same Name, ignoring
        /// case, which fails the type initializer.
        /// </summary>
        private static Dictionary<string, InterpreterFunctionDefinition> _Functions = Enumerable.Union
        (
            typeof(InterpreterContext).GetNestedTypes(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic),
            typeof(InformationSheetItemContext).GetNestedTypes(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
        )
        .Select(a => new InterpreterFunctionDefinition(a)).ToDictionary(a => a.Name, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The Arg attributes declare each argument's position and kind. The classes marked
        /// Prepare(true) override Allocate to obtain a statistic object from Engine, and the rest
        /// override Compute to return a value directly.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class ArithmeticMean : InterpreterFunctionInstanceBase<double>
        {
            /// <summary>
            /// The casts follow the Arg positions: gate, measurement, scale, data set. They depend
            /// on each argument having already been converted to its declared kind.
            /// </summary>
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return Engine.CreateArithmeticMeanStat(Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        /// <summary>
        /// A gate plus a data set, with no measurement or scale; the statistic is an int.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class Count : InterpreterFunctionInstanceBase<int>
        {
            protected override InterpreterResource<int> Allocate(object[] args)
            {
                return Engine.CreateCountStat(Context, (Gate)args[0], (DataSetRef)args[1]);
            }
        }

        /// <summary>
        /// Same two-argument shape as Count, but yields an AbsValue statistic.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class AbsCnt : InterpreterFunctionInstanceBase<AbsValue>
        {
            protected override InterpreterResource<AbsValue> Allocate(object[] args)
            {
                return Engine.CreateAbsCntStat(Context, (Gate)args[0], (DataSetRef)args[1]);
            }
        }   

        /// <summary>
        /// Same four-argument shape and argument order as ArithmeticMean.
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
                return Engine.CreateCvStat(Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        /// <summary>
        /// Takes only a data-set index and returns the referenced data set's Name.
        /// </summary>
        [Arg(0, ArgType.DataSetIndex)]
        public sealed class DataSetName : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var ds = (DataSetRef)args[0];
                return ds.DataSet.Name;
            }
        }

        /// <summary>
        /// A null gate, which GetGate returns for an empty name, renders as an empty string rather
        /// than failing.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class GateName : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var g = (Gate)args[0];
                return g != null ? g.Name : string.Empty;
            }
        }

        /// <summary>
        /// Four-argument statistic; the casts match the Arg order gate, measurement, scale, data
        /// set.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class GeometricMean : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return Engine.CreateGeometricMeanStat(Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        /// <summary>
        /// Four-argument statistic built by Engine.CreateHpcvStat, in the same argument order as
        /// CV.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class HPCV : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return Engine.CreateHpcvStat(Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        /// <summary>
        /// Takes a bare string and asks Engine for its description; no data set or metadata check
        /// is involved.
        /// </summary>
        [Arg(0, ArgType.String)]
        public sealed class KeyDescription : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var key = (string)args[0];
                return Engine.GetKeywordDescription(key);
            }
        }

        /// <summary>
        /// Returns the key unchanged, but only after confirming it exists in the data set's
        /// metadata. A missing key throws a message that gives the data-set index 1-based when the
        /// context has more than one data set.
        /// </summary>
        [Arg(0, ArgType.String)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class KeyName : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var key = (string)args[0];
                var ds = (DataSetRef)args[1];

                if (!ds.DataSet.Metadata.ContainsKey(key))
                {
                    var count = Context.DataSetCount;

                    if (count == 1)
                    {
                        var message = ModelMessages.MissingKeywordInSimpleFormula(key);
                        throw new KaluzaException(message);
                    }

                    {
                        var message = ModelMessages.MissingKeywordInCompositeFormula(key, ds.Index + 1);
                        throw new KaluzaException(message);
                    }
                }

                return key;
            }
        }

        /// <summary>
        /// Same existence check and error wording as KeyName, but returns the metadata value stored
        /// under the key.
        /// </summary>
        [Arg(0, ArgType.String)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class KeyValue : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var key = (string)args[0];
                var ds = (DataSetRef)args[1];

                if (!ds.DataSet.Metadata.ContainsKey(key))
                {
                    var count = Context.DataSetCount;

                    if (count == 1)
                    {
                        var message = ModelMessages.MissingKeywordInSimpleFormula(key);
                        throw new KaluzaException(message);
                    }

                    {
                        var message = ModelMessages.MissingKeywordInCompositeFormula(key, ds.Index + 1);
                        throw new KaluzaException(message);
                    }
                }

                return ds.DataSet.Metadata[key];
            }
        }

        /// <summary>
        /// Four-argument statistic in the order gate, measurement, scale, data set.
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
                return Engine.CreateMaxStat(Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        /// <summary>
        /// Four-argument statistic in the same order as Max.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class Median : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return Engine.CreateMedianStat(Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

		/// <summary>
		/// Four-argument statistic; it differs from Median only in the Engine factory it calls.
		/// </summary>
		[Arg(0, ArgType.GateName)]
		[Arg(1, ArgType.MeasurementName)]
		[Arg(2, ArgType.Scale)]
		[Arg(3, ArgType.DataSetIndex)]
		[Prepare(true)]
		public sealed class MedianBin : InterpreterFunctionInstanceBase<double>
		{
			protected override InterpreterResource<double> Allocate(object[] args)
			{
				return Engine.CreateMedianBinStat(Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
			}
		}

        /// <summary>
        /// Four-argument statistic in the order gate, measurement, scale, data set.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class Min : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return Engine.CreateMinStat(Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        /// <summary>
        /// Four-argument statistic in the same order as Min.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class Mode : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return Engine.CreateModeStat(Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }

        /// <summary>
        /// Returns the Description of the measurement given in argument 0.
        /// </summary>
        [Arg(0, ArgType.MeasurementName)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class ParameterDescription : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var p = (Measurement)args[0];
                return p.Description;
            }
        }

        /// <summary>
        /// Returns the measurement's own Name, not the text written in the formula.
        /// </summary>
        [Arg(0, ArgType.MeasurementName)]
        [Arg(1, ArgType.DataSetIndex)]
        public sealed class ParameterName : InterpreterFunctionInstanceBase<string>
        {
            protected override object Compute(object[] args)
            {
                var p = (Measurement)args[0];
                return p.Name;
            }
        }

        /// <summary>
        /// A gate plus a data set; the statistic is a Percent.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class PctGated : InterpreterFunctionInstanceBase<Percent>
        {
            protected override InterpreterResource<Percent> Allocate(object[] args)
            {
                return Engine.CreatePctGatedStat(Context, (Gate)args[0], (DataSetRef)args[1]);
            }
        }

        /// <summary>
        /// Same two-argument shape and Percent result as PctGated, through a different Engine
        /// factory.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class PctTotal : InterpreterFunctionInstanceBase<Percent>
        {
            protected override InterpreterResource<Percent> Allocate(object[] args)
            {
                return Engine.CreatePctTotalStat(Context, (Gate)args[0], (DataSetRef)args[1]);
            }
        }

        /// <summary>
        /// Four-argument statistic in the same argument order as ArithmeticMean.
        /// </summary>
        [Arg(0, ArgType.GateName)]
        [Arg(1, ArgType.MeasurementName)]
        [Arg(2, ArgType.Scale)]
        [Arg(3, ArgType.DataSetIndex)]
        [Prepare(true)]
        public sealed class Stdev : InterpreterFunctionInstanceBase<double>
        {
            protected override InterpreterResource<double> Allocate(object[] args)
            {
                return Engine.CreateStdevStat(Context, (Gate)args[0], (Measurement)args[1], (Scale)args[2], (DataSetRef)args[3]);
            }
        }
    }
}
