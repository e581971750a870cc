/*
 * Creates a blank audit record for a new event, choosing the concrete type from the operation id
 * and attaching the user currently logged in. Callers still fill in any metadata before passing
 * the record to AuditTrailLogger.
 */
using SELRODEX.Kaluza.CFR.AuditTrail.Protocol;
using SELRODEX.Kaluza.CFR.AuditTrail.UserManagement;
using SELRODEX.Kaluza.CFR.AuditTrail.UserManagement.Internal;
using SELRODEX.Kaluza.Entities.UserMgnt;

namespace SELRODEX.Kaluza.CFR.AuditTrail
{
    public static class AuditRecordFactory
    {
        public static IAuditRecord CreateAuditRecord(AuditTrailOperationId operationId)
        {
            // Read once per call; if it is null, the base constructor leaves the user name fields
            // empty.
            User user = UserSession.CurrentLoginUser;

            switch (operationId)
            {
                case AuditTrailOperationId.LoginSucceeded:
                    return new LoginSucceededAuditRecord(user);
                case AuditTrailOperationId.LoginFailed:
                    // No session user is passed for a failed login; the caller assigns LoginUser
                    // afterwards, which also sets the operator that serialization reads.
                    return new LoginFailedAuditRecord();
                case AuditTrailOperationId.Logout:
                    return new LogoutAuditRecord(user);
                case AuditTrailOperationId.CreateNewDocument:
                    return new CreateDocumentAuditRecord(user);
                case AuditTrailOperationId.SaveDocument:
                    return new SaveDocumentAuditRecord(user);
                case AuditTrailOperationId.OpenDocument:
                    return new OpenDocumentAuditRecord(user);
                case AuditTrailOperationId.LockDataSet:
                    return new LockDataSetAuditRecord(user);
                case AuditTrailOperationId.UnLockDataSet:
                    return new UnLockDataSetAuditRecord(user);
                default:
                    // Unknown and any id without a case yield null, so callers must check the
                    // result.
                    return null;
            }
        }
    }
}
