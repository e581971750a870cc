/*
 * Represents a parsed boolean combination of gates as an immutable tree. Leaves hold a gate name,
 * and inner nodes hold And, Or, Xor or Not with their operands. Nodes are built only through the
 * internal factory methods, and each factory fills the child array, operator, position and text in
 * one step. ToString renders the tree back to infix text, and equality compares two trees node by
 * node through their children.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace SELRODEX.Kaluza.Model
{
    public class BooleanGateExpression : IEquatable<BooleanGateExpression>
    {
        /// <summary>
        /// Operands in left-to-right order: empty for a leaf, one entry for Not and two for And, Or
        /// and Xor. ToString indexes them by that layout.
        /// </summary>
        private BooleanGateExpression[] _Expressions;
        private BooleanGateOperator _Operator;
        private int _Position;
        /// <summary>
        /// For a leaf this is the gate name. For an inner node it is the operator as written, and
        /// ToString reproduces it instead of a fixed symbol.
        /// </summary>
        private string _Text;

        public IEnumerable<BooleanGateExpression> Children { get { return _Expressions; } }
        public BooleanGateOperator Operator { get { return _Operator; } }
        public int Position { get { return _Position; } }

        public string Text
        {
            get
            {
                return _Text;
            }
            internal set
            {
                _Text = value;
            }
        }

        /// <summary>
        /// SequenceEqual compares child pairs through this same Equals, so the check walks both
        /// trees node by node. A null argument gives false, and so does a failed cast in the object
        /// overload.
        /// </summary>
        public bool Equals(BooleanGateExpression other)
        {
            if (other == null)
                return false;

            // Text is compared only for leaves, so expressions differing only in operator spelling
            // are treated as equal; GetHashCode ignores it, staying consistent.
            return _Expressions.SequenceEqual(other._Expressions) && _Operator == other._Operator && _Position == other._Position
                && (_Operator != BooleanGateOperator.None || _Text == other._Text);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BooleanGateExpression);
        }

        public override int GetHashCode()
        {
            // XOR makes the hash independent of child order, so And(A, B) and And(B, A) hash
            // alike. Two children with equal hashes cancel to zero. Equals still decides actual
            // equality.
            return _Expressions.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode())
                ^ _Operator.GetHashCode() ^ _Position.GetHashCode();
        }

        /// <summary>
        /// Binary operators render as left operand, operator text, right operand. Not renders its
        /// text before the operand. For example, Or with text or over leaf A and an And of B and C
        /// gives A or (B and C), with each name passed through Util.QuoteString.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            switch (_Operator)
            {
                case BooleanGateOperator.And:
                    AppendChild(sb, _Expressions[0]);
                    sb.Append(" ");
                    sb.Append(_Text);
                    sb.Append(" ");
                    AppendChild(sb, _Expressions[1]);
                    break;
                case BooleanGateOperator.Not:
                    sb.Append(_Text);
                    sb.Append(" ");
                    AppendChild(sb, _Expressions[0]);
                    break;
                case BooleanGateOperator.Or:
                    AppendChild(sb, _Expressions[0]);
                    sb.Append(" ");
                    sb.Append(_Text);
                    sb.Append(" ");
                    AppendChild(sb, _Expressions[1]);
                    break;
                case BooleanGateOperator.Xor:
                    AppendChild(sb, _Expressions[0]);
                    sb.Append(" ");
                    sb.Append(_Text);
                    sb.Append(" ");
                    AppendChild(sb, _Expressions[1]);
                    break;
                // Only leaves reach here, so the gate name is written through Util.QuoteString
                // rather than raw.
                default:
                    sb.Append(Util.QuoteString(_Text));
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Private, so every instance comes from a factory below and always has a non-null child
        /// array, which Equals, GetHashCode and ToString rely on.
        /// </summary>
        private BooleanGateExpression() { }

        internal static BooleanGateExpression And(BooleanGateExpression expr1, BooleanGateExpression expr2,
            int position, string text)
        {
            BooleanGateExpression next = new BooleanGateExpression();
            next._Expressions = new BooleanGateExpression[2];
            next._Expressions[0] = expr1;
            next._Expressions[1] = expr2;
            next._Operator = BooleanGateOperator.And;
            next._Position = position;
            next._Text = text;

            return next;
        }

        /// <summary>
        /// Wraps a non-leaf operand in parentheses so nesting survives in the flat text. Leaves are
        /// written bare because their own ToString already quotes them.
        /// </summary>
        private static void AppendChild(StringBuilder sb, BooleanGateExpression child)
        {
            bool groupMember = child.Operator != BooleanGateOperator.None;
            if (groupMember)
                sb.Append("(");
            sb.Append(child.ToString());
            if (groupMember)
                sb.Append(")");
        }

        /// <summary>
        /// Builds a leaf: an empty child array and operator None, which is what ToString and the
        /// Text check in Equals treat as a gate reference.
        /// </summary>
        internal static BooleanGateExpression Gate(string text, int position)
        {
            BooleanGateExpression next = new BooleanGateExpression();
            next._Expressions = new BooleanGateExpression[0];
            next._Operator = BooleanGateOperator.None;
            next._Position = position;
            next._Text = text;

            return next;
        }

        internal static BooleanGateExpression Not(BooleanGateExpression expression, int position,
            string text)
        {
            BooleanGateExpression next = new BooleanGateExpression();
            next._Expressions = new BooleanGateExpression[1];
            next._Expressions[0] = expression;
            next._Operator = BooleanGateOperator.Not;
            next._Position = position;
            next._Text = text;

            return next;
        }

        internal static BooleanGateExpression Or(BooleanGateExpression expr1, BooleanGateExpression expr2,
            int position, string text)
        {
            BooleanGateExpression next = new BooleanGateExpression();
            next._Expressions = new BooleanGateExpression[2];
            next._Expressions[0] = expr1;
            next._Expressions[1] = expr2;
            next._Operator = BooleanGateOperator.Or;
            next._Position = position;
            next._Text = text;

            return next;
        }

        internal static BooleanGateExpression Xor(BooleanGateExpression expr1, BooleanGateExpression expr2,
            int position, string text)
        {
            BooleanGateExpression next = new BooleanGateExpression();
            next._Expressions = new BooleanGateExpression[2];
            next._Expressions[0] = expr1;
            next._Expressions[1] = expr2;
            next._Operator = BooleanGateOperator.Xor;
            next._Position = position;
            next._Text = text;

            return next;
        }
    }
}
