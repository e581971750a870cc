/*
 * Declares the export-preview call that the view-model's print/export command makes with a
 * category and report context.
 */
namespace SELRODEX.Kaluza.CFR.AuditReport.Report
{
    using SELRODEX.Kaluza.CFR.AuditReport.Constants;
    using SELRODEX.Kaluza.CFR.AuditTrail;

    interface IAuditReporting
    {
        void ExportPreviewForAuditReport(AuditReportCategory reportCategory, AuditReportContextEventArgs reportingContext);
    }
}
