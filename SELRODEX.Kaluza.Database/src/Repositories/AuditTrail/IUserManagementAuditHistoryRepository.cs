/*
 * Declares a disposable store that adds user-management audit records, either one at a time or as
 * a sequence.
 */
namespace SELRODEX.Kaluza.Database.Repositories.AuditTrail {
    using System;
    using System.Collections.Generic;

    public interface IUserManagementAuditHistoryRepository : IDisposable
    {
        void AddRecord(AuditRecordForDatabase record);
        void AddRecords(IEnumerable<AuditRecordForDatabase> records);
    }
}
