/*
 * Runs the activity and exception loggers against a SQLite log created in a temporary folder, then
 * opens that database file to check what was written. Nested activities record their parent and
 * root, a failing activity keeps its exception message and rethrows, actions attach to the
 * activity around them, and warnings reach the errors table. Read blocks on the asynchronous
 * query's callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DatabaseWrapper;
using SELRODEX.Kaluza.Core;
using Xunit;

// The loggers are process-wide; the database test switches them on for every later test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kaluza.Core.Tests
{
    public class ActivityLogTests
    {
        private static List<Row> Read(string sql)
        {
            List<Row> rows = null;
            using (var done = new ManualResetEvent(false))
            {
                // The callback hands over the rows and releases the wait; a query that never calls
                // back fails the test after ten seconds.
                DataBaseOperations.ReadAnsync(sql, r => { rows = r; done.Set(); });
                Assert.True(done.WaitOne(10000));
            }
            return rows;
        }

        [Fact]
        public void ActivitiesActionsAndErrorsAreLoggedToTheDatabase()
        {
            ExceptionLogTests.ListAVideoController();
            ExceptionLoggerUtilities.RegisterLogger();
            Activity.RegisterLogger();
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder; // the log folder is "." under a test host
            try { SQLiteLogger.Initialize(); } finally { Environment.CurrentDirectory = previous; }
            // A second registration of the activity logger is refused.
            Assert.Throws<InvalidOperationException>(() => Activity.RegisterLogger());

            Activity.WithActivity("Outer", () =>
                Activity.WithActivity("Inner", () => Activity.LogAction("AddAction", "Add 1", true)));
            Assert.Throws<InvalidOperationException>(() =>
                Activity.WithActivity("Failing", () => { throw new InvalidOperationException("no way"); }));
            ExceptionLoggerUtilities.AppendWarningToLogFile("logged twice");

            // Ending an id that was never started throws NullReferenceException; ending a started
            // activity under the wrong id throws InvalidOperationException.
            Assert.Throws<NullReferenceException>(() => Activity.EndActivity(12345, null));
            long id = Activity.StartActivity("Open");
            Assert.Throws<InvalidOperationException>(() => Activity.EndActivity(id + 1, null));
            // The matching id ends the activity and returns -1, the same value stored as the
            // parent of a top-level activity.
            Assert.Equal(-1L, Activity.EndActivity(id, null));
            SQLiteLogger.Terminate();
            // Kaluza.db3 was created in the folder that was current while Initialize ran.
            DataBaseOperations.Initialize(Path.Combine(folder, "Kaluza.db3"));

            var activities = Read("SELECT id, type, parent, root, error FROM activity ORDER BY id");
            Assert.Equal(new[] { "Outer", "Inner", "Failing", "Open" }, activities.Select(r => (string)r[1]));
            Assert.Equal(-1L, Convert.ToInt64(activities[0][2]));
            Assert.Equal(activities[0][0], activities[1][2]);
            Assert.Equal(activities[0][0], activities[1][3]);
            Assert.Equal("", activities[0][4]);
            Assert.Contains("no way", (string)activities[2][4]);
            var action = Read("SELECT activity, type, description, is_canceled FROM detail_action").Single();
            Assert.Equal(activities[1][0], action[0]);
            Assert.Equal("Add 1", action[2]);
            Assert.Equal(1L, Convert.ToInt64(action[3]));
            Assert.Contains(Read("SELECT message FROM errors"), r => ((string)r[0]).Contains("logged twice"));
            DataBaseOperations.Terminate();

            // The schemas stay active for the process, as in the program: keep logging on.
            Environment.CurrentDirectory = folder;
            try { SQLiteLogger.Initialize(); } finally { Environment.CurrentDirectory = previous; }
        }
    }
}
