/*
 * Builds SQL for audit history tables, one per year, named with a prefix plus a four-digit year.
 * The create script makes the table and its timestamp and user indexes, all with IF NOT EXISTS, so
 * running it again for the same year changes nothing. The listing query finds every table that
 * follows the naming pattern.
 */
namespace SELRODEX.Kaluza.Database.Internal.DbSchema.DbScripts
{
    internal class ProtocolAuditHistoryTableDefinitions
    {
        private const string TablePrefix = "ProtocolAuditHistory_";

        /// <summary>
        /// "0000" pads the year but does not truncate it: year 987 gives ProtocolAuditHistory_0987,
        /// while 12345 gives ProtocolAuditHistory_12345.
        /// </summary>
        public const string YearFormatString = "0000";
        /// <summary>
        /// {0} is filled with the full table name, which is reused in the primary key name and both
        /// index names so that each year's objects stay distinct.
        /// </summary>
        private const string SqlScriptsToCreateTable = @"CREATE TABLE IF NOT EXISTS [{0}] (
                    [Id] INTEGER NOT NULL
                  , [UserId] nvarchar NOT NULL
                  , [Operation] int NOT NULL
                  , [UtcTimestamp] datetime NOT NULL
                  , [RecordData] nvarchar(2147483647) NULL
                  , [OldValue] nvarchar(2147483647) NULL
                  , [NewValue] nvarchar(2147483647) NULL
                  , CONSTRAINT [sqlite_master_PK_{0}] PRIMARY KEY ([Id])
                  );
                  
                CREATE INDEX IF NOT EXISTS [IX_UtcTimestamp_{0}] ON [{0}] ([UtcTimestamp] ASC);
                CREATE INDEX IF NOT EXISTS [IX_UserId_{0}] ON [{0}] ([UserId] ASC);";

        public static string BuildCreateTableSqlScripts(System.DateTime utcDateTime)
        {
            var tableName = GetTableName(utcDateTime);
            return string.Format(SqlScriptsToCreateTable, tableName);
        }

        /// <summary>
        /// Only Year is read, and Kind is not converted, so the caller must pass a UTC value for
        /// the table to follow the UTC year.
        /// </summary>
        public static string GetTableName(System.DateTime utcDateTime)
        {
            return GetTableName(utcDateTime.Year);
        }

        public static string GetTableName(int year)
        {
            return TablePrefix + year.ToString(YearFormatString);
        }

        public static string GetSqlScriptsForSelectAllProtocolAuditHistoryTables()
        {
            // The escaped \_ matches the prefix's literal underscore, and the four _ wildcards
            // match exactly four characters, so a five-digit year's table would not be listed.
            return @"SELECT name FROM sqlite_master WHERE type='table' and name like 'ProtocolAuditHistory\_____' ESCAPE '\';";
        }
    }
}
