/*
 * Audit record for a logout. It carries no record data: it stores only the operator the factory
 * passes from the session and shows fixed localized operation and record texts.
 */
using SELRODEX.Kaluza.CFR.AuditTrail.Properties;
using SELRODEX.Kaluza.Database.Repositories.AuditReport;
using SELRODEX.Kaluza.Entities.UserMgnt;

namespace SELRODEX.Kaluza.CFR.AuditTrail.UserManagement.Internal
{
    internal class LogoutAuditRecord : UserManagementAuditRecordBase
    {
        public LogoutAuditRecord(User user)
            : base(AuditTrailOperationId.Logout, user)
        { }

        public LogoutAuditRecord(AuditRecordForReport rawDbAuditRecord)
            : base(rawDbAuditRecord)
        { }

        public override string OperationDescription { get { return Resources.Audit_UserMgt_Operation_Logout; } }

        public override string RecordDescription { get { return Resources.Audit_UserMgt_Record_Logout; } }
    }
}
