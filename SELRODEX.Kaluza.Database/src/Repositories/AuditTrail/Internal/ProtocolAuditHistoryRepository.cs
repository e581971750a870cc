namespace SELRODEX.Kaluza.Database.Repositories.AuditTrail.Internal
{
    using System;
    using System.Collections.Generic;

    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Internal.Utils;
    using SELRODEX.Kaluza.Database.Repositories.AuditTrail.Internal.DbAccessor;
    using SELRODEX.Kaluza.Database.Repositories.Internal;

    /// <summary>
    /// Repository for Protocol Audit history
    /// </summary>
    internal class ProtocolAuditHistoryRepository : RepositoryBase, IProtocolAuditHistoryRepository
    {
        /// <summary>
        /// The _ database accessor
        /// </summary>
        private readonly ProtocolAuditHistoryDbAccessor _DbAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolAuditHistoryRepository" /> class.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        public ProtocolAuditHistoryRepository(AppDbContext dbContext)
            : base(dbContext)
        {
            this._DbAccessor = new ProtocolAuditHistoryDbAccessor(dbContext);
        }

        /// <summary>
        /// Adds the protocol audit history record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <exception cref="System.ArgumentNullException">record</exception>
        public void AddRecord(AuditRecordForDatabase record)
        {
            // Null is rejected before the try block, so callers get ArgumentNullException instead
            // of a wrapped database exception.
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }

            try
            {
                // Every repository shares the one static lock, so database writes from different
                // repositories are serialized.
                lock (DbSyncLock.Locker)
                {
                    this._DbAccessor.AddRecord(record);
                }
            }
            catch (Exception ex)
            {
                // Any failure inside the lock, including a rolled-back batch, reaches the caller
                // as the converted exception.
                throw ex.ToDatabaseAccessException();
            }
        }

        /// <summary>
        /// Adds the protocol audit history records.
        /// </summary>
        /// <param name="records">The records.</param>
        /// <exception cref="System.ArgumentNullException">records</exception>
        public void AddRecords(IEnumerable<AuditRecordForDatabase> records)
        {
            // The null check comes before the try block, so callers get ArgumentNullException
            // directly. The whole batch runs while holding the shared lock.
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
