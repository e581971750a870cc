/*
 * Describes one step of an archive run for status display: its text, and whether it can be
 * cancelled and reports exact progress.
 */
namespace SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive
{
    public interface IAuditLogArchiveTask
    {
        bool IsCancelSupported { get; }

        bool HasExactProgress { get; }

        string TaskDescription { get; }
    }
}
