/*
 * Selects which audit history repository a batch of records is written to.
 */
namespace SELRODEX.Kaluza.CFR.AuditTrail
{
    public enum AuditTrailCategory
    {
        UserManagement,
        Protocol,
    }
}
