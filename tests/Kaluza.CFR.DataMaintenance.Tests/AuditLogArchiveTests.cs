/*
 * Runs the audit log archiver end to end on the shared temporary database. LogLoginAndOpen writes
 * a login record and an open-document record. Run starts an AuditLogArchiver with the view model's
 * end time and folder, then blocks until the Status updater signals an end. Status is the only
 * view of the archive's progress: completion, cancellation and error each store their result and
 * set the Ended event. The first task whose description starts with Exporting calls the test's
 * hook once.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SELRODEX.Kaluza.CFR.AuditTrail;
using SELRODEX.Kaluza.CFR.AuditTrail.Protocol;
using SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive;
using SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.View;
using SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.ViewModel;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.AuditReport;
using SELRODEX.Kaluza.CFR.UserMgnt.Tests;
using SELRODEX.Kaluza.Entities.UserMgnt;
using Xunit;

namespace SELRODEX.Kaluza.CFR.DataMaintenance.Tests
{
    public class AuditLogArchiveTests : IClassFixture<TempDatabase>
    {
        /// <summary>
        /// Gives the fixture's folder, under which each archive gets a new folder of its own.
        /// </summary>
        private readonly TempDatabase _Database;

        public AuditLogArchiveTests(TempDatabase database)
        {
            _Database = database;
            using (var users = TempDatabase.Users())
            {
                UserSession.CurrentLoginUser = users.GetUserByUsername("admin");
            }
        }

        [Fact]
        public async Task LogsAreArchivedToCsvAndRemovedFromTheDatabase()
        {
            DateTime start = DateTime.UtcNow.AddMinutes(-1);
            LogLoginAndOpen("archived.kaluza");

            // As the archive window starts it: the end time and folder come from its view model.
            var viewModel = new AuditLogArchiveViewModel { ArchivePath = NewFolder() };
            // The hook does nothing, so the archive runs through; the view model's default
            // ArchiveEndTime is expected to cover the records just logged.
            Status status = Run(archiver => { }, viewModel);

            Assert.Null(status.Error);
            AuditLogArchiveCompletedArgs completed = status.CompletedArgs;
            Assert.True(completed.IsUserManagementLogArchived);
            Assert.True(completed.IsProtocolLogArchived);
            // The two files split the logs: the user-management file holds the login and admin's
            // full name but not the document name, which only the protocol file carries.
            string users = File.ReadAllText(completed.UserManagementLogArchiveFileFullPath);
            string protocols = File.ReadAllText(completed.ProtocolLogArchiveFileFullPath);
            Assert.Contains("User Login Audit Logs", users);
            Assert.Contains("Login succeeded", users);
            Assert.Contains("Administrator", users);
            Assert.DoesNotContain("archived.kaluza", users);
            Assert.Contains("Protocol Audit Logs", protocols);
            Assert.Contains("Open Document: archived.kaluza", protocols);
            Assert.Contains("Timestamp", protocols);

            // Archived rows are expected to be gone from both report searches over the same
            // window.
            using (var report = RepositoryFactory.CreateAuditTrailReportRepository())
            {
                Assert.Empty((await report.SearchUserManagementAuditReportAsync(new UserManagementAuditReportSearchCriteria(start, DateTime.UtcNow))).Records);
                Assert.Empty((await report.SearchProtocolAuditReportAsync(new ProtocolAuditReportSearchCriteria(start, DateTime.UtcNow))).Records);
            }
        }

        [Fact]
        public async Task ACancelOrAnEmptyRangeLeavesNoFileAndKeepsTheLogs()
        {
            DateTime start = DateTime.UtcNow.AddMinutes(-1);
            LogLoginAndOpen("kept.kaluza");

            string folder = NewFolder();
            // An end time long before the records just logged leaves nothing to archive, so the
            // archiver is expected to complete with NothingIsArchived and write no file.
            var viewModel = new AuditLogArchiveViewModel { ArchivePath = folder, ArchiveEndTime = new DateTime(2000, 1, 1) };
            Status status = Run(archiver => { }, viewModel);
            Assert.True(status.CompletedArgs.NothingIsArchived);
            Assert.Empty(Directory.GetFiles(folder));

            // The user cancels while the first file is written.
            viewModel.ArchiveEndTime = DateTime.Now;
            // Run makes a new Status, so the hook fires again; with the end time now covering the
            // logs, it cancels as the first export starts, Completed never comes, and no CSV is
            // left behind.
            status = Run(archiver => archiver.Cancel(), viewModel);
            Assert.True(status.IsCancelled);
            Assert.Null(status.CompletedArgs);
            Assert.Empty(Directory.GetFiles(folder));

            using (var report = RepositoryFactory.CreateAuditTrailReportRepository())
            {
                // The open-document record survives both runs; Record filters on its text.
                var criteria = new ProtocolAuditReportSearchCriteria(start, DateTime.UtcNow) { Record = "kept.kaluza" };
                Assert.Single((await report.SearchProtocolAuditReportAsync(criteria)).Records);
            }
        }

        /// <summary>
        /// Logs through the same factory and logger calls the program uses, under the session's
        /// admin user.
        /// </summary>
        private static void LogLoginAndOpen(string fileName)
        {
            AuditTrailLogger.AddAuditRecord(AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.LoginSucceeded));
            var open = (OpenDocumentAuditRecord)AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.OpenDocument);
            open.MetaData = new OpenDocumentAuditRecord.RecordMetaData(fileName);
            AuditTrailLogger.AddAuditRecord(open);
        }

        /// <summary>
        /// Each call makes a folder with a new GUID name, so one run's files do not show up in
        /// another run's folder check.
        /// </summary>
        private string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(_Database.Folder, Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Runs an archive to its end; onExport runs when the first CSV file starts.
        /// </summary>
        private static Status Run(Action<AuditLogArchiver> onExport, AuditLogArchiveViewModel viewModel)
        {
            var status = new Status();
            var archiver = new AuditLogArchiver(viewModel.ArchiveEndTime, viewModel.ArchivePath, status);
            // OnExport is set after the archiver exists, because the hook captures it, and before
            // StartArchive, so it is in place for the first task.
            status.OnExport = () => onExport(archiver);
            archiver.StartArchive();
            // Waits up to one minute for Completed, Cancelled or ErrorOccurred; the assertion
            // fails if none of them is called.
            Assert.True(status.Ended.Wait(TimeSpan.FromMinutes(1)));
            return status;
        }

        /// <summary>
        /// Stands for the archive status window of the user interface.
        /// </summary>
        private class Status : IArchiveStatusUpdater
        {
            public readonly ManualResetEventSlim Ended = new ManualResetEventSlim();

            public Action OnExport;

            public AuditLogArchiveCompletedArgs CompletedArgs;

            public bool IsCancelled;

            public Exception Error;

            /// <summary>
            /// Lets the hook fire only once per Status, even if more export tasks follow.
            /// </summary>
            private bool _Exporting;

            public void SetCurrentTask(IAuditLogArchiveTask currentTask)
            {
                // Tasks are told apart only by the start of their description text.
                if (!_Exporting && currentTask.TaskDescription.StartsWith("Exporting"))
                {
                    _Exporting = true;
                    OnExport();
                }
            }

            public void ReportProgressForCurrentTask(int progressPercentage) { }

            public void ReportTotalProgress(int progressPercentage) { }

            public void Started() { }

            public void Completed(AuditLogArchiveCompletedArgs completedArgs)
            {
                CompletedArgs = completedArgs;
                Ended.Set();
            }

            public void Cancelled()
            {
                IsCancelled = true;
                Ended.Set();
            }

            public void ErrorOccurred(Exception error)
            {
                Error = error;
                Ended.Set();
            }
        }
    }
}
