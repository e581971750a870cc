using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// LexicalAnalyzer class.
    /// </summary>
    [DataContract]
    public sealed class LexicalAnalyzer
    {
        #region ' Public properties

        /// <summary>
        /// Gets the output tokens.
        /// </summary>
        public IEnumerable<LexicalToken> Tokens
        {
            get
            {
                return _Tokens;
            }
        }

        #endregion

        #region ' Construction and Destruction '

        /// <summary>
        /// Initializes the LexicalAnalyzer.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="syntax">The syntax to use for processing.</param>
        /// <param name="offset">The offset to associate with the input string.</param>
        public LexicalAnalyzer(string input, Syntax syntax, int offset = 0)
        {
            // Process the input parameters.
            if (input == null) throw new ArgumentNullException("input");
            // The offset is added to every saved token index, so positions in errors can point
            // into a larger text that contains this input.
            _Offset = offset;

            // Initialize the state machine.
            _Tokens = new List<LexicalToken>();
            _Scanner = new Scanner(input);
            _State = Start;
            _Syntax = syntax;

            // Process the characters.
            while (_State != null)
            {
                // The scanner moves before each state runs, so every state sees one new character,
                // or the end of input, per iteration.
                _Scanner.MoveNext();
                _State();
            }
        }

        #endregion

        #region ' Private properties '

        /// <summary>
        /// Gets a value indicating whether we are at the end of the string.
        /// </summary>
        private bool IsEnd
        {
            get
            {
                return (_Scanner.HasValue == false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the position has an operator character.
        /// </summary>
        private bool IsOperatorChar
        {
            get
            {
                return _Scanner.HasValue && _Syntax.IsOperator(_Scanner.Current);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the position has a quote character.
        /// </summary>
        private bool IsQuoteChar
        {
            get
            {
                return _Scanner.HasValue && _Syntax.IsQuote(_Scanner.Current);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the position has whitespace character.
        /// </summary>
        private bool IsWhiteSpaceChar
        {
            get
            {
                return _Scanner.HasValue && _Syntax.IsWhiteSpace(_Scanner.Current);
            }
        }

        #endregion

        #region ' Private methods '

        /// <summary>
        /// Advance to a new type.
        /// </summary>
        /// <param name="type">The type to advance into.</param>
        /// <param name="next">The next state to run.</param>
        private void Advance(LexicalTokenType type, Action next)
        {
            // Save the old token.
            if (_Current != null) SaveToken(_Current, _Scanner.Index - _Current.Index);

            // Create a new token.
            _Current = new LexicalToken(_Scanner.Index, _Scanner.Line, _Scanner.Column, type);

            // Append the current character and advance to the next state.
            Append(next);
        }

        /// <summary>
        /// Advance to the end of the analysis.
        /// </summary>
        private void AdvanceEnd()
        {
            // Save the old token, do not create a new one.
            if (_Current != null) SaveToken(_Current, _Scanner.Index - _Current.Index);

            // Advance the state machine such that we process no more input.
            _State = null;
        }

        /// <summary>
        /// Advance to an operator.
        /// </summary>
        private void AdvanceOperator()
        {
            // Save the old token.
            if (_Current != null) SaveToken(_Current, _Scanner.Index - _Current.Index);

            // Create a new operator token.
            _Current = new LexicalToken(_Scanner.Index, _Scanner.Line, _Scanner.Column, LexicalTokenType.Operator);

            // Append the current character and advance to the starting state. We need to do this because the single opertor
            // character should stand on its own, regardless of what is located before or after it.
            Append(Start);

            // Save the new token, overriding it's length.
            SaveToken(_Current, _Scanner.Index - _Current.Index + 1);
            // Clearing the token stops the next Advance from saving this operator a second time.
            _Current = null;
        }

        /// <summary>
        /// Advance to a string literal.
        /// </summary>
        private void AdvanceQuote()
        {
            // Save the old token.
            if (_Current != null) SaveToken(_Current, _Scanner.Index - _Current.Index);

            // Create a new unterminated literal token.
            _Current = new LexicalToken(_Scanner.Index, _Scanner.Line, _Scanner.Column, LexicalTokenType.Unterminated);

            // Advance to the quote state.
            _State = Quote;
        }

        /// <summary>
        /// Append a character to the current token.
        /// </summary>
        /// <param name="next">The state to run next.</param>
        private void Append(Action next)
        {
            _Current.Append(_Scanner.Current);
            _State = next;
        }

        /// <summary>
        /// Process the current character as appropriate for an identifier.
        /// </summary>
        private void Identifier()
        {
            if (IsOperatorChar) AdvanceOperator();
            else if (IsQuoteChar) AdvanceQuote();
            else if (IsWhiteSpaceChar) Advance(LexicalTokenType.Space, Space);
            else if (IsEnd) AdvanceEnd();
            else Append(Identifier);
        }

        /// <summary>
        /// Process the current character as appropriate for a quote.
        /// </summary>
        private void Quote()
        {
            if (IsQuoteChar)
            {
                // Look at the next character to test for a doubled quote.
                var next = _Scanner.Peek;

                // If another quote has been used, stay in this state and ignore it.
                if ((next != null) && _Syntax.IsQuote(next.Value))
                {
                    // A doubled quote consumes both characters and keeps one, so the text "a""b"
                    // inside quotes yields a"b.
                    _Scanner.MoveNext();
                    Append(Quote);
                }

                // Terminate the literal by using the first quote as the type.
                else
                {
                    // Terminate the token.
                    var newToken = new LexicalToken(_Current.Index, _Current.Line, _Current.Column, LexicalTokenType.Literal);
                    newToken.Append(_Current.Text);
                    // The length covers both quotes and the text between them, while the text
                    // itself excludes the quotes.
                    SaveToken(newToken, _Scanner.Index - newToken.Index + 1);
                    _Current = null;
                    _State = Start;
                }
            }
            else if (IsEnd) AdvanceEnd();
            else Append(Quote);
        }

        /// <summary>
        /// Save the token to the list of tokens handling any details.
        /// </summary>
        /// <param name="token">The token to save.</param>
        /// <param name="length">The length of the token string.</param>
        private void SaveToken(LexicalToken token, int length)
        {
            // Offset the token.
            token.Offset(_Offset);
            token.SetLength(length);

            // Add the token.
            _Tokens.Add(token);

            // Disallow too many tokens.
            if (_Tokens.Count > 1000) throw new KaluzaException(ModelMessages.FormulaTooComplex());
        }

        /// <summary>
        /// Process the current character as appropriate as for a white space sequence.
        /// </summary>
        private void Space()
        {
            if (IsOperatorChar) AdvanceOperator();
            else if (IsQuoteChar) AdvanceQuote();
            else if (IsWhiteSpaceChar) Append(Space);
            else if (IsEnd) AdvanceEnd();
            else Advance(LexicalTokenType.Identifier, Identifier);
        }

        /// <summary>
        /// Process the current character as appropriate for the start of a new token.
        /// </summary>
        private void Start()
        {
            if (IsOperatorChar) AdvanceOperator();
            else if (IsQuoteChar) AdvanceQuote();
            else if (IsWhiteSpaceChar) Advance(LexicalTokenType.Space, Space);
            else if (IsEnd) AdvanceEnd();
            else Advance(LexicalTokenType.Identifier, Identifier);
        }

        #endregion

        #region ' Internals '

        /// <summary>
        /// Gets or sets the current token being processed.
        /// </summary>
        private LexicalToken _Current;

        /// <summary>
        /// Gets or sets the offset of the input string.
        /// </summary>
        private readonly int _Offset;

        /// <summary>
        /// Gets or sets the scanner investigating the input text.
        /// </summary>
        private readonly Scanner _Scanner;

        /// <summary>
        /// Gets or sets the state of the analysis.
        /// </summary>
        private Action _State;

        /// <summary>
        /// Gets or sets the syntax of the analysis.
        /// </summary>
        private readonly Syntax _Syntax;

        /// <summary>
        /// Gets or sets the tokens produced by lexical analysis.
        /// </summary>
        private readonly List<LexicalToken> _Tokens;

        #endregion

    }
}
