using System;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Represents a ParameterFormulaSyntax to use when classifying LexicalTokens.
    /// </summary>
    public class ParameterFormulaSyntax : Syntax
    {
        #region -DATA MEMBERS-
        /// <summary>
        /// The current SyntacticNode to be used when classifying LexicalTokens.
        /// </summary>
        private SyntacticNode _Node;
        /// <summary>
        /// The current precendence of this syntax.
        /// </summary>
        private int _Precedence;
        #endregion
        #region -PROPERTIES-
        /// <summary>
        /// The types of the LexicalTokens that this syntax accepts.
        /// </summary>
        public override string LexicalOperators
        {
            // Characters that break tokens; the comma separates function arguments.
            get
            {
                return "+-*/(),";
            }
        }
        /// <summary>
        /// Gets a value that determines whether or not lexical quoting is being used.
        /// </summary>
        public override bool LexicalQuoting
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// The current node in this SyntaxClassification.
        /// </summary>
        public override SyntacticNode Node
        {
            get
            {
                return _Node;
            }
        }
        /// <summary>
        /// The current precedence of this syntax.
        /// </summary>
        public override int Precedence
        {
            get
            {
                return _Precedence;
            }
        }
        #endregion
        /// <summary>
        /// Classifies the specified LexicalToken and determines its classification (based upon its syntax) in the context of the previous SyntaxClassification.
        /// </summary>
        /// <param name="token">The Lexical Token to be classified.</param>
        /// <param name="last">The previous SyntaxClassification.</param>
        /// <returns>The specified LexicalToken's SyntaxClassification.</returns>
        public override SyntaxClassification Classify(LexicalToken token, SyntaxClassification? last)
        {
            switch (token.TokenType)
            {
                case LexicalTokenType.Operator:
                    {
                        // Delimiters and groups get precedence 70, multiply and divide 60, add and
                        // subtract 50, literals 20.
                        if (token.Text == ",")
                        {
                            _Node = new SyntacticNode(token);
                            _Precedence = 70;
                            return SyntaxClassification.Delimiter;
                        }                        
                        if (token.Text == "+")
                        {
                            _Node = new SyntacticNode(token, "Add");
                            _Precedence = 50;
                            return SyntaxClassification.BinaryOperator;
                        }
                        if (token.Text == "-")
                        {
                            // A minus is binary only after a literal or a closing group; otherwise
                            // it falls through and is classified as a literal, for example at the
                            // start or after an operator.
                            if (last == SyntaxClassification.CloseGroup || last == SyntaxClassification.Literal)
                            {
                                _Node = new SyntacticNode(token, "Subtract");
                                _Precedence = 50;
                                return SyntaxClassification.BinaryOperator;
                            }
                        }
                        else if (token.Text == "*")
                        {
                            _Node = new SyntacticNode(token, "Multiply");
                            _Precedence = 60;
                            return SyntaxClassification.BinaryOperator;
                        }
                        else if (token.Text == "/")
                        {
                            _Node = new SyntacticNode(token, "Divide");
                            _Precedence = 60;
                            return SyntaxClassification.BinaryOperator;
                        }
                        else if (token.Text == "(")
                        {
                            _Node = new SyntacticNode(token);
                            _Precedence = 70;
                            return SyntaxClassification.OpenGroup;
                        }
                        else if (token.Text == ")")
                        {
                            _Node = new SyntacticNode(token);
                            _Precedence = 70;
                            return SyntaxClassification.CloseGroup;
                        }
                        // Any other operator character drops through and becomes a literal.
                        break;
                    }
                case LexicalTokenType.Unterminated:
                    {
                        // An unclosed quote stops parsing with an error that gives its position.
                        throw new KaluzaException(ModelMessages.UnterminatedQuote(token.Index, token.Text));
                    }
            }
            _Node = new SyntacticNode(token);
            _Precedence = 20;
            return SyntaxClassification.Literal;
        }
        /// <summary>
        /// Determines whether or not the specified character represents an operation that using this syntax.
        /// </summary>
        /// <param name="c">The character.</param>
        /// <returns>True if the char represents an operator; otherwise, false.</returns>
        public override bool IsOperator(char c)
        {
            return this.LexicalOperators.IndexOf(c) >= 0;
        }
        /// <summary>
        /// Determines whether or not the specified character is a quote.
        /// </summary>
        /// <param name="c">The character.</param>
        /// <returns>True if the char is a quote; otherwise, false.</returns>
        public override bool IsQuote(char c)
        {
            // Only single quotes delimit literals in this syntax.
            return this.LexicalQuoting && c == '\'';
        }
        /// <summary>
        /// Determines whether or not the specified character is white-space.
        /// </summary>
        /// <param name="c">The char.</param>
        /// <returns>True if the char is white-space; otherwise, false.</returns>
        public override bool IsWhiteSpace(char c)
        {
            return char.IsWhiteSpace(c);
        }
    }
}
