/*
 * Exports audit records older than a chosen end time to two CSV files on a BackgroundWorker, then
 * removes old log records from the database. Worker_DoWork archives user-management logs, then
 * protocol logs, then deletes records, reporting 40, 80 and 100 percent total progress between
 * these phases. Each phase queries a repository, turns raw records into presentable ones with
 * RawAuditRecordInterpreter, and appends them to a file whose stream and formatter are created on
 * the first non-empty batch. Cancellation is checked between steps; the completed handler tells
 * the status updater which outcome occurred.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using SELRODEX.Kaluza.CFR.AuditTrail;
using SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.Internal;
using SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive.View;
using SELRODEX.Kaluza.CFR.DataMaintenance.Constants;
using SELRODEX.Kaluza.CFR.DataMaintenance.Properties;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Database.Maintenance;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.AuditReport;


namespace SELRODEX.Kaluza.CFR.DataMaintenance.AuditLogArchive
{
    public class AuditLogArchiver
    {
        /// <summary>
        /// Buffer size in bytes passed to File.Create for each export file.
        /// </summary>
        private const int ExportFileBufferSize = 8192;

        /// <summary>
        /// Both paths are fixed at construction, so the completion handler and DeleteExportFiles
        /// check and remove exactly the files the export wrote.
        /// </summary>
        private readonly string _UserLogArchiveFileFullPath;

        private readonly string _ProtocolLogArchiveFileFullPath;

        private DateTime ArchiveEndTime { get; set; }

        private string ArchivePath { get; set; }

        /// <summary>
        /// Created anew by each StartArchive call; the archive loops read its CancellationPending
        /// flag and report progress through it.
        /// </summary>
        private BackgroundWorker _Worker;

        private IArchiveStatusUpdater StatusUpdater { get; set; }

        public AuditLogArchiver(
            DateTime archiveEndTime,
            string archiveFullPath,
            IArchiveStatusUpdater statusUpdater
            )
        {
            ArchiveEndTime = archiveEndTime;
            ArchivePath = archiveFullPath;
            StatusUpdater = statusUpdater;

            // Names embed the archive end time and the current time in yyyyMMdd-HHmmss form, so
            // runs started at different seconds write different files even for the same end time.
            var userLogFileName = string.Format(
                    "User Login Audit Logs before {0} ({1}).csv",
                    archiveEndTime.ToString("yyyyMMdd-HHmmss"),
                    DateTime.Now.ToString("yyyyMMdd-HHmmss"));

            var protocolLogFileName = string.Format(
                    "Protocol Audit Logs before {0} ({1}).csv",
                    archiveEndTime.ToString("yyyyMMdd-HHmmss"),
                    DateTime.Now.ToString("yyyyMMdd-HHmmss"));

            _UserLogArchiveFileFullPath = Path.Combine(ArchivePath, userLogFileName);
            _ProtocolLogArchiveFileFullPath = Path.Combine(ArchivePath, protocolLogFileName);
        }

        /// <summary>
        /// Returns at once. The work runs in DoWork on a thread-pool thread, while ProgressChanged
        /// and RunWorkerCompleted are raised through the calling thread's synchronization context,
        /// if it has one.
        /// </summary>
        public void StartArchive()
        {
            _Worker = new BackgroundWorker();
            _Worker.WorkerSupportsCancellation = true;
            _Worker.WorkerReportsProgress = true;

            _Worker.DoWork += Worker_DoWork;
            _Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _Worker.ProgressChanged += Worker_ProgressChanged;

            _Worker.RunWorkerAsync();
        }

        /// <summary>
        /// Each call opens and disposes its own repository; counter is handed unchanged to the
        /// search as its second argument.
        /// </summary>
        private AuditReportSearchResult GetUserManagementLogs(int counter)
        {
            using (var repo = RepositoryFactory.CreateAuditTrailReportRepository())
            {
                return repo.SearchUserManagementAuditReportBefore(ArchiveEndTime, counter);
            }
        }

        /// <summary>
        /// Passes the year to the repository search, using a fresh repository for each call.
        /// </summary>
        private AuditReportSearchResult GetProtocolLogs(int year)
        {
            using (var repo = RepositoryFactory.CreateAuditTrailReportRepository())
            {
                return repo.SearchProtocolAuditReportBefore(ArchiveEndTime, year);
            }
        }

        /// <summary>
        /// Creates the export file and writes its preamble: the title, the end time, the local time
        /// zone's display name, and then the five column headings. stream and formatter are ref
        /// parameters so the caller keeps them for later batches and disposes the stream in its own
        /// finally block. Any failure is logged and rethrown, which ends the worker with an error.
        /// </summary>
        private void ExportQueryCriteriaAndHeadersToCsv(
            ref FileStream stream,
            ref CsvFormatter formatter,
            string csvFullPath,
            string csvHeader
            )
        {
            try
            {
                stream = File.Create(csvFullPath, AuditLogArchiver.ExportFileBufferSize);
            }
            catch (Exception ex)
            {
                ExceptionLoggerUtilities.AppendExceptionToLogFile(ex);
                throw;
            }

            try
            {
                // The encoding is constructed to emit a UTF-8 byte order mark.
                var writer = new CsvFormatter(5, new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
                formatter = writer;

                // Each text is padded with empty values so the counts come to 10, 5 and 10 values,
                // all multiples of the 5 given to the formatter, before the headings are written.
                writer.Serialize(stream, csvHeader);

                //Empty values for 9 empty rows
                for (int i = 1; i < 10; i++)
                {
                    writer.Serialize(stream, string.Empty);
                }

                writer.Serialize(stream, string.Format(Resources.Archive_TimeRange_1Arg, ArchiveEndTime));

                //Empty values for 4 empty rows
                for (var i = 1; i < 5; i++)
                {
                    writer.Serialize(stream, string.Empty);
                }

                writer.Serialize(stream, string.Format(Resources.Archive_TimezoneDesc_1Arg, TimeZoneInfo.Local.DisplayName));

                //Empty values for 9 empty rows
                for (var i = 1; i < 10; i++)
                {
                    writer.Serialize(stream, string.Empty);
                }

                writer.Serialize(stream, Resources.Archive_Column_Operation);
                writer.Serialize(stream, Resources.Archive_Column_Username);
                writer.Serialize(stream, Resources.Archive_Column_FullName);
                writer.Serialize(stream, Resources.Archive_Column_Timestamp);
                writer.Serialize(stream, Resources.Archive_Column_Record);
            }
            catch (Exception ex)
            {
                ExceptionLoggerUtilities.AppendExceptionToLogFile(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes five fields per record in heading order and checks for cancellation only after a
        /// whole record, so a row is never cut off. Progress is the share of this batch written so
        /// far: with 4 records it reports 25, 50, 75 and 100. An empty list writes and reports
        /// nothing. A break on cancellation is handled by the caller, which checks
        /// CancellationPending again.
        /// </summary>
        private void ExportAuditLogsToCsv(
            FileStream fileStream,
            CsvFormatter formatter,
            List<IPresentableAuditRecord> records,
            BackgroundWorker worker)
        {
            try
            {
                int counter = 0;

                foreach (var record in records)
                {
                    formatter.Serialize(fileStream, record.OperationDescription);
                    formatter.Serialize(fileStream, record.Username);
                    formatter.Serialize(fileStream, record.UserFullName);
                    formatter.Serialize(fileStream, record.LocalTimestamp.ToString(DateTimeConstants.DateTimeDisplayFormat));
                    formatter.Serialize(fileStream, record.RecordDescription);

                    if (worker.CancellationPending) { break; }

                    worker.ReportProgress((++counter) * 100 / records.Count);
                }
            }
            catch (Exception ex)
            {
                ExceptionLoggerUtilities.AppendExceptionToLogFile(ex);
                throw;
            }
        }

        /// <summary>
        /// Raised by the ReportProgress calls in the loops; it forwards the per-batch or per-year
        /// percentage as progress of the current task.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            StatusUpdater.ReportProgressForCurrentTask(e.ProgressPercentage);
        }

        /// <summary>
        /// Reports exactly one outcome, checked in this order: cancellation, then an exception
        /// thrown in DoWork, and otherwise completion. On completion, each archived flag comes from
        /// whether its file exists. A phase that found no records never created its file, so it is
        /// reported as not archived.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                StatusUpdater.Cancelled();
                return;
            }

            if (e.Error != null)
            {
                StatusUpdater.ErrorOccurred(e.Error);
                return;
            }

            var completedArgs = new AuditLogArchiveCompletedArgs(ArchiveEndTime);
            if (File.Exists(_UserLogArchiveFileFullPath))
            {
                completedArgs.IsUserManagementLogArchived = true;
                completedArgs.UserManagementLogArchiveFileFullPath = _UserLogArchiveFileFullPath;
            }

            if (File.Exists(_ProtocolLogArchiveFileFullPath))
            {
                completedArgs.IsProtocolLogArchived = true;
                completedArgs.ProtocolLogArchiveFileFullPath = _ProtocolLogArchiveFileFullPath;
            }

            StatusUpdater.Completed(completedArgs);
        }

        /// <summary>
        /// Phases run in a fixed order, and database records are deleted only after both exports
        /// finish without cancellation. An exception in any phase skips the remaining phases and
        /// reaches the completed handler as e.Error. The StatusUpdater calls made here run on the
        /// worker thread.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            StatusUpdater.Started();

            ArchiveForUserManagementLogs(e);

            if (e.Cancel) { return; }

            StatusUpdater.ReportTotalProgress(40);

            ArchiveForProtocolLogs(e);

            if (e.Cancel) { return; }

            StatusUpdater.ReportTotalProgress(80);

            DeleteAuditLogs();

            StatusUpdater.ReportTotalProgress(100);
        }

        /// <summary>
        /// Queries with counter 1, 2, 3 and so on until a search returns no records, interpreting
        /// each batch and appending it to the user-log file. The file is only created on the first
        /// batch, so if there are no matching records, no file is created.
        /// </summary>
        private void ArchiveForUserManagementLogs(DoWorkEventArgs e)
        {
            FileStream fileStream = null;
            CsvFormatter csvFormatter = null;

            int counter = 1; // Query count

            try
            {
                while (true)
                {
                    IAuditLogArchiveTask currentTask = new QueryUserAuditLogTask(ArchiveEndTime);
                    StatusUpdater.SetCurrentTask(currentTask);

                    AuditReportSearchResult result = GetUserManagementLogs(counter);
                    List<AuditRecordForReport> records = result.Records;
                    if (!records.Any())
                    {
                        break;
                    }

                    // Cancellation is checked between the query, interpret and export steps.
                    // Setting e.Cancel makes the finally block delete the export files and makes
                    // Worker_DoWork stop.
                    if (_Worker.CancellationPending) { e.Cancel = true; return; }

                    currentTask = new InterpretUserAuditLogTask(ArchiveEndTime);
                    StatusUpdater.SetCurrentTask(currentTask);

                    List<IPresentableAuditRecord> interpreteds = RawAuditRecordInterpreter.BuildFrom(records, _Worker);

                    if (_Worker.CancellationPending) { e.Cancel = true; return; }

                    currentTask = new ExportLogsToCsvTask(_UserLogArchiveFileFullPath);
                    StatusUpdater.SetCurrentTask(currentTask);

                    // Only the first pass creates the file and writes its preamble; later passes
                    // append to the same open stream.
                    if (counter == 1)
                    {
                        ExportQueryCriteriaAndHeadersToCsv(
                            ref fileStream,
                            ref csvFormatter,
                            _UserLogArchiveFileFullPath,
                            Resources.Archive_FileTitle_UserLogs);
                    }

                    ExportAuditLogsToCsv(fileStream, csvFormatter, interpreteds, _Worker);

                    if (_Worker.CancellationPending) { e.Cancel = true; return; }

                    ++counter;
                }
            }
            finally
            {
                // Runs on every exit. The stream is disposed first so that its file can be
                // deleted. After a cancel, both export files are removed, not just this phase's
                // file; after an exception, the file is kept.
                if (fileStream != null) { fileStream.Dispose(); }
                if (e.Cancel) { DeleteExportFiles(); }
            }
        }

        /// <summary>
        /// Walks the years from the end time's year down to the oldest year that holds protocol
        /// records, appending each non-empty year's interpreted records to the protocol file. If
        /// the repository returns no year, the method exits without creating a file.
        /// </summary>
        private void ArchiveForProtocolLogs(DoWorkEventArgs e)
        {
            FileStream fileStream = null;
            CsvFormatter csvFormatter = null;

            try
            {
                IAuditLogArchiveTask currentTask = new QueryAndInterpretProtocolAuditLogTask(ArchiveEndTime);
                StatusUpdater.SetCurrentTask(currentTask);

                int? minYear;
                using (var repo = RepositoryFactory.CreateAuditTrailReportRepository())
                {
                    minYear = repo.GetMinYearOfProtocolAuditReports();
                }
                if (!minYear.HasValue) { return; }

                int taskCounter = 1;
                // yearRange counts the searched years inclusively. For example, if the oldest year
                // is three years before the end year, yearRange is 4 and the first progress report
                // is 25 percent.
                int yearRange = ArchiveEndTime.Year - minYear.Value + 1;

                for (var queryYear = ArchiveEndTime.Year; queryYear >= minYear.Value; queryYear--)
                {
                    _Worker.ReportProgress(taskCounter * 100 / yearRange);

                    if (_Worker.CancellationPending) { e.Cancel = true; return; }

                    // Query
                    AuditReportSearchResult result = GetProtocolLogs(queryYear);

                    // An empty year is skipped without advancing taskCounter, so the preamble is
                    // written for the first year that actually has records.
                    if (!result.Records.Any()) { continue; }

                    // Interpret
                    List<IPresentableAuditRecord> interpreteds = RawAuditRecordInterpreter.BuildFrom(
                        result.Records, _Worker);

                    if (_Worker.CancellationPending) { e.Cancel = true; return; }

                    // Export
                    currentTask = new ExportLogsToCsvTask(_ProtocolLogArchiveFileFullPath);
                    StatusUpdater.SetCurrentTask(currentTask);

                    if (taskCounter == 1)
                    {
                        ExportQueryCriteriaAndHeadersToCsv(
                            ref fileStream,
                            ref csvFormatter,
                            _ProtocolLogArchiveFileFullPath,
                            Resources.Archive_FileTitle_ProtocolLogs);
                    }

                    ExportAuditLogsToCsv(fileStream, csvFormatter, interpreteds, _Worker);

                    if (_Worker.CancellationPending) { e.Cancel = true; return; }

                    ++taskCounter;
                }
            }
            finally
            {
                if (fileStream != null) { fileStream.Dispose(); }
                if (e.Cancel) { DeleteExportFiles(); }
            }
        }

        /// <summary>
        /// Runs last, after both files are written. It makes a single call with no cancellation
        /// checks, matching DeleteAuditLogsFromDbTask, which reports no cancel support.
        /// </summary>
        private void DeleteAuditLogs()
        {
            IAuditLogArchiveTask currentTask = new DeleteAuditLogsFromDbTask();
            StatusUpdater.SetCurrentTask(currentTask);

            using (var dbMaint = DataMaintenanceFactory.CreateDbMaintenance())
            {
                dbMaint.DeleteOldLogRecords(ArchiveEndTime);
            }
        }

        /// <summary>
        /// Only requests cancellation. The loops notice the request at their next
        /// CancellationPending check, and the outcome arrives through Cancelled on the status
        /// updater.
        /// </summary>
        public void Cancel()
        {
            if (_Worker.IsBusy)
            {
                _Worker.CancelAsync();              
            }
        }

        /// <summary>
        /// Deletes whichever export files exist. A failure is logged and swallowed, so a failed
        /// delete does not throw out of the finally blocks that call this.
        /// </summary>
        private void DeleteExportFiles()
        {
            try
            {
                if (File.Exists(_UserLogArchiveFileFullPath))
                {
                    File.Delete(_UserLogArchiveFileFullPath);
                }

                if (File.Exists(_ProtocolLogArchiveFileFullPath))
                {
                    File.Delete(_ProtocolLogArchiveFileFullPath);
                }
            }
            catch (Exception ex)
            {
                ExceptionLoggerUtilities.AppendExceptionToLogFile(ex);
            }
        }
    }
}
