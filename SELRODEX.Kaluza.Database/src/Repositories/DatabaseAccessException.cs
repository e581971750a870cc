namespace SELRODEX.Kaluza.Database.Repositories
{
    using System;

    /// <summary>
    /// Class DatabaseAccessException.
    /// </summary>
    [Serializable]
    public class DatabaseAccessException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseAccessException"/> class.
        /// </summary>
        public DatabaseAccessException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseAccessException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public DatabaseAccessException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseAccessException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public DatabaseAccessException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
