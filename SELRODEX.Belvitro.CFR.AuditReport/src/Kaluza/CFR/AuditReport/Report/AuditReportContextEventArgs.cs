/*
 * Bundles the title, timezone text, query criteria and audit records that
 * AuditReportBase.Initialize copies onto a report.
 */
namespace SELRODEX.Kaluza.CFR.AuditReport.Report {
    using System;
    using System.Collections.Generic;
    using SELRODEX.Kaluza.CFR.AuditTrail;

    internal class AuditReportContextEventArgs : EventArgs {

        public string ReportTitle { get; set; }

        public IList<IPresentableAuditRecord> AuditRecords { get; private set; }

        public AuditReportQueryCriteria QueryCriteria { get; set; }

        public string TimezoneDescription { get; set; } 

        public AuditReportContextEventArgs(IList<IPresentableAuditRecord> records) {
            // A null list becomes an empty one, so a report fed from here never gets a null data
            // source.
            this.AuditRecords = records ?? new List<IPresentableAuditRecord>();
        }
    }
}
