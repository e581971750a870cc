/*
 * Writes audit records through the history repositories and searches them back through the
 * audit-trail report repository, once for each program mode. User-management records are filtered
 * by time window, user and operation, and they come back with the user's name joined in. Protocol
 * records are written with one back-dated timestamp and searched by user, by document text and by
 * year. The last test checks that search criteria reject an end before the start or a range longer
 * than a year.
 */
namespace SELRODEX.Kaluza.Database.Tests
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Database.Repositories;
    using SELRODEX.Kaluza.Database.Repositories.AuditReport;
    using SELRODEX.Kaluza.Database.Repositories.AuditTrail;

    using Xunit;

    public class AuditTrailTests
    {
        [Theory]
        [InlineData(KaluzaModes.Analysis)]
        [InlineData(KaluzaModes.Clinical)]
        public async Task UserManagementRecordsAreSearchedBackByTimeUserAndOperation(KaluzaModes mode)
        {
            TemporaryDatabases.Use(mode);
            string adminId;
            using (var users = RepositoryFactory.CreateUserRepository())
            {
                // The built-in admin's id is used so the records can be joined to a known user
                // row.
                adminId = users.GetUserByUsername("admin").Id;
            }

            // The window opens a minute back so records stamped when they are added fall inside
            // it.
            var start = DateTime.UtcNow.AddMinutes(-1);
            using (var history = RepositoryFactory.CreateUserManagementAuditHistoryRepository())
            {
                // Admin gets operations 11 and 12 and the id "OTHER" gets operation 11, so
                // filtering by user and filtering by operation each select a different pair.
                history.AddRecords(new[]
                {
                    new AuditRecordForDatabase(adminId, 11, "login") { NewValue = "in" },
                    new AuditRecordForDatabase(adminId, 12, "logout"),
                    new AuditRecordForDatabase("OTHER", 11, "login of another"),
                });
            }

            using (var report = RepositoryFactory.CreateAuditTrailReportRepository())
            {
                var criteria = new UserManagementAuditReportSearchCriteria(start, DateTime.UtcNow.AddMinutes(1)) { UserId = adminId };
                var records = (await report.SearchUserManagementAuditReportAsync(criteria)).Records;
                // Filtering by user returns admin's two records, login before logout.
                Assert.Equal(new[] { "login", "logout" }, records.Select(r => r.RecordData));
                // UserName and UserFullName come from the user table; the record itself stores
                // only the id.
                Assert.Equal("admin", records[0].UserName);
                Assert.Equal("Administrator", records[0].UserFullName);
                Assert.Equal(11, records[0].OperationId);
                Assert.Equal("in", records[0].NewValue);

                criteria = new UserManagementAuditReportSearchCriteria(start, DateTime.UtcNow.AddMinutes(1)) { OperationId = 11 };
                records = (await report.SearchUserManagementAuditReportAsync(criteria)).Records;
                Assert.Equal(new[] { "login", "login of another" }, records.Select(r => r.RecordData));
                // "OTHER" has no user row, so its record is still returned but its name is null.
                Assert.Null(records[1].UserName);

                // A window from two days to one day before the start holds none of these records.
                criteria = new UserManagementAuditReportSearchCriteria(start.AddDays(-2), start.AddDays(-1));
                Assert.Empty((await report.SearchUserManagementAuditReportAsync(criteria)).Records);
            }
        }

        [Theory]
        [InlineData(KaluzaModes.Analysis)]
        [InlineData(KaluzaModes.Clinical)]
        public async Task ProtocolRecordsGoToTheTableOfTheirYearAndAreSearchedAcrossYears(KaluzaModes mode)
        {
            TemporaryDatabases.Use(mode);
            var now = DateTime.UtcNow;
            // Almost a year back: the search from a minute before this to a minute after now spans
            // a year minus a day plus two minutes, inside the one-year limit.
            var lastYear = now.AddYears(-1).AddDays(1);
            var userId = "P" + mode;
            using (var history = RepositoryFactory.CreateProtocolAuditHistoryRepository())
            {
                history.AddRecords(new[]
                {
                    new AuditRecordForDatabase(userId, 1, "{\"Document\":\"old.kaluza\"}") { UtcTimestamp = lastYear },
                    new AuditRecordForDatabase(userId, 2, "{\"Document\":\"new.kaluza\"}"),
                });
                // A record from another user for the same document is added on its own through
                // AddRecord.
                history.AddRecord(new AuditRecordForDatabase("P-other", 2, "{\"Document\":\"new.kaluza\"}"));
            }

            using (var report = RepositoryFactory.CreateAuditTrailReportRepository())
            {
                // The earliest year with protocol records is expected to be the year of the
                // back-dated record.
                Assert.Equal(lastYear.Year, report.GetMinYearOfProtocolAuditReports());

                var criteria = new ProtocolAuditReportSearchCriteria(lastYear.AddMinutes(-1), now.AddMinutes(1)) { UserId = userId };
                var records = (await report.SearchProtocolAuditReportAsync(criteria)).Records;
                // Both of this user's records are returned, the back-dated one and the current
                // one, with operations 1 and 2 in that order.
                Assert.Equal(new[] { 1, 2 }, records.Select(r => r.OperationId));

                // The upper-case "NEW" still matches "new.kaluza" in the stored text, so both
                // users' records for the new document come back.
                criteria = new ProtocolAuditReportSearchCriteria(lastYear.AddMinutes(-1), now.AddMinutes(1)) { Record = "NEW.kaluza" };
                records = (await report.SearchProtocolAuditReportAsync(criteria)).Records;
                // The ids are sorted ordinally so the check does not depend on the order the
                // results come in.
                Assert.Equal(new[] { "P-other", userId }, records.Select(r => r.UserId).OrderBy(id => id, StringComparer.Ordinal));

                // When asked with the back-dated record's year, this search returns the
                // operation-1 record and none of the operation-2 records, although those are also
                // earlier than the end time.
                var before = report.SearchProtocolAuditReportBefore(now.AddMinutes(1), lastYear.Year).Records;
                Assert.Contains(before, r => r.UserId == userId && r.OperationId == 1);
                Assert.DoesNotContain(before, r => r.OperationId == 2);
            }
        }

        [Fact]
        public void SearchRangesMustBeInOrderAndAtMostOneYear()
        {
            // From a leap day, AddYears(1) lands on the last day of February of the next year, and
            // that is the latest end time accepted.
            var start = new DateTime(2020, 2, 29, 0, 0, 0, DateTimeKind.Utc);
            // An end time one second before the start is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ProtocolAuditReportSearchCriteria(start, start.AddSeconds(-1)));
            // The first of March a year later is one day past start.AddYears(1), so it is out of
            // range.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ProtocolAuditReportSearchCriteria(start, new DateTime(2021, 3, 1, 0, 0, 0, DateTimeKind.Utc)));
            Assert.Throws<ArgumentOutOfRangeException>(() => new UserManagementAuditReportSearchCriteria(start, start.AddYears(1).AddDays(1)));
            // An end exactly one year after the start is accepted and kept unchanged as
            // UtcEndTime.
            Assert.Equal(start.AddYears(1), new UserManagementAuditReportSearchCriteria(start, start.AddYears(1)).UtcEndTime);
        }
    }
}
