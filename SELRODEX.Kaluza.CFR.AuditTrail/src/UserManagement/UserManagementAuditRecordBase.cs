/*
 * Fixes the category to UserManagement for new login and logout events, so the logger sends them
 * to the user-management history repository.
 */
using SELRODEX.Kaluza.Database.Repositories.AuditReport;
using SELRODEX.Kaluza.Entities.UserMgnt;

namespace SELRODEX.Kaluza.CFR.AuditTrail.UserManagement
{
    public abstract class UserManagementAuditRecordBase: AuditRecordBase
    {
        protected UserManagementAuditRecordBase(AuditTrailOperationId operationId, User user)
            : base(operationId, AuditTrailCategory.UserManagement, user) {}

        protected UserManagementAuditRecordBase(AuditRecordForReport rawDbAuditRecord) : base(rawDbAuditRecord) {}

    }
}
