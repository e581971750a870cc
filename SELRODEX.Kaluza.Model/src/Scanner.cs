using System;
using System.Runtime.Serialization;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Scanner class.
    /// </summary>
    [DataContract]
    public sealed class Scanner
    {
        #region ' Public properties '

        /// <summary>
        /// Gets the column position of the scanner.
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
        /// Gets the current character.
        /// </summary>
        [DataMember]
        public char Current
        {
            get
            {
                // Reading this before the first MoveNext, or after input runs out, throws because
                // the value is null.
                return _Current.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current position is valid.
        /// </summary>
        public bool HasValue
        {
            get
            {
                return _Current.HasValue;
            }
        }

        /// <summary>
        /// Gets the array index of the scanner position.
        /// </summary>
        public int Index
        {
            get
            {
                return _Position;
            }
        }

        /// <summary>
        /// Gets the line number of the scanner position.
        /// </summary>
        public int Line
        {
            get
            {
                return _Line;
            }
        }

        /// <summary>
        /// Gets the next character in the string. If there is no next character, the property will return null.
        /// </summary>
        public char? Peek
        {
            get
            {
                var next = _Position + 1;
                // Peek looks ahead without moving, and returns null at the last character of the
                // input and beyond.
                if (next >= _Input.Length) return null;
                return _Input[next];
            }
        }

        #endregion

        #region ' Construction and destruction '

        /// <summary>
        /// Initializes the Scanner.
        /// </summary>
        /// <param name="value">The value to scan.</param>
        public Scanner(string value)
        {
            if (value == null) throw new ArgumentNullException("value");
            _Input = value;
            // The position starts at -1 so that the first MoveNext lands on index 0.
            _Position = -1;
        }

        #endregion

        #region ' Public methods '

        /// <summary>
        /// Move to the next character.
        /// </summary>
        /// <returns><c>true</c> if there is a next character; otherwise, <c>false</c> indicating the end of the input string.</returns>
        public bool MoveNext()
        {
            // If we have run out of characters, return that we are done.
            if (_Position >= (_Input.Length - 1))
            {
                // When the input is empty or exhausted, Current becomes null and the position
                // stays put. Index then still reports the last character.
                _Current = null;
                return false;
            }

            // Increment the line and column appropriately.
            if ((_Current != null) && (_Current.Value == '\n'))
            {
                // The line number advances on the character that follows a newline, so the "\n"
                // itself keeps its own line and column.
                _Line += 1;
                _Column = 0;
            }
            else if (_Position >= 0) _Column += 1;

            // Move to the next character.
            _Current = _Input[++_Position];
            return true;
        }

        #endregion

        #region ' Internals '

        /// <summary>
        /// Gets or sets the column position of the scanner.
        /// </summary>
        private int _Column;

        /// <summary>
        /// Gets the current character.
        /// </summary>
        private char? _Current;

        /// <summary>
        /// Gets or sets the input to be scanned.
        /// </summary>
        private string _Input;

        /// <summary>
        /// Gets or sets the line position.
        /// </summary>
        private int _Line;

        /// <summary>
        /// Gets or sets the scanner position.
        /// </summary>
        private int _Position;

        #endregion
    }
}
