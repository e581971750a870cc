namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Represents a syntax to use when classifying LexicalTokens.
    /// </summary>
    public abstract class Syntax
    {
        /// <summary>
        /// Determines whether or not the specified character represents an operator in this syntax.
        /// </summary>
        /// <param name="c">The character.</param>
        /// <returns>True if the char represents an operator; otherwise, false.</returns>
        public abstract bool IsOperator(char c);
        /// <summary>
        /// Determines whether or not the specified character is a quote.
        /// </summary>
        /// <param name="c">The character.</param>
        /// <returns>True if the char is a quote; otherwise, false.</returns>
        public abstract bool IsQuote(char c);
        /// <summary>
        /// Determines whether or not the specified character is white-space.
        /// </summary>
        /// <param name="c">The char.</param>
        /// <returns>True if the char is white-space; otherwise, false.</returns>
        public abstract bool IsWhiteSpace(char c);
        /// <summary>
        /// The operator characters that this syntax accepts.
        /// </summary>
        public abstract string LexicalOperators { get; }
        /// <summary>
        /// Gets a value that determines whether or not lexical quoting is being used.
        /// </summary>
        public abstract bool LexicalQuoting { get; }
        /// <summary>
        /// The current node of this syntax.
        /// </summary>
        public abstract SyntacticNode Node { get; }
        /// <summary>
        /// The current precedence of this syntax.
        /// </summary>
        public abstract int Precedence { get; }
        /// <summary>
        /// Classifies the specified LexicalToken in the context of the previous SyntaxClassification.
        /// </summary>
        /// <param name="token">The Lexical Token to be classified.</param>
        /// <param name="last">The previous SyntaxClassification.</param>
        /// <returns>The specified LexicalToken's SyntaxClassification.</returns>
        public abstract SyntaxClassification Classify(LexicalToken token, SyntaxClassification? last);
    }
}
