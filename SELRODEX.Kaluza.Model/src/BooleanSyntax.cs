using System;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// BooleanSyntax class.
    /// </summary>
    public class BooleanSyntax : Syntax
    {
        #region ' Public properties '

        /// <summary>
        /// Get lexical operators.
        /// </summary>
        public override string LexicalOperators
        {
            get
            {
                return "()";
            }
        }

        /// <summary>
        /// Gets value indicating whether the syntax supports quoted text.
        /// </summary>
        public override bool LexicalQuoting
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the syntactic node being analyzed by the syntax.
        /// </summary>
        public override SyntacticNode Node
        {
            get
            {
                return _Node;
            }
        }

        /// <summary>
        /// Gets the precedence of the syntactic node.
        /// </summary>
        public override int Precedence
        {
            get
            {
                return _Precedence;
            }
        }

        #endregion

        #region ' Syntax overrides '

        /// <summary>
        /// Classifies a lexical token.
        /// </summary>
        /// <param name="token">The lexical token being classified.</param>
        /// <param name="last">The classification of the last token.</param>
        public override SyntaxClassification Classify(LexicalToken token, SyntaxClassification? last)
        {
            // Each branch sets the node and precedence before returning, because the analyzer
            // reads them back only after this call. Precedence runs from OR (30) through XOR (40)
            // and AND (50) to NOT (60), so "a OR b AND c" groups as "a OR (b AND c)".
            switch (token.TokenType)
            {
                case LexicalTokenType.Identifier:
                    // Keywords match regardless of case, so "and", "And" and "AND" all become the
                    // same operator, and none of these words can be used as a plain operand.
                    if (string.Equals(token.Text, "NOT", StringComparison.OrdinalIgnoreCase))
                    {
                        _Node = new SyntacticNode(token, "NOT");
                        _Precedence = 60;
                        return SyntaxClassification.UnaryOperator;
                    }
                    else if (string.Equals(token.Text, "OR", StringComparison.OrdinalIgnoreCase))
                    {
                        _Node = new SyntacticNode(token, "OR");
                        _Precedence = 30;
                        return SyntaxClassification.BinaryOperator;
                    }
                    else if (string.Equals(token.Text, "XOR", StringComparison.OrdinalIgnoreCase))
                    {
                        _Node = new SyntacticNode(token, "XOR");
                        _Precedence = 40;
                        return SyntaxClassification.BinaryOperator;
                    }
                    else if (string.Equals(token.Text, "AND", StringComparison.OrdinalIgnoreCase))
                    {
                        _Node = new SyntacticNode(token, "AND");
                        _Precedence = 50;
                        return SyntaxClassification.BinaryOperator;
                    }
                    else if (token.Text.All(a => !char.IsControl(a)))
                    {
                        _Node = new SyntacticNode(token, null);
                        _Precedence = 20;
                        return SyntaxClassification.Literal;
                    }
                break;

                case LexicalTokenType.Literal:
                    // Quoted text never becomes a keyword, so "\"AND\"" in quotes is an operand
                    // rather than an operator.
                    if (token.Text.All(a => !char.IsControl(a)))
                    {
                        _Node = new SyntacticNode(token, null);
                        _Precedence = 20;
                        return SyntaxClassification.Literal;
                    }
                break;

                case LexicalTokenType.Operator:
                    // Only parentheses reach this case, since they are the only operator
                    // characters this syntax declares.
                    if (token.Text == "(")
                    {
                        _Node = new SyntacticNode(token, null);
                        _Precedence = 70;
                        return SyntaxClassification.OpenGroup;
                    }
                    else if (token.Text == ")")
                    {
                        _Node = new SyntacticNode(token, null);
                        _Precedence = 70;
                        return SyntaxClassification.CloseGroup;
                    }
                break;

                case LexicalTokenType.Unterminated:
                    // A quote that was never closed is reported with the position where it was
                    // opened.
                    throw new KaluzaException(ModelMessages.UnterminatedQuote(token.Index, token.Text));

                default:
                    break;
            }

            // Identifiers and literals that contain control characters, spaces and any other token
            // type all end here as invalid text.
            throw new KaluzaException(ModelMessages.InvalidFormulaText(token.Index, token.Text));
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether the specified character is an operator.
        /// </summary>
        /// <param name="c">The character being tested.</param>
        /// <returns><c>true</c> if the specified character is an operator; otherwise <c>false</c>.</returns>
        public override bool IsOperator(char c)
        {
            // A character is an operator only if it appears in LexicalOperators, so adding a
            // character there is enough to make the lexer split on it.
            return LexicalOperators.IndexOf(c) >= 0;
        }

        /// <summary>
        /// Gets a value indicating whether the specified character is a quote.
        /// </summary>
        /// <param name="c">The character being tested.</param>
        /// <returns><c>true</c> if the specified character is a quote; otherwise <c>false</c>.</returns>
        public override bool IsQuote(char c)
        {
            // Only the double quote starts quoted text. The lexer treats a doubled quote inside
            // the text as an escape.
            return (LexicalQuoting && (c == '"'));
        }

        /// <summary>
        /// Gets a value indicating whether the specified character is white space.
        /// </summary>
        /// <param name="c">The character being tested.</param>
        /// <returns><c>true</c> if the specified character is white space; otherwise <c>false</c>.</returns>
        public override bool IsWhiteSpace(char c)
        {
            return char.IsWhiteSpace(c);
        }

        #region ' Internals '

        /// <summary>
        /// Gets or sets the node to be analyzed.
        /// </summary>
        private SyntacticNode _Node;

        /// <summary>
        /// Gets or sets the precedence of the node.
        /// </summary>
        private int _Precedence;

        #endregion
    }
}
