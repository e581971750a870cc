/*
 * Carries the result of a finished archive run to the status updater: the end time, which of the
 * two CSV files exist, and their paths. NothingIsArchived and ArchiveFilesList are both derived
 * from the two flags, so a path only appears when its flag is set.
 */
using System;


namespace SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive
{
    public class AuditLogArchiveCompletedArgs
        : EventArgs
    {
        public DateTime ArchiveUntilTime { get; private set; }

        public bool IsUserManagementLogArchived { get; internal set; }

        public bool IsProtocolLogArchived { get; internal set; }

        public bool NothingIsArchived
        {
            get
            {
                return !IsUserManagementLogArchived && !IsProtocolLogArchived;
            }
        }

        public string UserManagementLogArchiveFileFullPath { get; internal set; }

        public string ProtocolLogArchiveFileFullPath { get; internal set; }

        /// <summary>
        /// Joins the archived paths one per line. With both flags set it returns the
        /// user-management path, a newline, then the protocol path. With neither set it returns an
        /// empty string.
        /// </summary>
        public string ArchiveFilesList
        {
            get
            {
                var files = string.Empty;

                if (IsUserManagementLogArchived)
                {
                    files = UserManagementLogArchiveFileFullPath;
                }

                if (IsProtocolLogArchived)
                {
                    if (IsUserManagementLogArchived)
                    {
                        files += Environment.NewLine;
                    }

                    files += ProtocolLogArchiveFileFullPath;
                }

                return files;
            }
        }

        public AuditLogArchiveCompletedArgs(DateTime archiveUntilTime)
        {
            ArchiveUntilTime = archiveUntilTime;
        }
    }
}
