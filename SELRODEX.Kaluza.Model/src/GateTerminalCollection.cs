/*
 * Walks a gate's definition, meaning its Boolean formula and its chain of input gates, and numbers
 * every non-Boolean gate reached as a terminal, in the order first visited. The same walk reports
 * the first problem it meets: a Boolean gate with no formula, a cycle, an axis with no
 * measurement, a formula name that matches no gate, or an input gate under a different data set
 * reference. Each error travels up as a MessagePair: Root keeps the innermost message, and each
 * level wraps Message with context. GateTerms uses Count and IndexOf to lay out its pattern/mask
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    internal class GateTerminalCollection
    {
        private ModelMessage _Message;
        /// <summary>
        /// Maps a terminal gate name to an index from 0 to Count-1, assigned in first-visit order,
        /// using the default string comparer.
        /// </summary>
        private Dictionary<string, int> _Terms;
        /// <summary>
        /// Names of the Boolean or input-chained gates on the current recursion path; meeting one
        /// of them again means there is a cycle.
        /// </summary>
        private HashSet<string> _Used;

        public int Count
        {
            get { return _Terms.Count; }
        }

        public ModelMessage Message
        {
            get { return _Message; }
        }

        public GateTerminalCollection(Gate gate, BooleanGateExpression expression)
        {
            _Terms = new Dictionary<string, int>();
            _Used = new HashSet<string>();
            var mp = AccumulateGate(gate, expression);
            if (mp != null)
            {
                // If the error is attached to the gate being examined, its root message is kept;
                // otherwise the wrapped message names the constituent or input gate that failed.
                _Message = (mp.Token == gate.Name) ? mp.Root : mp.Message;
            }
        }

        /// <summary>
        /// Resolves terminals in index order under ds; a name with no gate under ds yields null.
        /// </summary>
        public IEnumerable<Gate> GetGates(Protocol protocol, DataSetRef ds)
        {
            return from kv in _Terms.OrderBy(a => a.Value)
                   select protocol.Gates.Find(ds, kv.Key);
        }

        public int IndexOf(string gate)
        {
            int index = -1;
            if (!(_Terms.TryGetValue(gate, out index)))
            {
                index = -1;
            }
            return index;
        }
        
        /// <summary>
        /// A leaf node (Operator None) names a gate under ds, which is then walked in turn. An
        /// operator node walks its children and stops at the first error, wrapping it with
        /// ConstituentGateError while keeping the root.
        /// </summary>
        private MessagePair AccumulateExpression(GateList gates, DataSetRef ds, BooleanGateExpression ex)
        {
            if (ex.Operator == BooleanGateOperator.None)
            {
                var goc = gates.Find(ds, ex.Text);
                if (goc == null)
                {
                    return new MessagePair(ModelMessages.MissingGateInFormula(ex.Text), ex.Text);
                }
                MessagePair pair = AccumulateGate(goc, goc.Expression);
                if (pair != null)
                {
                    return new MessagePair(ModelMessages.ConstituentGateError(pair.Token), pair.Root, pair.Token);
                }
            }
            else
            {
                foreach (BooleanGateExpression child in ex.Children)
                {
                    var pair = AccumulateExpression(gates, ds, child);
                    if (pair != null)
                    {
                        return new MessagePair(ModelMessages.ConstituentGateError(pair.Token), pair.Root, pair.Token);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Terminals are registered before any recursion. For example, for A = B AND C, where B has
        /// input gate D, the walk numbers B=0, D=1, C=2. A gate enters _Used only if it can lead
        /// further (Boolean or has an input gate) and leaves it when its walk succeeds.
        /// </summary>
        private MessagePair AccumulateGate(Gate gate, BooleanGateExpression expression)
        {
            bool isbg = gate is BooleanGate;
            if (isbg && (expression == null))
            {
                return new MessagePair(ModelMessages.UnknownFormulaError(), gate.Name);
            }
            if (_Used.Contains(gate.Name))
            {
                return new MessagePair(ModelMessages.GateInvolvedInCycle(gate.Name), gate.Name);
            }
            if (gate.Axes.Any(a => a.Measurement == null))
            {
                return new MessagePair(ModelMessages.UndefinedParametersInGate(gate.Name), gate.Name);
            }
            if (!isbg && (_Terms != null) && (!(_Terms.ContainsKey(gate.Name))))
            {
                _Terms[gate.Name] = _Terms.Count;
            }
            if (isbg || (gate.InputGate != null))
            {
                _Used.Add(gate.Name);
            }
            if (gate.InputGate != null)
            {
                if (gate.DataSetRef != gate.InputGate.DataSetRef)
                {
                    return new MessagePair(ModelMessages.InputGateError(gate.Name, gate.InputGate.Name), gate.Name);
                }
                MessagePair pair = AccumulateGate(gate.InputGate, gate.InputGate.Expression);
                if (pair != null)
                {
                    return new MessagePair(ModelMessages.InputGateError(gate.Name, pair.Token), pair.Root, pair.Token);
                }
            }
            if (isbg)
            {
                MessagePair pair = AccumulateExpression(gate.Owner, gate.DataSetRef, expression);
                if (pair != null)
                {
                    return pair;
                }
            }
            if (isbg || (gate.InputGate != null))
            {
                _Used.Remove(gate.Name);
            }
            return null;
        }

        /// <summary>
        /// Message is the outermost message, Root the original one, and Token the name of the gate
        /// the original error refers to.
        /// </summary>
        private class MessagePair
        {
            private ModelMessage _Message;
            private ModelMessage _Root;
            private string _Token;

            public ModelMessage Message
            {
                get { return _Message; }
            }

            public ModelMessage Root
            {
                get { return _Root; }
            }

            public string Token
            {
                get { return _Token; }
            }

            public MessagePair(ModelMessage message, string token)
            {
                _Message = message;
                _Root = message;
                _Token = token;
            }

            public MessagePair(ModelMessage message, ModelMessage root, string token)
            {
                _Message = message;
                _Root = root;
                _Token = token;
            }
        }
    }
}
