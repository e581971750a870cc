/*
 * Describes writing audit records to a CSV file; its description is formatted with the target
 * file's full path. It allows cancellation and exact progress, matching the per-record
 * cancellation checks and percentages of the archiver's export loop.
 */
using SELRODEX.Kaluza.CFR.DataMaintenance.Properties;


namespace SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.Internal
{
    internal class ExportLogsToCsvTask
        : IAuditLogArchiveTask
    {
        private string ArchiveFileFullPath { get; set; }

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
            get { return string.Format(Resources.Status_ExportAuditLogToCsv_1Arg, ArchiveFileFullPath); }
        }

        public ExportLogsToCsvTask(string archiveFileFullPath)
        {
            ArchiveFileFullPath = archiveFileFullPath;
        }
    }
}
