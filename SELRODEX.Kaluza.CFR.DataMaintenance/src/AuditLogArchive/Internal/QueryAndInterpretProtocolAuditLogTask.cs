/*
 * Describes the protocol-log work before export, covering both the yearly queries and their
 * interpretation. The archiver sets it once before its year loop and reports per-year percentages
 * against it. The description formats the end time with DateTimeDisplayFormat, and both
 * cancellation and exact progress are supported.
 */
using System;

using SELRODEX.Kaluza.CFR.DataMaintenance.Constants;
using SELRODEX.Kaluza.CFR.DataMaintenance.Properties;


namespace SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.Internal
{
    internal class QueryAndInterpretProtocolAuditLogTask
        : IAuditLogArchiveTask
    {
        private DateTime ArchiveEndTime { get; set; }

        public bool IsCancelSupported
        {
            get { return true; }
        }

        public bool HasExactProgress
        {
            get { return true; }
        }

        public string TaskDescription
        {
            get { return string.Format(Resources.Status_QueryProtocolAuditLog_1Arg, ArchiveEndTime.ToString(DateTimeConstants.DateTimeDisplayFormat)); }
        }

        public QueryAndInterpretProtocolAuditLogTask(DateTime archiveEndTime)
        {
            ArchiveEndTime = archiveEndTime;
        }
    }
}
