/*
 * Writes protocol audit records to a table that is chosen for each record from its UTC timestamp.
 * AddRecord asks ProtocolAuditHistoryTableDefinitions for that table's name and creation script,
 * builds a parameterized INSERT, and sends the script and the insert together as one command
 * through the shared AppDbContext. AddRecords runs AddRecord for every record inside one database
 * transaction, so a batch is stored entirely or not at all. ProtocolAuditHistoryRepository calls
 * both methods while holding DbSyncLock.Locker and wraps any failure in a DatabaseAccessException.
 */
namespace SELRODEX.Kaluza.Database.Repositories.AuditTrail.Internal.DbAccessor
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.SQLite;
    using System.Linq;

    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Internal.DbSchema.DbScripts;

    /// <summary>
    /// Protocol Audit History record database accessor
    /// </summary>
    internal class ProtocolAuditHistoryDbAccessor
    {
        /// <summary>
        /// The _ database context
        /// </summary>
        private readonly AppDbContext _DbContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolAuditHistoryDbAccessor" /> class.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        public ProtocolAuditHistoryDbAccessor(AppDbContext dbContext)
        {
            _DbContext = dbContext;
        }

        /// <summary>
        /// Adds the record.
        /// </summary>
        /// <param name="record">The record.</param>
        public void AddRecord(AuditRecordForDatabase record)
        {
            // The timestamp is read once so that the creation script, the table name and the
            // stored UtcTimestamp column value all come from the same instant.
            var timestamp = record.UtcTimestamp;

            var createTableSql = ProtocolAuditHistoryTableDefinitions.BuildCreateTableSqlScripts(timestamp);

            var tableName = ProtocolAuditHistoryTableDefinitions.GetTableName(timestamp);

            var insertSqlAndParams = BuildSqlAndParametersForInsert(record, tableName);

            var insertSql = insertSqlAndParams.Item1;

            var sqlParams = insertSqlAndParams.Item2;

            // The creation script comes first in the combined SQL, so it runs before the INSERT
            // that targets the timestamp's table, within the same ExecuteSqlCommand call.
            var finalSql = createTableSql + insertSql;

            _DbContext.Database.ExecuteSqlCommand(finalSql, sqlParams.ToArray());
        }

        /// <summary>
        /// Adds the records.
        /// </summary>
        /// <param name="records">The records.</param>
        public void AddRecords(IEnumerable<AuditRecordForDatabase> records)
        {
            // Every AddRecord call below runs on this context's Database, so each one joins this
            // transaction; the using block disposes the transaction whether or not it was
            // committed.
            using (var txn = _DbContext.Database.BeginTransaction())
            {
                try
                {
                    // The sequence is enumerated here, inside the transaction, so an exception
                    // raised while producing a record is also rolled back; an empty sequence
                    // commits with nothing written.
                    foreach (var record in records)
                    {
                        this.AddRecord(record);
                    }

                    txn.Commit();
                }
                catch (Exception)
                {
                    // A failure part-way through the batch undoes the records already inserted,
                    // and the original exception is rethrown unchanged for the repository to wrap.
                    txn.Rollback();

                    throw;
                }
            }
        }

        /// <summary>
        /// Builds the SQL and parameters for insert.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>SQL and parameters</returns>
        private static Tuple<string, SQLiteParameter[]> BuildSqlAndParametersForInsert(
            AuditRecordForDatabase record, 
            string tableName)
        {
            // Only the table name is formatted into the SQL text; every value is bound through a
            // named parameter, and OperationId is written to the Operation column.
            var insertSql = string.Format(
                @"INSERT INTO [{0}] ([UserId], [Operation], [UtcTimestamp], [RecordData], [OldValue], [NewValue])            VALUES (@UserId,  @Operation,  @UtcTimestamp,  @RecordData,  @OldValue,  @NewValue);", 
                tableName);

            // Each parameter name must match its placeholder in insertSql exactly; there are six
            // parameters, one for each inserted column.
            var entryValueParams = new[]
                                       {
                                           new SQLiteParameter("@UserId") { Value = record.UserId }, 
                                           new SQLiteParameter("@Operation")
                                               {
                                                   Value = record.OperationId
                                               },
                                           new SQLiteParameter("@UtcTimestamp")
                                               {
                                                   Value = record.UtcTimestamp
                                               },
                                           new SQLiteParameter("@RecordData")
                                               {
                                                   Value = record.RecordData
                                               },
                                           new SQLiteParameter("@OldValue")
                                               {
                                                   Value = record.OldValue
                                               }, 
                                           new SQLiteParameter("@NewValue")
                                               {
                                                   Value = record.NewValue
                                               }
                                       };

            return Tuple.Create(insertSql, entryValueParams);
        }
    }
}
