namespace SELRODEX.Kaluza.CFR.AuditReport.Report {
    /// <summary>
    /// The user management audit trail report; its data and parameters come from AuditReportBase.
    /// </summary>
    internal class UserManagementAuditReport : AuditReportBase {
    }
}
