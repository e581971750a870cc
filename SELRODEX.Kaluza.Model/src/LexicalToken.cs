using System;
using System.Text;
using System.Globalization;
using System.Runtime.Serialization;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// LexicalToken class.
    /// </summary>
    [DataContract]
    public sealed class LexicalToken
    {
        #region ' Public properties '

        /// <summary>
        /// Gets the column where the token starts.
        /// </summary>
        [DataMember]
        public int Column
        {
            get
            {
                return _Column;
            }
        }

        /// <summary>
        /// Gets the index where the token starts.
        /// </summary>
        [DataMember]
        public int Index
        {
            get
            {
                return _Index;
            }
        }

        /// <summary>
        /// Gets the length of the token.
        /// </summary>
        [DataMember]
        public int Length
        {
            get
            {
                return _Length;
            }
        }

        /// <summary>
        /// Gets the line where the token starts.
        /// </summary>
        [DataMember]
        public int Line
        {
            get
            {
                return _Line;
            }
        }

        /// <summary>
        /// Gets the text for the token.
        /// </summary>
        /// <value>
        /// The text for the token.
        /// </value>
        [DataMember]
        public string Text
        {
            get
            {
                // A new string is built from the buffer on every read.
                return _Text.ToString();
            }
        }

        /// <summary>
        /// Gets the type of the token.
        /// </summary>
        /// <value>
        /// The type of the token.
        /// </value>
        [DataMember]
        public LexicalTokenType TokenType
        {
            get
            {
                return _Type;
            }
        }

        #endregion

        #region ' Construction and destruction '

        /// <summary>
        /// Initializes the LexicalToken.
        /// </summary>
        /// <param name="index">The start of the token.</param>
        /// <param name="line">The line where the token is started.</param>
        /// <param name="column">The column where the token is started.</param>
        /// <param name="type">The type of the token.</param>
        public LexicalToken(int index, int line, int column, LexicalTokenType type)
        {
            // Line and column are stored as given. Only the index is shifted later, by Offset.
            _Line = line;
            _Column = column;
            _Index = index;
            _Text = new StringBuilder();
            _Type = type;
        }

        #endregion

        #region ' Public overrides '

        /// <summary>
        /// Gets a string that represents the token.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, @"{0} [{1}]", _Text, _Type.ToString());
        }

        #endregion

        #region ' Internals '

        /// <summary>
        /// Append a character onto the token string.
        /// </summary>
        /// <param name="c">The character to append.</param>
        internal void Append(char c)
        {
            _Text.Append(c);
        }

        /// <summary>
        /// Append a string onto the token string.
        /// </summary>
        /// <param name="text">The string to append.</param>
        internal void Append(string text)
        {
            _Text.Append(text);
        }

        /// <summary>
        /// Offset the token string by a character count.
        /// </summary>
        /// <param name="value">The number of characters to offset by.</param>
        internal void Offset(int value)
        {
            // The offset is added each time this is called, so the lexer must call it exactly once
            // per saved token.
            _Index += value;
        }

        /// <summary>
        /// Set the length of the token string.
        /// </summary>
        /// <param name="length">The number of characters in the string.</param>
        internal void SetLength(int length)
        {
            _Length = length;
        }

        #endregion

        #region ' Fields '

        /// <summary>
        /// Gets or sets the column where the token starts.
        /// </summary>
        private int _Column;

        /// <summary>
        /// Gets or sets the index where the token starts.
        /// </summary>
        private int _Index;

        /// <summary>
        /// Gets or sets the length of the token.
        /// </summary>
        private int _Length;

        /// <summary>
        /// Gets or sets the line where the token starts.
        /// </summary>
        private int _Line;

        /// <summary>
        /// Gets or sets the text of the token.
        /// </summary>
        private StringBuilder _Text;

        /// <summary>
        /// Gets or sets the type of the token.
        /// </summary>
        private LexicalTokenType _Type;

        #endregion
    }
}
