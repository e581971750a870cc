/*
 * Lazily derives three things from a gate's expression text, in stages that each run at most once.
 * Reparse parses the text, for Boolean gates only. Refresh validates the gate: missing gates,
 * errors from the terminal walk, and the terminal limit. Collect builds the MinTerms table from
 * pattern/mask sets. Each public getter runs the stages it needs. The flags are set at
 * construction and nothing here sets them back, so new text needs a new instance.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    internal class GateTerms
    {
        /// <summary>
        /// Read once from settings when the type is initialised.
        /// </summary>
        private static readonly int _MaximumTermCount = Properties.Settings.Default.MaximumGateTerminalCount;

        private BooleanGateExpression _Expression;
        private ModelMessage _ExpressionMessage;
        private string _ExpressionText;
        private ModelMessage _Message;
        private bool _NeedsRefresh;
        private bool _NeedsReparse;
        private MinTerms _Terms;

        public static int MaximumTermCount
        {
            get { return _MaximumTermCount; }
        }

        public GateTerms(string text)
        {
            _ExpressionText = text;
            _NeedsReparse = true;
            _NeedsRefresh = true;
        }

        /// <summary>
        /// Interior nodes check their children and stop at the first missing gate. A node with no
        /// children is a leaf whose Text is looked up under the gate's own data set reference.
        /// Returns null when every name resolves.
        /// </summary>
        public static ModelMessage CheckForMissingGates(Gate gate, BooleanGateExpression expression)
        {
            ModelMessage message = null;
            bool hasChildren = false;
            foreach (BooleanGateExpression child in expression.Children)
            {
                message = CheckForMissingGates(gate, child);
                if (message != null)
                {
                    break;
                }
                hasChildren = true;
            }

            if ((message == null) && !hasChildren)
            {
                if (gate.Protocol.Gates.Find(gate.DataSetRef, expression.Text) == null)
                {
                    message = ModelMessages.MissingGateInFormula(expression.Text);
                }
            }
            return message;
        }

        /// <summary>
        /// If validation produced any message, the terms become an empty MinTerms rather than
        /// staying null, so later calls do not retry. Otherwise the terminal walk is repeated, and
        /// an error at this point throws KaluzaException.
        /// </summary>
        private void Collect(Gate gate)
        {
            if (_Terms == null)
            {
                Refresh(gate);
                if ((_ExpressionMessage != null) || (_Message != null))
                {
                    _Terms = new MinTerms();
                }
                else
                {
                    var terminals = new GateTerminalCollection(gate, gate.Expression);
                    if (terminals.Message != null)
                    {
                        throw new KaluzaException(terminals.Message);
                    }

                    var pairs = MakePatternMaskPairs(terminals, gate);
                    _Terms = new MinTerms(terminals, pairs, gate.Protocol, gate.DataSetRef, gate.Name);
                }
            }
        }

        /// <summary>
        /// A gate without an expression is the set for its own terminal index. An input gate
        /// narrows the result by And. For example, B with input D gives set(2, index of B).And(set
        /// for D).
        /// </summary>
        private static PatternMaskSet MakePatternMaskPairs(GateTerminalCollection terminals, Gate gate)
        {
            PatternMaskSet set = null;
            if (gate.Expression != null)
            {
                set = MakePatternMaskPairs(terminals, gate.Expression, gate.DataSetRef, gate.Protocol);
            }
            else
            {
                set = new PatternMaskSet(terminals.Count, terminals.IndexOf(gate.Name));
            }
            if (gate.InputGate != null)
            {
                var rset = MakePatternMaskPairs(terminals, gate.InputGate);
                set = set.And(rset);
            }
            return set;
        }

        /// <summary>
        /// The first child is lhs and the second rhs; Not uses only lhs. Both children are built
        /// before the operator is examined. A leaf resolves the named gate and recurses through the
        /// gate overload, so referenced Boolean gates expand their own formulas and input gates.
        /// </summary>
        private static PatternMaskSet MakePatternMaskPairs(GateTerminalCollection terminals, BooleanGateExpression expression, DataSetRef ds, Protocol protocol)
        {
            PatternMaskSet result = null;
            var children = expression.Children.ToArray();
            PatternMaskSet lhs = (children.Length > 0) ? MakePatternMaskPairs(terminals, children[0], ds, protocol) : null;
            PatternMaskSet rhs = (children.Length > 1) ? MakePatternMaskPairs(terminals, children[1], ds, protocol) : null;
            switch (expression.Operator)
            {
                case BooleanGateOperator.Not:
                    result = lhs.Not();
                    break;
                case BooleanGateOperator.And:
                    result = lhs.And(rhs);
                    break;
                case BooleanGateOperator.Or:
                    result = lhs.Or(rhs);
                    break;
                case BooleanGateOperator.Xor:
                    result = lhs.Xor(rhs);
                    break;
                default:
                    result = MakePatternMaskPairs(terminals, protocol.Gates.Find(ds, expression.Text));
                    break;
            }
            return result;
        }

        public BooleanGateExpression GetExpression(Gate gate)
        {
            Reparse(gate);
            return _Expression;
        }

        public ModelMessage GetMessage(Gate gate)
        {
            Refresh(gate);
            return _ExpressionMessage ?? _Message;
        }

        public MinTerms GetTerms(Gate gate)
        {
            Collect(gate);
            return _Terms;
        }

        /// <summary>
        /// Reparse runs first so that _ExpressionMessage is known. The missing-gate check applies
        /// only to Boolean gates that parsed. The terminal walk always runs for other gates, and
        /// for Boolean gates only when their expression is valid. The limit is checked only when
        /// nothing failed earlier: with a maximum of 8, nine terminals produce
        /// TooManyTerminalsInGate2.
        /// </summary>
        private void Refresh(Gate gate)
        {
            if (_NeedsRefresh)
            {
                Reparse(gate);
                bool isbg = gate is BooleanGate;
                if (isbg && (_ExpressionMessage == null) && (gate.Expression != null))
                {
                    _Message = CheckForMissingGates(gate, gate.Expression);
                }
                if (_Message == null)
                {
                    if (!isbg || ((_ExpressionMessage == null) && (gate.Expression != null)))
                    {
                        var terminals = new GateTerminalCollection(gate, gate.Expression);
                        if (terminals.Message != null)
                        {
                            _Message = terminals.Message;
                        }
                        if ((_ExpressionMessage == null) && (_Message == null) && (terminals.Count > _MaximumTermCount))
                        {
                            _Message = ModelMessages.TooManyTerminalsInGate2(gate.Name);
                        }
                    }
                }
                _NeedsRefresh = false;
            }
        }

        /// <summary>
        /// A syntax error thrown by SyntacticAnalyzer is kept as its single message; Single throws
        /// if the exception carries any other number of messages. Non-Boolean gates leave
        /// _Expression null.
        /// </summary>
        private void Reparse(Gate gate)
        {
            if (_NeedsReparse)
            {
                if (gate is BooleanGate)
                {
                    var bs = new BooleanSyntax();
                    var lexan = new LexicalAnalyzer(_ExpressionText, bs);
                    SyntacticAnalyzer synan = null;
                    try
                    {
                        synan = new SyntacticAnalyzer(lexan.Tokens, bs);
                    }
                    catch (KaluzaException k)
                    {
                        _ExpressionMessage = k.Messages.Cast<ModelMessage>().Single();
                    }
                    if (_ExpressionMessage == null)
                    {
                        Gate.ParseExpressionText(synan, out _ExpressionMessage, out _Expression);
                    }
                }
                _NeedsReparse = false;
            }
        }
    }
}
