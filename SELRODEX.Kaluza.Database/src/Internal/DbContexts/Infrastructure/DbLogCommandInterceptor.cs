/*
 * Looks at each EF command after it has run and appends any exception it raised to the application
 * log file. The three Executed overrides, for scalar, non-query and reader commands, pass the
 * command and the interception context's exception to LogMethod, which does nothing when there was
 * no exception. The Executing overrides only defer to the base class. Reader failures go through a
 * filter first, so that two particular SqlException messages are kept out of the log file. The
 * stopwatch and the header constants are used by the DEBUG-only helpers.
 */
using System;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Diagnostics;
using System.Text;
using SELRODEX.Kaluza.Core;
using SqlException = System.Data.SqlClient.SqlException;

namespace SELRODEX.Kaluza.Database.Internal.DbContexts.Infrastructure
{
    /// <summary>
    /// Diagnostic utility
    /// </summary>
    internal class DbLogCommandInterceptor : DbCommandInterceptor
    {
        /// <summary>
        /// There is one stopwatch per interceptor instance, and only the DEBUG helpers restart or
        /// stop it.
        /// </summary>
        private readonly Stopwatch _Stopwatch = new Stopwatch();
        private const string _DebugSqlDbLogHeader = "\r\n======= Kaluza Database =======\r\n";
        private const string _ReleaseSqlDbErrLogHeader = "\r\n*** Kaluza Database Error ***\r\n";

        /// <summary>
        /// The hook runs before the command and adds nothing; the logging happens in the matching
        /// Executed hook.
        /// </summary>
        public override void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            base.ScalarExecuting(command, interceptionContext);
        }

        public override void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            // interceptionContext.Exception is null when the command succeeded, so LogMethod
            // returns without writing anything.
            LogMethod("ScalarExecuted", command, interceptionContext.Exception);
            base.ScalarExecuted(command, interceptionContext);
        }

        public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            base.NonQueryExecuting(command, interceptionContext);
        }

        public override void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            LogMethod("NonQueryExecuted", command, interceptionContext.Exception);
            base.NonQueryExecuted(command, interceptionContext);
        }

        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            base.ReaderExecuting(command, interceptionContext);
        }

        public override void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            // This is true only for a SqlException whose message exactly equals one of the two
            // texts. Any other exception, including every exception that is not a SqlException,
            // stays loggable.
            var isExceptionDueToUsingCompactedArchivedDaatabase 
                = ((interceptionContext.Exception is SqlException) &&
                   (interceptionContext.Exception.Message == "Invalid column name 'CreatedOn'." ||
                    interceptionContext.Exception.Message == "Invalid object name 'dbo.__MigrationHistory'."));

            // A filtered exception still reaches LogMethod, but with the log flag false it is not
            // appended to the log file.
            LogMethod("ReaderExecuted", command, interceptionContext.Exception, !isExceptionDueToUsingCompactedArchivedDaatabase);
            base.ReaderExecuted(command, interceptionContext);
        }

        [Conditional("DEBUG")]
        private void ScalarExecutingInternal(System.Data.Common.DbCommand command)
        {
            _Stopwatch.Restart();
            var debugInfo = string.Format("ScalarExecuting, command: \r\n{0}, values: {1}", command, GetDbCommandParametersValues(command));
            var dbTitledInfo = _DebugSqlDbLogHeader + debugInfo;
        }
 
        /// <summary>
        /// [Conditional("DEBUG")] makes the compiler drop every call to this method from builds
        /// without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private void RestartStopwatch()
        {
            _Stopwatch.Restart();
        }

        [Conditional("DEBUG")]
        private void StopStopwatch()
        {
            _Stopwatch.Stop();
        }

        [Conditional("DEBUG")]
        private void OutputDiagnosticInfo(string methodName, DbCommand command)
        {
            var debugInfo = string.Format("{3}, time span: {0}. Command:\r\n {1}, values: {2} ", _Stopwatch.Elapsed, command.CommandText, GetDbCommandParametersValues(command), methodName);
            var dbTitledInfo = _DebugSqlDbLogHeader + debugInfo;
        }

        /// <summary>
        /// shallLogReleaseExeption defaults to true, and ReaderExecuted is the only caller that can
        /// pass false.
        /// </summary>
        private void LogMethod(string methodName, DbCommand command, Exception exception, bool shallLogReleaseExeption = true)
        {
            if (exception != null)
            {
                var debugInfo = string.Format("{3}, command:\r\n {0}, values: {1} \r\n exception:\r\n {2}", command.CommandText, GetDbCommandParametersValues(command), exception, methodName);
                var dbTitledInfo = _ReleaseSqlDbErrLogHeader + debugInfo;

                if (shallLogReleaseExeption)
                {
                    // The exception object itself, not the formatted text above, is what reaches
                    // the log file.
                    ExceptionLoggerUtilities.AppendExceptionToLogFile(exception);
                }
            }
        }

        /// <summary>
        /// Writes each parameter value as [value] followed by a comma, in collection order. For
        /// example, the values 5 and null give "[5],[],". DBNull also prints as empty brackets,
        /// because its ToString is empty.
        /// </summary>
        private string GetDbCommandParametersValues(DbCommand command)
        {
            var sb = new StringBuilder();
            foreach (DbParameter param in command.Parameters)
            {
                var value = param.Value != null ? param.Value.ToString() : string.Empty;
                sb.AppendFormat("[{0}],", value);
            }

            return sb.ToString();
        }
    }
}
