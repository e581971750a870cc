/*
 * Exercises the audit report view models against a temporary database shared through the class
 * fixture, with admin set as the logged-in user before each test. Records go in through the audit
 * trail logger. Queries run through QueryCmd and are awaited through the AuditReportList change
 * notice, and also through the view's empty-result callback when nothing is listed. Other checks
 * cover the time-range validation that gates the query command and the text that describes the
 * criteria.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using SELRODEX.Kaluza.CFR.AuditReport.Report;
using SELRODEX.Kaluza.CFR.AuditReport.View;
using SELRODEX.Kaluza.CFR.AuditReport.ViewModel;
using SELRODEX.Kaluza.CFR.AuditTrail;
using SELRODEX.Kaluza.CFR.AuditTrail.Protocol;
using SELRODEX.Kaluza.CFR.AuditTrail.UserManagement;
using SELRODEX.Kaluza.CFR.UserMgnt.Tests;
using SELRODEX.Kaluza.Entities.UserMgnt;
using Xunit;

namespace SELRODEX.Kaluza.CFR.AuditReport.Tests
{
    public class AuditReportTests : IClassFixture<TempDatabase>
    {
        public AuditReportTests(TempDatabase database)
        {
            using (var users = TempDatabase.Users())
            {
                UserSession.CurrentLoginUser = users.GetUserByUsername("admin");
            }
        }

        [Fact]
        public void QueriesListTheRecordsOfTheRangeUserAndFilter()
        {
            AuditTrailLogger.AddAuditRecord(AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.LoginSucceeded));
            var failed = (LoginFailedAuditRecord)AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.LoginFailed);
            // The failed login belongs to a user other than admin, so it must drop out once admin
            // is selected and come back after the criteria are cleared.
            failed.LoginUser = new User { Id = "ANOTHER" };
            AuditTrailLogger.AddAuditRecord(failed);
            foreach (string fileName in new[] { "report-a.kaluza", "report-b.kaluza" })
            {
                var open = (OpenDocumentAuditRecord)AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.OpenDocument);
                open.MetaData = new OpenDocumentAuditRecord.RecordMetaData(fileName);
                AuditTrailLogger.AddAuditRecord(open);
            }

            var view = new View();
            // The filter keeps only the report-a record of the two open-document records; printing
            // and export stay disabled until a query has listed something.
            var protocols = new ProtocolAuditReportViewModel(view) { RecordFilter = "report-a" };
            Assert.False(protocols.PrintExportCmd.CanExecute(null));
            Query(protocols, view);
            IPresentableAuditRecord record = protocols.AuditReportList.Single();
            Assert.Equal("Open Document: report-a.kaluza", record.RecordDescription);
            Assert.Equal("admin", record.Username);
            Assert.True(protocols.PrintExportCmd.CanExecute(null));

            // The report window loads the users to choose from.
            var users = new UserManagementAuditReportViewModel(view);
            Query(users, view);
            Assert.Contains(users.AuditReportList, r => r.RecordDescription == "Login failed");
            users.LoadUserList();
            users.SelectedUser = users.UsersList.Single(u => u.Username == "admin");
            Query(users, view);
            Assert.Contains(users.AuditReportList, r => r.RecordDescription == "Login succeeded" && r.UserFullName == "Administrator");
            Assert.All(users.AuditReportList, r => Assert.Equal("admin", r.Username));

            // The look-up's clear button brings back the query over all users.
            users.ClearUserCriteriaCmd.Execute(null);
            Query(users, view);
            Assert.Contains(users.AuditReportList, r => r.RecordDescription == "Login failed");
            Assert.Null(view.EmptyResultCategory);
        }

        [Fact]
        public void EmptyAndReversedRanges()
        {
            var view = new View();
            // A range in which no records were written gives an empty list, and the view is told
            // to show the empty-result message for the user category.
            var users = new UserManagementAuditReportViewModel(view) { StartedQueryTime = new DateTime(2001, 1, 1), EndQueryTime = new DateTime(2001, 12, 31) };
            Query(users, view);
            Assert.Empty(users.AuditReportList);
            Assert.Equal(AuditReportCategory.User, view.EmptyResultCategory);
            Assert.False(users.PrintExportCmd.CanExecute(null));

            // A start after the end puts the same error text in Error and under EndQueryTime, and
            // disables the query command.
            users.StartedQueryTime = new DateTime(2002, 1, 1);
            Assert.Equal("Start time should be earlier than end time.", users.Error);
            Assert.Equal(users.Error, users["EndQueryTime"]);
            Assert.False(users.QueryCmd.CanExecute(null));

            // Equal start and end pass, while a start one year and one second before the end
            // breaks the one-year limit.
            users.StartedQueryTime = users.EndQueryTime;
            Assert.True(users.QueryCmd.CanExecute(null));
            users.StartedQueryTime = users.EndQueryTime.AddYears(-1).AddSeconds(-1);
            Assert.Equal("Time range cannot exceed one year.", users.Error);
            Assert.False(users.QueryCmd.CanExecute(null));
        }

        [Fact]
        public void CriteriaAreDescribedForTheReport()
        {
            // A blank username counts as all users, and no start time is described as All.
            var criteria = new AuditReportQueryCriteria { Username = " " };
            Assert.Equal("All users", criteria.UserDescription);
            Assert.Equal("All", criteria.TimeRangeDescription);

            // Parts left unset read as Unspecified, both in the brackets after the user name and
            // at the open end of the range.
            criteria = new AuditReportQueryCriteria { Username = "admin", StartTimestamp = new DateTime(2020, 1, 2, 13, 4, 5) };
            Assert.Equal("User admin (Unspecified)", criteria.UserDescription);
            Assert.Equal("2020-01-02 13:04:05 - Unspecified", criteria.TimeRangeDescription);
        }

        /// <summary>
        /// Runs the query command as the report window's button does, and waits for its end.
        /// </summary>
        private static void Query(AuditReportViewModelBase viewModel, View view)
        {
            // AuditReportList is raised when the query's list is ready; waiting on it keeps the
            // assertions from reading the list before it is filled.
            var listed = new ManualResetEventSlim();
            PropertyChangedEventHandler handler = (sender, e) => { if (e.PropertyName == "AuditReportList") { listed.Set(); } };
            viewModel.PropertyChanged += handler;
            viewModel.QueryCmd.Execute(null);
            Assert.True(listed.Wait(TimeSpan.FromMinutes(1)));
            viewModel.PropertyChanged -= handler;
            // The empty-result message follows an empty list.
            if (!viewModel.AuditReportList.Any())
            {
                // The empty-result message can arrive after the list change, so an empty result
                // waits for it as well.
                Assert.True(view.Checked.Wait(TimeSpan.FromMinutes(1)));
            }
        }

        /// <summary>
        /// Stands for the report window of the user interface.
        /// </summary>
        private class View : IAuditReportViewInteraction
        {
            /// <summary>
            /// Never reset, so after the first empty result any later wait returns at once.
            /// </summary>
            public readonly ManualResetEventSlim Checked = new ManualResetEventSlim();

            public AuditReportCategory? EmptyResultCategory;

            public void ShowEmptyResultMessage(AuditReportCategory reportCategory)
            {
                EmptyResultCategory = reportCategory;
                Checked.Set();
            }
        }
    }
}
