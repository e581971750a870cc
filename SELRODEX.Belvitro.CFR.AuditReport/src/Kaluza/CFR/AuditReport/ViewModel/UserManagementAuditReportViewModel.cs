/*
 * Runs user-management audit-trail searches for the shared audit report view-model. The base query
 * command triggers QueryRecordsInteral, which rebuilds the cached criteria from the date range and
 * selected user. It then searches the repository with the range in UTC and the user's id, and
 * assigns the built records, which the base class then checks for an empty result.
 */
using System.Threading.Tasks;
using SELRODEX.Kaluza.CFR.AuditReport.Properties;
using SELRODEX.Kaluza.CFR.AuditReport.View;
using SELRODEX.Kaluza.CFR.AuditTrail;
using SELRODEX.Kaluza.Database.Repositories.AuditReport;

namespace SELRODEX.Kaluza.CFR.AuditReport.ViewModel
{
    /// <summary>
    /// The user management Audit Report view-model.
    /// </summary>
    public class UserManagementAuditReportViewModel : AuditReportViewModelBase
    {
        /// <summary>
        /// Gets the AuditReportTitle of User AuditReport.
        /// </summary>
        protected override string AuditReportTitle
        {
            get { return Resources.ReportTitle_UserAuditTrailReport; }
        }

        /// <summary>
        /// Gets the AuditReportCategory for User.
        /// </summary>
        public override AuditReportCategory ReportCategory
        {
            get { return AuditReportCategory.User; }
        }

        protected override async Task QueryRecordsInteral()
        {
            // Rebuilt here with the same local start, end and user fields that the base caching
            // step sets, and print/export reads this object for the report header.
            this.QueryCriteria = new Report.AuditReportQueryCriteria
            {
                StartTimestamp = this.StartedQueryTime,
                EndTimestamp = this.EndQueryTime
            };

            if (this.SelectedUser != null)
            {
                this.QueryCriteria.Username = this.SelectedUser.Username;
                this.QueryCriteria.UserFullName = this.SelectedUser.FullName;
            }

            // Only the repository search gets UTC values, while QueryCriteria above keeps local
            // times for display.
            var queryStartTimestamp = this.StartedQueryTime.ToUniversalTime();
            var queryEndTimestamp = this.EndQueryTime.ToUniversalTime();

            UserManagementAuditReportSearchCriteria searchCriteria = new UserManagementAuditReportSearchCriteria(queryStartTimestamp, queryEndTimestamp);
            if (this.SelectedUser != null)
            {
                searchCriteria.UserId = this.SelectedUser.Id;
            }
            
            AuditReportSearchResult searchResult = await this.AuditTrailReportRepository.SearchUserManagementAuditReportAsync(searchCriteria);

            // Assigning through the notifying setter refreshes the view and enables print/export
            // when the list is non-empty.
            this.AuditReportList = RawAuditRecordInterpreter.BuildFrom(searchResult.Records, worker: null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserManagementAuditReportViewModel" /> class.
        /// </summary>
        public UserManagementAuditReportViewModel(IAuditReportViewInteraction viewInteraction) : base(viewInteraction)
        {
        }
    }
}
