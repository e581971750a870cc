namespace SELRODEX.Kaluza.Database.Repositories.AuditTrail.Internal
{
    using System;
    using System.Collections.Generic;

    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Internal.Utils;
    using SELRODEX.Kaluza.Database.Repositories.AuditTrail.Internal.DbAccessor;
    using SELRODEX.Kaluza.Database.Repositories.Internal;

    /// <summary>
    /// Repository for User Management Audit history
    /// </summary>
    internal class UserManagementAuditHistoryRepository : RepositoryBase, IUserManagementAuditHistoryRepository
    {
        /// <summary>
        /// The _ database accessor
        /// </summary>
        private readonly UserManagementAuditHistoryDbAccessor _DbAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserManagementAuditHistoryRepository"/> class.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        public UserManagementAuditHistoryRepository(AppDbContext dbContext)
            : base(dbContext)
        {
            this._DbAccessor = new UserManagementAuditHistoryDbAccessor(dbContext);
        }

        /// <summary>
        /// Adds the user management audit history record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <exception cref="System.ArgumentNullException">record</exception>
        public void AddRecord(AuditRecordForDatabase record)
        {
            // Null is rejected outside the try block, so it is not converted into a database
            // access exception.
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }

            try
            {
                // This shares the process-wide lock with the other repositories, so inserts do not
                // interleave with other database work that uses it.
                lock (DbSyncLock.Locker)
                {
                    this._DbAccessor.AddRecord(record);
                }
            }
            catch (Exception ex)
            {
                // Errors from the accessor reach the caller only in converted form.
                throw ex.ToDatabaseAccessException();
            }
        }

        /// <summary>
        /// Adds the user management audit history records.
        /// </summary>
        /// <param name="records">The records.</param>
        /// <exception cref="System.ArgumentNullException">records</exception>
        public void AddRecords(IEnumerable<AuditRecordForDatabase> records)
        {
            // The batch, including its transaction and any rollback, runs entirely while holding
            // the shared lock.
            if (records == null)
            {
                throw new ArgumentNullException("records");
            }

            try
            {
                lock (DbSyncLock.Locker)
                {
                    this._DbAccessor.AddRecords(records);
                }
            }
            catch (Exception ex)
            {
                throw ex.ToDatabaseAccessException();
            }
        }
    }
}
