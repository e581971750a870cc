namespace SELRODEX.Kaluza.Database.Internal.Utils
{
    using System;
    using System.Data.SQLite;

    using SELRODEX.Kaluza.Database.Repositories;

    /// <summary>
    /// Every failure of a repository call reaches its caller as a DatabaseAccessException, which
    /// keeps the original exception as its inner one.
    /// </summary>
    internal static class SQLiteExceptionUtils
    {
        /// <summary>
        /// The message is that of the innermost SQLite error where there is one, such as a broken
        /// constraint under EF's update exceptions, else that of the exception itself.
        /// </summary>
        public static DatabaseAccessException ToDatabaseAccessException(this Exception exception)
        {
            var databaseAccessException = exception as DatabaseAccessException;
            if (databaseAccessException != null)
            {
                return databaseAccessException;
            }

            var cause = exception;
            for (var inner = exception; inner != null; inner = inner.InnerException)
            {
                if (inner is SQLiteException)
                {
                    cause = inner;
                }
            }

            return new DatabaseAccessException(cause.Message, exception);
        }
    }
}
