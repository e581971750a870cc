/*
 * Holds the archive end time and target folder for a view, raising change notifications, and
 * exposes a start command that is enabled only while a folder path is entered. The end time starts
 * at the current time.
 */
using System;

using SELRODEX.Kaluza.CFR.DataMaintenance.Constants;
using SELRODEX.Kaluza.Core.Utilities;

using SELRODEX.MicroMvvm;


namespace SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.ViewModel
{
    public class AuditLogArchiveViewModel
        : ObservableObject
    {
        private DateTime _ArchiveEndTime;
        private string _ArchivePath;

        private RelayCommand _StartArchiveCmd;

        public AuditLogArchiveViewModel()
        {
            ArchiveEndTime = DateTime.Now;
        }

        public DateTime ArchiveEndTime
        {
            get { return _ArchiveEndTime; }
            set
            {
                if (_ArchiveEndTime != value)
                {
                    _ArchiveEndTime = value;
                    RaisePropertyChanged("ArchiveEndTime");
                }
            }
        }

        public string ArchivePath
        {
            get { return _ArchivePath; }
            set
            {
                // EqualOrdinal, called with true, decides equality, so a value it counts as equal
                // leaves the field unchanged and raises no notification.
                if (!_ArchivePath.EqualOrdinal(value, true))
                {
                    _ArchivePath = value;
                    RaisePropertyChanged("ArchivePath");
                }
            }
        }

        public RelayCommand StartArchiveCmd
        {
            get
            {
                // The command is created on first access and then reused, so bindings always get
                // the same instance.
                if (_StartArchiveCmd == null)
                {
                    _StartArchiveCmd = new RelayCommand(StartArchive, CanStartArchive);
                }

                return _StartArchiveCmd;
            }
        }

        /// <summary>
        /// A null or whitespace-only path keeps the command disabled.
        /// </summary>
        private bool CanStartArchive()
        {
            return !string.IsNullOrWhiteSpace(ArchivePath);
        }

        private void StartArchive()
        {
            
        }
    }
}
