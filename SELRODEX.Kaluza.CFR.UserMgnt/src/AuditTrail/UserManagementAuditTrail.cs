using SELRODEX.Kaluza.CFR.AuditTrail;
using SELRODEX.Kaluza.CFR.AuditTrail.UserManagement;
using SELRODEX.Kaluza.Entities.UserMgnt;

namespace SELRODEX.Kaluza.CFR.UserMgnt.AuditTrail
{
    /// <summary>
    /// Entry points that build one audit record per sign-in event and pass it to
    /// AuditTrailLogger, which writes it to the user management audit history.
    /// </summary>
    public static class UserManagementAuditTrail
    {
        /// <summary>
        /// A failed attempt has no session user, so the record is given the user whose name was
        /// typed.
        /// </summary>
        public static void AddAuditTrailForFailedLogin(User user)
        {
            var record = (LoginFailedAuditRecord)AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.LoginFailed);
            record.LoginUser = user;
            AuditTrailLogger.AddAuditRecord(record);
        }

        /// <summary>
        /// Records the user that the successful login put into the session.
        /// </summary>
        public static void AddAuditTrailForSucceededLogin()
        {
            AuditTrailLogger.AddAuditRecord(AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.LoginSucceeded));
        }

        /// <summary>
        /// Must run before the session is cleared, since the record names the session user.
        /// </summary>
        public static void AddAuditTrailForLogout()
        {
            AuditTrailLogger.AddAuditRecord(AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.Logout));
        }
    }
}
