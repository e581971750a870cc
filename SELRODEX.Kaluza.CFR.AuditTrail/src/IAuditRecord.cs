/*
 * Joins the serialization and presentation contracts with the operation id and category that the
 * logger uses to route a record.
 */
using SELRODEX.Kaluza.Database.Repositories.AuditTrail;

namespace SELRODEX.Kaluza.CFR.AuditTrail
{
    public interface IAuditRecord : ISerializableAuditRecord, IPresentableAuditRecord
    {
        AuditTrailOperationId OperationId { get; }

        AuditTrailCategory AuditCategory { get; }
    }
}
