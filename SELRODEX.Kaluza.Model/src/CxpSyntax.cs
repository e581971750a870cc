using System;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// CxpSyntax class.
    /// </summary>
    public class CxpSyntax : Syntax
    {
        #region ' Public properties '
        
        /// <summary>
        /// Gets lexical operators.
        /// </summary>
        public override string LexicalOperators
        {
            get
            {
                // Quoting is off, so a '"' character is simply part of an identifier. Such a token
                // then fails the region check below.
                return "!|^&()";
            }
        }

        /// <summary>
        /// Gets value indicating whether the syntax supports quoted text.
        /// </summary>
        public override bool LexicalQuoting
        {
            get
            {
                return false;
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
            switch (token.TokenType)
            {
                case LexicalTokenType.Operator:
                    // These comparisons are ordinal on single symbols, so ignoring case has no
                    // effect. The precedences mirror the word-based syntax: NOT 60, AND 50, XOR
                    // 40, OR 30.
                    if (string.Equals(token.Text, "!", StringComparison.OrdinalIgnoreCase))
                    {
                        _Node = new SyntacticNode(token, "NOT");
                        _Precedence = 60;
                        return SyntaxClassification.UnaryOperator;
                    }
                    else if (string.Equals(token.Text, "|", StringComparison.OrdinalIgnoreCase))
                    {
                        _Node = new SyntacticNode(token, "OR");
                        _Precedence = 30;
                        return SyntaxClassification.BinaryOperator;
                    }
                    else if (string.Equals(token.Text, "^", StringComparison.OrdinalIgnoreCase))
                    {
                        _Node = new SyntacticNode(token, "XOR");
                        _Precedence = 40;
                        return SyntaxClassification.BinaryOperator;
                    }
                    else if (string.Equals(token.Text, "&", StringComparison.OrdinalIgnoreCase))
                    {
                        _Node = new SyntacticNode(token, "AND");
                        _Precedence = 50;
                        return SyntaxClassification.BinaryOperator;
                    }
                    else if (string.Equals(token.Text, "(", StringComparison.OrdinalIgnoreCase))
                    {
                        _Node = new SyntacticNode(token, null);
                        _Precedence = 70;
                        return SyntaxClassification.OpenGroup;
                    }
                    else if (string.Equals(token.Text, ")", StringComparison.OrdinalIgnoreCase))
                    {
                        _Node = new SyntacticNode(token, null);
                        _Precedence = 70;
                        return SyntaxClassification.CloseGroup;
                    }
                break;
            }

            // An operand must be "R" followed by text that Invariant.TryParse accepts, such as
            // "R12". The "R" is case sensitive, so "r12" is rejected, and so is "R" on its own
            // unless the parse accepts empty text. The parsed value is discarded.
            var region = 0;
            if (token.Text.Length > 0 && token.Text[0] == 'R' && Invariant.TryParse(token.Text.Substring(1), out region))
            {
                _Node = new SyntacticNode(token, null);
                _Precedence = 20;
                return SyntaxClassification.Literal;
            }

            // Identifiers that are not regions, and any space or unterminated token that reaches
            // here, are reported as invalid text.
            throw new KaluzaException(ModelMessages.InvalidFormulaText(token.Index, token.Text));
        }

        #endregion

        /// <summary>
        /// Determines whether the specified character is an operator.
        /// </summary>
        /// <param name="c">The character being tested.</param>
        /// <returns><c>true</c> if the specified character is an operator; otherwise, <c>false</c>.</returns>
        public override bool IsOperator(char c)
        {
            return LexicalOperators.IndexOf(c) >= 0;
        }

        /// <summary>
        /// Determines whether the specified character is a quote.
        /// </summary>
        /// <param name="c">The character being tested.</param>
        /// <returns><c>true</c> if the specified character is a quote; otherwise, <c>false</c>.</returns>
        public override bool IsQuote(char c)
        {
            return (LexicalQuoting && (c == '"'));
        }

        /// <summary>
        /// Determines whether the specified character is white space.
        /// </summary>
        /// <param name="c">The character being tested.</param>
        /// <returns><c>true</c> if the specified character is white space; otherwise, <c>false</c>.</returns>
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
