/*
 * Drives the audit trail end to end on a shared temporary database. Records are made by
 * AuditRecordFactory and written through AuditTrailLogger's single, bulk and data-set paths. They
 * are read back by the report repository and turned into typed records by
 * RawAuditRecordInterpreter. The constructor signs in the admin user through UserSession before
 * each test, so records without an explicit user are expected to carry admin's name and full name.
 * Searches cover a window in UTC from a minute before the first record to a minute after the last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SELRODEX.Kaluza.CFR.AuditTrail.Protocol;
using SELRODEX.Kaluza.CFR.AuditTrail.UserManagement;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.AuditReport;
using SELRODEX.Kaluza.Database.Repositories.AuditTrail;
using SELRODEX.Kaluza.CFR.UserMgnt.Tests;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace SELRODEX.Kaluza.CFR.AuditTrail.Tests
{
    public class AuditTrailTests : IClassFixture<TempDatabase>
    {
        /// <summary>
        /// Runs before every test, since each test gets a new instance; the users repository is
        /// disposed once admin is read.
        /// </summary>
        public AuditTrailTests(TempDatabase database)
        {
            using (var users = TempDatabase.Users())
            {
                UserSession.CurrentLoginUser = users.GetUserByUsername("admin");
            }
        }

        [Fact]
        public async Task EachOperationIsLoggedReadBackAndDescribed()
        {
            var start = DateTime.UtcNow.AddMinutes(-1);

            // As the login dialog logs its operations: one record at a time.
            var failed = (LoginFailedAuditRecord)AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.LoginFailed);
            // Only the failed-login record is given its user directly through LoginUser; the other
            // records are expected to take the session's user.
            failed.LoginUser = UserSession.CurrentLoginUser;
            AuditTrailLogger.AddAuditRecord(failed);
            AuditTrailLogger.AddAuditRecord(AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.LoginSucceeded));
            AuditTrailLogger.AddAuditRecord(AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.Logout));

            // As the document and data set actions log theirs.
            var create = (CreateDocumentAuditRecord)AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.CreateNewDocument);
            create.MetaData = new CreateDocumentAuditRecord.RecordMetaData(ContainerType.Composite, "new.kaluza");
            AuditTrailLogger.AddAuditRecord(create);
            var save = (SaveDocumentAuditRecord)AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.SaveDocument);
            save.MetaData = new SaveDocumentAuditRecord.RecordMetaData("saved.kaluza");
            AuditTrailLogger.AddAuditRecord(save);
            var open = (OpenDocumentAuditRecord)AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.OpenDocument);
            open.MetaData = new OpenDocumentAuditRecord.RecordMetaData("opened.kaluza");
            // OpenDocument goes through the bulk path as a one-item list, unlike the single adds
            // above.
            AuditTrailLogger.AddAuditRecordsInBulk(new List<IAuditRecord> { open });
            var lockRecord = (LockDataSetAuditRecord)AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.LockDataSet);
            lockRecord.MetaData = new LockDataSetAuditRecord.RecordMetaData("tube 1");
            var unlockRecord = (UnLockDataSetAuditRecord)AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.UnLockDataSet);
            unlockRecord.MetaData = new UnLockDataSetAuditRecord.RecordMetaData("tube 2");
            // Lock and unlock go through the data-set path; OutputAuditTrailForDataSet and then
            // ClearAuditTrailForDataSet are called, and both records are expected in the protocol
            // report afterwards.
            AuditTrailLogger.AddDataSetAuditRecordsInBulk(new List<IAuditRecord> { lockRecord, unlockRecord });
            AuditTrailLogger.OutputAuditTrailForDataSet();
            AuditTrailLogger.ClearAuditTrailForDataSet();

            var end = DateTime.UtcNow.AddMinutes(1);
            using (var report = RepositoryFactory.CreateAuditTrailReportRepository())
            {
                var criteria = new UserManagementAuditReportSearchCriteria(start, end) { UserId = UserSession.CurrentLoginUser.Id };
                // The user-management search is narrowed to admin's id; BuildFrom turns each raw
                // row into its typed record with descriptions and user names filled in.
                var users = RawAuditRecordInterpreter.BuildFrom((await report.SearchUserManagementAuditReportAsync(criteria)).Records);
                // The strings are sorted before comparing, so the report's row order does not
                // matter; each one is the operation description, a colon, then the record
                // description.
                Assert.Equal(
                    new[] { "Login: Login failed", "Login: Login succeeded", "Logout: Log out" },
                    users.Select(r => r.OperationDescription + ": " + r.RecordDescription).OrderBy(d => d));
                Assert.All(users, r => Assert.Equal("admin", r.Username));
                Assert.All(users, r => Assert.Equal("Administrator", r.UserFullName));

                var protocols = RawAuditRecordInterpreter.BuildFrom((await report.SearchProtocolAuditReportAsync(new ProtocolAuditReportSearchCriteria(start, end))).Records);
                Assert.Equal(
                    new[]
                    {
                        "Create New Document: Created a new Composite named: new.kaluza",
                        "Lock Dataset: DataSetLock: tube 1",
                        "Open Document: Open Document: opened.kaluza",
                        "Save Document: Save Document as: saved.kaluza",
                        "Unlock Dataset: Dataset UnLock: tube 2",
                    },
                    protocols.Select(r => r.OperationDescription + ": " + r.RecordDescription).OrderBy(d => d));
                // The window is converted to local time because LocalTimestamp is expected in
                // local time, not UTC.
                Assert.All(protocols, r => Assert.InRange(r.LocalTimestamp, start.ToLocalTime(), end.ToLocalTime()));
            }
        }

        [Fact]
        public async Task RowsTheInterpreterCannotReadFully()
        {
            // A null row list gives an empty result, not an exception.
            Assert.Empty(RawAuditRecordInterpreter.BuildFrom(null));

            var start = DateTime.UtcNow.AddMinutes(-1);
            using (var history = RepositoryFactory.CreateProtocolAuditHistoryRepository())
            {
                // Rows written straight to the history repository skip the factory: an
                // OpenDocument row whose data is not JSON, and a row with operation 4242 and empty
                // data under user id someone.
                history.AddRecord(new AuditRecordForDatabase(UserSession.CurrentLoginUser.Id, (int)AuditTrailOperationId.OpenDocument, "not json"));
                history.AddRecord(new AuditRecordForDatabase("someone", 4242, string.Empty));
            }

            using (var report = RepositoryFactory.CreateAuditTrailReportRepository())
            {
                // Unreadable record data still gives the row, without its details.
                var criteria = new ProtocolAuditReportSearchCriteria(start, DateTime.UtcNow.AddMinutes(1)) { UserId = UserSession.CurrentLoginUser.Id, Record = "not json" };
                // Filtering on the record text and admin's id must match exactly this one row, or
                // Single throws.
                var open = (OpenDocumentAuditRecord)RawAuditRecordInterpreter.BuildFrom((await report.SearchProtocolAuditReportAsync(criteria)).Records).Single();
                Assert.Equal("admin", open.Username);
                Assert.Null(open.MetaData);

                // An operation that the program does not know stops the interpretation.
                criteria = new ProtocolAuditReportSearchCriteria(start, DateTime.UtcNow.AddMinutes(1)) { UserId = "someone" };
                var rows = (await report.SearchProtocolAuditReportAsync(criteria)).Records;
                // The search itself returns the row; only BuildFrom throws, on the operation it
                // has no record type for.
                Assert.Throws<NotImplementedException>(() => RawAuditRecordInterpreter.BuildFrom(rows));
            }
        }
    }
}
