/*
 * Declares a disposable store that adds protocol audit records, either one at a time or as a
 * sequence.
 */
namespace SELRODEX.Kaluza.Database.Repositories.AuditTrail {
    using System;
    using System.Collections.Generic;

    public interface IProtocolAuditHistoryRepository : IDisposable
    {
        void AddRecord(AuditRecordForDatabase record);
        void AddRecords(IEnumerable<AuditRecordForDatabase> records);
    }
}
