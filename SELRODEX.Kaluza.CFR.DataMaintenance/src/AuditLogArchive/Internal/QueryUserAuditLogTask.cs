/*
 * Describes a user-management log query, showing the archive end time in DateTimeDisplayFormat. It
 * supports cancellation but not exact progress, because the archiver makes one repository call per
 * query and reports no percentage during it; cancellation is checked after the call returns.
 */
using System;

using SELRODEX.Kaluza.CFR.DataMaintenance.Constants;
using SELRODEX.Kaluza.CFR.DataMaintenance.Properties;


namespace SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.Internal
{
    internal class QueryUserAuditLogTask
        : IAuditLogArchiveTask
    {
        private DateTime ArchiveEndTime { get; set; }

        public bool IsCancelSupported
        {
            get { return true; }
        }

        public bool HasExactProgress
        {
            get { return false; }
        }

        public string TaskDescription
        {
            get { return string.Format(Resources.Status_QueryUserAuditLog_1Arg, ArchiveEndTime.ToString(DateTimeConstants.DateTimeDisplayFormat)); }
        }

        public QueryUserAuditLogTask(DateTime archiveEndTime)
        {
            ArchiveEndTime = archiveEndTime;
        }
    }
}
