/*
 * Audit record for a failed login. It is created without a session user, and the caller supplies
 * the attempted user through LoginUser.
 */
using SELRODEX.Kaluza.CFR.AuditTrail.Properties;
using SELRODEX.Kaluza.Database.Repositories.AuditReport;
using SELRODEX.Kaluza.Entities.UserMgnt;

namespace SELRODEX.Kaluza.CFR.AuditTrail.UserManagement
{
    public class LoginFailedAuditRecord : UserManagementAuditRecordBase
    {
        private User _LoginUser;
        public User LoginUser
        {
            get { return _LoginUser; }
            // Setting LoginUser fills Operator but not Username or UserFullName, which stay null
            // for a record created through the factory.
            set { _LoginUser = value; this.Operator = value; /*the operator is needed by AuditRecordBase.ToSerializedAuditRecord*/ }
        }

        public LoginFailedAuditRecord()
            : base(AuditTrailOperationId.LoginFailed, null as User)
        { }

        public LoginFailedAuditRecord(AuditRecordForReport rawDbAuditRecord)
            : base(rawDbAuditRecord)
        { }

        /// <summary>
        /// Shares the login operation text with a successful login; only the record text differs.
        /// </summary>
        public override string OperationDescription { get { return Resources.Audit_UserMgt_Operation_Login; } }

        public override string RecordDescription { get { return Resources.Audit_UserMgt_Record_LoginFailed; } }
    }
}
