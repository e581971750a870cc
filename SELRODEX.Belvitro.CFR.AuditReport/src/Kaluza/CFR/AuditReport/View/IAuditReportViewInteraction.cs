namespace SELRODEX.Kaluza.CFR.AuditReport.View
{
    /// <summary>
    /// Custom UI controls or static UI messages impelemted by separate forms in AuditReport class library, will be overriden from this interface.
    /// </summary>
    public interface IAuditReportViewInteraction
    {
        /// <summary>
        /// Show empty result message.
        /// </summary>
        /// <param name="reportCategory">The AuditReportCategory of new AuditReportBase child class.</param>
        void ShowEmptyResultMessage(AuditReportCategory reportCategory);
    }
}
