namespace SELRODEX.Belvitro.CFR.AuditReport.Report
{
    using SELRODEX.Belvitro.CFR.AuditReport.Constants;
    using SELRODEX.Belvitro.CFR.AuditTrail;

    /// <summary>
    /// The default type is DevExpressAuditReporting, created lazily in
    /// AuditReportViewModelBase.Reporting.
    /// </summary>
    interface IAuditReporting
    {
        void ExportPreviewForAuditReport(AuditReportCategory reportCategory, AuditReportContextEventArgs reportingContext);
    }
}
