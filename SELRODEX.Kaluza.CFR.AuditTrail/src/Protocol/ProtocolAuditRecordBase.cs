/*
 * Fixes the category to Protocol for new protocol events so the logger routes them to the protocol
 * history repository; the report constructor passes straight through.
 */
using SELRODEX.Kaluza.Database.Repositories.AuditReport;
using SELRODEX.Kaluza.Entities.UserMgnt;

namespace SELRODEX.Kaluza.CFR.AuditTrail.Protocol
{
    public abstract class ProtocolAuditRecordBase : AuditRecordBase
    {
        protected ProtocolAuditRecordBase(AuditTrailOperationId operationId, User user)
            : base(operationId, AuditTrailCategory.Protocol, user)
        { }

        protected ProtocolAuditRecordBase(AuditRecordForReport rawDbAuditRecord)
            : base(rawDbAuditRecord)
        { }
    }
}
