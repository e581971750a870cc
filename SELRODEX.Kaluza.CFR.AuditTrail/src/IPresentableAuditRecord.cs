/*
 * Read-only view of an audit record for reports; RawAuditRecordInterpreter returns its records
 * typed as this.
 */
using SELRODEX.Kaluza.Database.Repositories.AuditTrail;
using System;

namespace SELRODEX.Kaluza.CFR.AuditTrail
{
    public interface IPresentableAuditRecord
    {
        string Username { get; }

        string UserFullName { get; }

        string OperationDescription { get; }

        DateTime LocalTimestamp { get; }

        string RecordDescription { get; }
    }
}
