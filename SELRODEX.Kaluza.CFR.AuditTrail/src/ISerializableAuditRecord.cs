/*
 * Contract for turning an audit record into the row the repositories store.
 */
using SELRODEX.Kaluza.Database.Repositories.AuditTrail;

namespace SELRODEX.Kaluza.CFR.AuditTrail
{
    public interface ISerializableAuditRecord
    {
        AuditRecordForDatabase ToSerializedAuditRecord();
    }
}
