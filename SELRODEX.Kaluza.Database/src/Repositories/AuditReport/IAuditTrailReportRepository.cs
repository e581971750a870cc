namespace SELRODEX.Kaluza.Database.Repositories.AuditReport {
    using System;
    using System.Threading.Tasks;

    public interface IAuditTrailReportRepository : IDisposable
    {
        Task<AuditReportSearchResult> SearchUserManagementAuditReportAsync(UserManagementAuditReportSearchCriteria criteria);
        Task<AuditReportSearchResult> SearchProtocolAuditReportAsync(ProtocolAuditReportSearchCriteria criteria);

        // note: searchEndTimeInUtc rather than startTimeInUtc simplifies codes, because:
        //       searchEndTimeInUtc is unique for one 'time back' button clicking event
        AuditReportSearchResult SearchUserManagementAuditReportBefore(DateTime searchEndTimeInUtc, int queryCounter1Based);
        /// <summary>
        /// Each query covers one year, given by yearToQuery.
        /// </summary>
        AuditReportSearchResult SearchProtocolAuditReportBefore(DateTime searchEndTimeInUtc, int yearToQuery);
        /// <summary>
        /// Null when there are no protocol audit records.
        /// </summary>
        int? GetMinYearOfProtocolAuditReports();
    }
}
