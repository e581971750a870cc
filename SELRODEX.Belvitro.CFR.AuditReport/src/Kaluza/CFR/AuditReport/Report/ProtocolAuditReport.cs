namespace SELRODEX.Kaluza.CFR.AuditReport.Report {
    /// <summary>
    /// The protocol audit trail report; its data and parameters come from AuditReportBase.
    /// </summary>
    internal class ProtocolAuditReport : AuditReportBase {
    }
}
