using System;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// FormulaSyntax class.
    /// </summary>
    public class FormulaSyntax : Syntax
    {
        #region ' Public properties '

        /// <summary>
        /// Gets lexical operators.
        /// </summary>
        public override string LexicalOperators
        {
            get
            {
                // Every character here always becomes its own one-character token. Because of
                // that, multi-character operators such as ">=" are not possible: they lex as ">"
                // followed by "=".
                return "&+-*/^(),><";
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
            // Anything that does not match an operator below becomes a literal, including function
            // names, numbers and quoted text. Only unterminated quotes are rejected.
            switch (token.TokenType)
            {
                case LexicalTokenType.Operator:
                    // The comma separates function arguments. Precedence 70 sits above every
                    // operator, but the analyzer pops operators for a delimiter using precedence
                    // 0, so 70 is not used there.
                    if (token.Text == ",")
                    {
                        _Node = new SyntacticNode(token, null);
                        _Precedence = 70;
                        return SyntaxClassification.Delimiter;
                    }
                    else if (token.Text == "&")
                    {
                        _Node = new SyntacticNode(token, "CONCATENATE");
                        _Precedence = 40;
                        return SyntaxClassification.BinaryOperator;
                    }
                    else if (token.Text == "+")
                    {
                        _Node = new SyntacticNode(token, "ADD");
                        _Precedence = 50;
                        return SyntaxClassification.BinaryOperator;
                    }
                    else if (token.Text == "-")
                    {
                        // Minus is binary only right after an operand or a closing parenthesis.
                        // Anywhere else it is a negation, so in "-2", "(-2" and "3*-2" the minus
                        // is unary.
                        if ((last != null) && (last == SyntaxClassification.CloseGroup || last == SyntaxClassification.Literal))
                        {
                            _Node = new SyntacticNode(token, "SUBTRACT");
                            _Precedence = 50;
                            return SyntaxClassification.BinaryOperator;
                        }

                        _Node = new SyntacticNode(token, "NEGATE");
                        _Precedence = 50;
                        return SyntaxClassification.UnaryOperator;
                    }
                    else if (token.Text == "*")
                    {
                        _Node = new SyntacticNode(token, "MULTIPLY");
                        _Precedence = 60;
                        return SyntaxClassification.BinaryOperator;
                    }
                    else if (token.Text == "/")
                    {
                        _Node = new SyntacticNode(token, "DIVIDE");
                        _Precedence = 60;
                        return SyntaxClassification.BinaryOperator;
                    }
                    else if (token.Text == "^")
                    {
                        // Exponent (65) binds tighter than * and / (60). Equal precedences pop
                        // left to right, so "2^3^2" groups as "(2^3)^2".
                        _Node = new SyntacticNode(token, "EXPONENT");
                        _Precedence = 65;
                        return SyntaxClassification.BinaryOperator;
                    }
                    else if (token.Text == "(")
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
                    else if (token.Text == ">")
                    {
                        // The comparisons share precedence 40 with "&", so "a&b>c" groups as
                        // "(a&b)>c".
                        _Node = new SyntacticNode(token, "GREATERTHAN");
                        _Precedence = 40;
                        return SyntaxClassification.BinaryOperator;
                    }
                    else if (token.Text == "<")
                    {
                        _Node = new SyntacticNode(token, "LESSTHAN");
                        _Precedence = 40;
                        return SyntaxClassification.BinaryOperator;
                    }
                break;

                case LexicalTokenType.Unterminated:
                    throw new KaluzaException(ModelMessages.UnterminatedQuote(token.Index, token.Text));

                default:
                    break;
            }

            // An unrecognised token of any type becomes a literal, so this syntax never reports
            // invalid text itself.
            _Node = new SyntacticNode(token, null);
            _Precedence = 20;
            return SyntaxClassification.Literal;
        }

        #endregion

        /// <summary>
        /// Determine if the specified character is an operator.
        /// </summary>
        /// <param name="c">The character being tested.</param>
        /// <returns><c>true</c> if the specified character is an operator; otherwise <c>false</c>.</returns>
        public override bool IsOperator(char c)
        {
            return LexicalOperators.IndexOf(c) >= 0;
        }

        /// <summary>
        /// Determine if the specified character is a quote.
        /// </summary>
        /// <param name="c">The character being tested.</param>
        /// <returns><c>true</c> if the specified character is a quote; otherwise <c>false</c>.</returns>
        public override bool IsQuote(char c)
        {
            return (LexicalQuoting && (c == '"'));
        }

        /// <summary>
        /// Determine if the specified character is white space.
        /// </summary>
        /// <param name="c">The character being tested.</param>
        /// <returns><c>true</c> if the specified character is white space; otherwise <c>false</c>.</returns>
        public override bool IsWhiteSpace(char c)
        {
            return char.IsWhiteSpace(c);
        }

        #region ' Internals '

        /// <summary>
        /// Gets or sets the node being analyzed.
        /// </summary>
        private SyntacticNode _Node;

        /// <summary>
        /// Gets or sets the precedence of the node.
        /// </summary>
        private int _Precedence;

        #endregion
    }
}
