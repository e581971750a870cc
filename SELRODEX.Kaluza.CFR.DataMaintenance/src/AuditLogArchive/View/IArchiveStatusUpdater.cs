/*
 * Receives archive status from AuditLogArchiver: first Started, then current tasks and their
 * progress, then one of Completed, Cancelled or ErrorOccurred. Progress values are percentages.
 */
using System;


namespace SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.View
{
    public interface IArchiveStatusUpdater
    {
        void SetCurrentTask(IAuditLogArchiveTask currentTask);

        void ReportProgressForCurrentTask(int progressPercentage);

        /// <summary>
        /// Total progress percentage
        /// </summary>
        /// <param name="progressPercentage">0-100</param>
        void ReportTotalProgress(int progressPercentage);

        void Started();

        void Completed(AuditLogArchiveCompletedArgs completedArgs);

        void Cancelled();

        void ErrorOccurred(Exception error);
    }
}
