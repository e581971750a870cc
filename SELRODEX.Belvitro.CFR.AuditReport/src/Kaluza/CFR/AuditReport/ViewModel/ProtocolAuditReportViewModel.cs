/*
 * Runs protocol audit-trail searches for the shared audit report view-model. When the base query
 * command fires, CacheQueryCriteria first stores the start, end, user and record filter for the
 * report header. QueryRecordsInteral then converts the time range to UTC, adds the filter and user
 * id, awaits the repository search and publishes the built records. The base class then shows the
 * empty-result message if nothing came back.
 */
using System;
using System.Threading.Tasks;
using SELRODEX.Kaluza.CFR.AuditReport.View;
using SELRODEX.Kaluza.CFR.AuditTrail;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Database.Repositories.AuditReport;
using SELRODEX.MicroMvvm;
using SELRODEX.Kaluza.CFR.AuditReport.Properties;

namespace SELRODEX.Kaluza.CFR.AuditReport.ViewModel
{
    /// <summary>
    /// Protocol Audit Report View-model.
    /// </summary>
    public class ProtocolAuditReportViewModel : AuditReportViewModelBase
    {
        /// <summary>
        /// Gets the AuditReportTitle of Protocol AuditReport.
        /// </summary>
        protected override string AuditReportTitle
        {
            get { return Resources.ReportTitle_ProtocolAuditTrailReport; }
        }

        /// <summary>
        /// Gets the AuditReportCategory for Protocol.
        /// </summary>
        public override AuditReportCategory ReportCategory
        {
            get { return AuditReportCategory.Protocol; }
        }

        private string _RecordFilter;

        /// <summary>
        /// Gets or sets the record filter.
        /// </summary>
        public string RecordFilter
        {
            get { return _RecordFilter; }

            set
            {
                // Assigns and notifies only when the new text differs. Once a query has cached
                // criteria, the cached copy is updated too, so a later print/export carries the
                // current filter.
                if (!_RecordFilter.EqualOrdinal(value))
                {
                    _RecordFilter = value;
                    if (this.QueryCriteria != null)
                    {
                        this.QueryCriteria.RecordFilter = value;
                    }

                    this.RaisePropertyChanged("RecordFilter");
                }
            }
        }

        protected override void CacheQueryCriteria()
        {
            base.CacheQueryCriteria();
            this.QueryCriteria.RecordFilter = this.RecordFilter;
        }

        protected override async Task QueryRecordsInteral()
        {
            // Local times are converted to UTC for the search, so at UTC+2 local midnight becomes
            // 22:00 of the previous day, while QueryCriteria keeps the local values for display.
            DateTime queryStartTimestamp = this.StartedQueryTime.ToUniversalTime();
            DateTime queryEndTimestamp = this.EndQueryTime.ToUniversalTime();

            ProtocolAuditReportSearchCriteria searchCriteria = new ProtocolAuditReportSearchCriteria(queryStartTimestamp, queryEndTimestamp);
            searchCriteria.Record = this.RecordFilter;
            
            if (this.SelectedUser != null)
            {
                // The search filters by user id, while the report header uses the name cached
                // earlier.
                searchCriteria.UserId = this.SelectedUser.Id;
            }

            AuditReportSearchResult searchResult = await this.AuditTrailReportRepository.SearchProtocolAuditReportAsync(searchCriteria);

            // The setter raises a change notification, and the base QueryRecords and the
            // print/export availability then read this list.
            this.AuditReportList = RawAuditRecordInterpreter.BuildFrom(searchResult.Records, worker: null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolAuditReportViewModel"/> class.
        /// </summary>
        public ProtocolAuditReportViewModel(IAuditReportViewInteraction viewInteraction) : base(viewInteraction)
        {
        }
    }
}
