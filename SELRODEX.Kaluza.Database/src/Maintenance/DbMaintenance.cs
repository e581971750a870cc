/*
 * Takes the names of the protocol audit tables from the database, adds the user-management audit
 * table, and runs one DELETE per table in a single transaction while holding DbSyncLock.Locker, so
 * other repository calls that take that lock wait until the cleanup ends.
 */
namespace SELRODEX.Kaluza.Database.Maintenance
{
    using System;
    using System.Data.SQLite;
    using System.Linq;

    using SELRODEX.Kaluza.Database.Internal.Constants;
    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Internal.DbSchema.DbScripts;
    using SELRODEX.Kaluza.Database.Internal.Utils;
    using SELRODEX.Kaluza.Database.Repositories.Internal;

    /// <summary>
    /// Deletes the audit records that the archive has written out: the user management records
    /// and those of every year's protocol table, up to the end time, in one transaction.
    /// </summary>
    internal class DbMaintenance : RepositoryBase, IDbMaintenance
    {
        public DbMaintenance(AppDbContext dbContext)
            : base(dbContext)
        {
        }

        /// <summary>
        /// Rows stamped exactly at the end time go too; passing GetLastInstant of a day, e.g.
        /// 2020-01-05 23:59:59.9999999, removes that whole day and everything before it.
        /// </summary>
        public void DeleteOldLogRecords(DateTime deleteUp2EndTimUtc)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    var database = this.DbContext.Database;
                    var tables = database.SqlQuery<string>(
                        ProtocolAuditHistoryTableDefinitions.GetSqlScriptsForSelectAllProtocolAuditHistoryTables()).ToList();
                    tables.Add(TableNameConstants.UserManagementAuditHistoryTable);

                    // If any DELETE throws, Commit is skipped and disposing the transaction rolls
                    // it back, so no table is left half-cleaned.
                    using (var txn = database.BeginTransaction())
                    {
                        foreach (var table in tables)
                        {
                            // A table name can't be a SQL parameter, so it is formatted in and
                            // bracketed, while the end time goes in as a parameter.
                            database.ExecuteSqlCommand(
                                string.Format("DELETE FROM [{0}] WHERE [UtcTimestamp] <= @EndTime;", table),
                                new SQLiteParameter("@EndTime") { Value = deleteUp2EndTimUtc });
                        }

                        txn.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex.ToDatabaseAccessException();
            }
        }
    }
}
