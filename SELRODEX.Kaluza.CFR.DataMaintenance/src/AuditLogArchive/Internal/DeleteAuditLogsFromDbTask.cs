/*
 * Describes the database cleanup step, which offers no cancellation and no percentage progress,
 * because the archiver deletes old log records in a single call.
 */
using SELRODEX.Kaluza.CFR.DataMaintenance.Properties;


namespace SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.Internal
{
    internal class DeleteAuditLogsFromDbTask
        : IAuditLogArchiveTask
    {
        public bool IsCancelSupported
        {
            get { return false; }
        }

        public bool HasExactProgress
        {
            get { return false; }
        }

        public string TaskDescription
        {
            get { return Resources.Status_CleanupAuditLogs; }
        }
    }
}
