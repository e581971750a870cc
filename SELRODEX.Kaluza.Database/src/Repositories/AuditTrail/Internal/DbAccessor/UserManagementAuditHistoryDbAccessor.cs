/*
 * Appends user management audit records to the fixed UserManagementAuditHistory table, which is
 * the same table UserManagementAuditSearchDbAccessor reads for its reports. AddRecord builds a
 * parameterized INSERT and executes it through the shared AppDbContext. No table creation SQL is
 * sent, so the table must already exist. AddRecords wraps one AddRecord call per record in a
 * single transaction, so a batch is all-or-nothing. UserManagementAuditHistoryRepository
 * serializes calls to both methods with DbSyncLock.Locker.
 */
namespace SELRODEX.Kaluza.Database.Repositories.AuditTrail.Internal.DbAccessor
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.SQLite;

    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Internal.DbSchema.DbScripts;

    /// <summary>
    /// User Management Audit History database accessor
    /// </summary>
    internal class UserManagementAuditHistoryDbAccessor
    {
        /// <summary>
        /// The _ database context
        /// </summary>
        private readonly AppDbContext _DbContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserManagementAuditHistoryDbAccessor" /> class.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        public UserManagementAuditHistoryDbAccessor(AppDbContext dbContext)
        {
            _DbContext = dbContext;
        }

        /// <summary>
        /// Adds the record.
        /// </summary>
        /// <param name="record">The record.</param>
        public void AddRecord(AuditRecordForDatabase record)
        {
            var insertSqlAndParams = BuildSqlAndParametersForInsert(record);

            var insertSql = insertSqlAndParams.Item1;

            var sqlParams = insertSqlAndParams.Item2;

            // Runs as one statement; when called directly rather than from AddRecords, this method
            // starts no transaction of its own.
            _DbContext.Database.ExecuteSqlCommand(insertSql, sqlParams);
        }

        /// <summary>
        /// Adds the records.
        /// </summary>
        /// <param name="records">The records.</param>
        public void AddRecords(IEnumerable<AuditRecordForDatabase> records)
        {
            // Every insert issued by AddRecord below goes through the same _DbContext.Database, so
            // each one joins this transaction.
            using (var txn = _DbContext.Database.BeginTransaction())
            {
                try
                {
                    foreach (var record in records)
                    {
                        this.AddRecord(record);
                    }

                    // Commit is reached only after the whole sequence has been enumerated and
                    // inserted; an empty sequence commits with nothing written.
                    txn.Commit();
                }
                catch
                {
                    // Rolls back every record already inserted in this batch, then rethrows the
                    // original exception, which the repository converts to a
                    // DatabaseAccessException.
                    txn.Rollback();

                    throw;
                }
            }
        }

        /// <summary>
        /// Builds the SQL and parameters for insert.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns> Sql</returns>
        private static Tuple<string, SQLiteParameter[]> BuildSqlAndParametersForInsert(AuditRecordForDatabase record)
        {
            string insertSql;

            // This fixed name matches the FROM table in UserManagementAuditSearchDbAccessor, so
            // changing one without the other leaves reports reading a different table than the one
            // written here.
            var tableName = "UserManagementAuditHistory";

            insertSql = string.Format(
                @"INSERT INTO [{0}]([UserId], [Operation], [UtcTimestamp], [RecordData], [OldValue], [NewValue])            VALUES(@UserId,  @Operation,  @UtcTimestamp,  @RecordData,  @OldValue,  @NewValue);", 
                tableName);

            // Values are bound by name, so each parameter name must match a placeholder in
            // insertSql. UtcTimestamp is whatever the record carries, which is DateTime.UtcNow
            // from its constructor unless it was set later.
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
