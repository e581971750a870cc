/*
 * Audit record for a successful login. It adds no record data, so only the user, the timestamp and
 * fixed localized texts are stored and shown. The user-management base routes it to the
 * user-management repository.
 */
using SELRODEX.Kaluza.CFR.AuditTrail.Properties;
using SELRODEX.Kaluza.Database.Repositories.AuditReport;
using SELRODEX.Kaluza.Entities.UserMgnt;

namespace SELRODEX.Kaluza.CFR.AuditTrail.UserManagement.Internal
{
    internal class LoginSucceededAuditRecord : UserManagementAuditRecordBase
    {
        public LoginSucceededAuditRecord(User user)
            : base(AuditTrailOperationId.LoginSucceeded, user)
        { }

        public LoginSucceededAuditRecord(AuditRecordForReport rawDbAuditRecord)
            : base(rawDbAuditRecord)
        { }

        public override string OperationDescription { get { return Resources.Audit_UserMgt_Operation_Login; } }

        public override string RecordDescription { get { return Resources.Audit_UserMgt_Record_LoginSucceeded; } }
    }
}
