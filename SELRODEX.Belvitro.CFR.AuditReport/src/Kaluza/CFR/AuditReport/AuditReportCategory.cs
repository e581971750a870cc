namespace SELRODEX.Kaluza.CFR.AuditReport
{
    /// <summary>
    /// Audit Report Category.
    /// </summary>
    public enum AuditReportCategory
    {
        /// <summary>
        /// Include: User Management.
        /// </summary>
        User = 0,

        /// <summary>
        /// Include: Protocol.
        /// </summary>
        Protocol = 1
    }
}
