/*
 * Describes the step that turns raw user-management records into presentable ones, and it supports
 * cancellation and exact progress. Its description formats the archive end time with
 * DateTimeDisplayFormat into Status_QueryUserAuditLog_1Arg, the same resource that
 * QueryUserAuditLogTask uses.
 */
using System;

using SELRODEX.Kaluza.CFR.DataMaintenance.Constants;
using SELRODEX.Kaluza.CFR.DataMaintenance.Properties;


namespace SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.Internal
{
    internal class InterpretUserAuditLogTask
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
            get { return string.Format(Resources.Status_QueryUserAuditLog_1Arg, ArchiveEndTime.ToString(DateTimeConstants.DateTimeDisplayFormat)); }
        }

        public InterpretUserAuditLogTask(DateTime archiveEndTime)
        {
            ArchiveEndTime = archiveEndTime;
        }
    }
}
