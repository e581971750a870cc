/*
 * Runs the static DataBaseOperations wrapper against a new database file in the temp folder. Each
 * test calls Initialize on that file, then works through Log, Read, ReadAnsync and Excute, and
 * calls Terminate in a finally block so the database is closed even when an assertion fails. The
 * outer finally then removes the file together with any -wal and -shm files beside it. The first
 * test reopens the same file after Terminate to check that logged rows stay on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DatabaseWrapper;
using Xunit;

namespace DatabaseWrapper.Tests
{
    public class DataBaseOperationsTests
    {
        /// <summary>
        /// Turns the callback-based ReadAnsync into a blocking call: the callback stores the rows
        /// and sets the event, and the test fails if no callback arrives within ten seconds,
        /// leaving rows null.
        /// </summary>
        private static List<Row> ReadBack(string sql)
        {
            List<Row> rows = null;
            using (var done = new ManualResetEvent(false))
            {
                DataBaseOperations.ReadAnsync(sql, r => { rows = r; done.Set(); });
                Assert.True(done.WaitOne(10000));
            }
            return rows;
        }

        [Fact]
        public void LoggedRowsAreReadBackAndKeptAcrossRestarts()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            try
            {
                DataBaseOperations.Initialize(file);
                try
                {
                    // Values bind to the ? placeholders in column order; WriteTimestamp turns one
                    // second past midnight plus one more into 2000, the millisecond count the
                    // read-back check expects.
                    DataBaseOperations.Log("INSERT INTO MESSAGE(controlid, sampleid, status, timestamp, elaspedtime) VALUES(?,?,?,?,?)",
                        "C1", "S1", 1, DataBaseOperations.WriteTimestamp(new DateTime(1970, 1, 1, 0, 0, 2)), 5L);
                    // The null detail checks that a missing value reads back as either null or
                    // DBNull.
                    DataBaseOperations.Log("INSERT INTO ERROR(controlid, description, detail, message, timestamp, sampleid) VALUES(?,?,?,?,?,?)",
                        "C1", "timeout", null, "no ack", 0L, "S1");

                    List<Row> rows = ReadBack("SELECT controlid, sampleid, status, timestamp, elaspedtime FROM MESSAGE");
                    Assert.Single(rows);
                    Assert.Equal("C1", rows[0][0]);
                    Assert.Equal("S1", rows[0][1]);
                    // Convert.ToInt64 accepts whichever integer type the reader hands back for the
                    // column.
                    Assert.Equal(1L, Convert.ToInt64(rows[0][2]));
                    Assert.Equal(2000L, Convert.ToInt64(rows[0][3]));

                    rows = ReadBack("SELECT description, detail FROM ERROR WHERE controlid = 'C1'");
                    Assert.Equal("timeout", rows[0][0]);
                    Assert.True(rows[0][1] == null || rows[0][1] is DBNull);

                    // Register after Initialize must throw exactly Exception; Assert.Throws does
                    // not accept a subclass.
                    Assert.Throws<Exception>(() => DataBaseOperations.Register("late", "1", (db, v) => { }));
                }
                finally
                {
                    DataBaseOperations.Terminate();
                }

                // Reopening the same file shows the MESSAGE row outlived Terminate, while Excute's
                // DELETE leaves ERROR empty.
                DataBaseOperations.Initialize(file);
                try
                {
                    DataBaseOperations.Excute("DELETE FROM ERROR");
                    Assert.Single(ReadBack("SELECT id FROM MESSAGE"));
                    Assert.Empty(ReadBack("SELECT id FROM ERROR"));
                }
                finally
                {
                    DataBaseOperations.Terminate();
                }
            }
            finally
            {
                // Each file is deleted only if it exists, since the side files may never have been
                // made.
                foreach (string f in new[] { file, file + "-wal", file + "-shm" })
                    if (File.Exists(f)) File.Delete(f);
            }
        }

        [Fact]
        public void QueriesReadNonAsciiTextAndEmptyBlobsAndReportStepErrors()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            try
            {
                DataBaseOperations.Initialize(file);
                try
                {
                    // The non-ASCII text must come back unchanged; the empty blob x'' only has to
                    // be read without error.
                    List<Row> rows = DataBaseOperations.Read("SELECT 'Grüße', x''");
                    Assert.Equal("Grüße", rows[0][0]);
                    // abs() of the smallest integer fails with an overflow while the query steps.
                    Assert.ThrowsAny<Exception>(() => DataBaseOperations.Read("SELECT abs(-9223372036854775807 - 1)"));
                }
                finally
                {
                    DataBaseOperations.Terminate();
                }
            }
            finally
            {
                foreach (string f in new[] { file, file + "-wal", file + "-shm" })
                    if (File.Exists(f)) File.Delete(f);
            }
        }

        [Fact]
        public void TimestampsBeforeTheEpochAreClampedToZero()
        {
            // One second past the epoch gives 1000; any earlier time gives 0 instead of a negative
            // count.
            Assert.Equal(1000L, DataBaseOperations.WriteTimestamp(new DateTime(1970, 1, 1, 0, 0, 1)));
            Assert.Equal(0L, DataBaseOperations.WriteTimestamp(new DateTime(1969, 12, 31)));
        }
    }
}
