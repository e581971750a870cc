/*
 * Runs all SQLite work for a log database on one background ThreadedWorker thread, so callers on
 * any thread only queue requests. Initialize opens the file, requires WAL journal mode, creates
 * the MESSAGE, ERROR and SEGMENT tables with a pruning trigger, and starts the worker with a State
 * holding the connection and a list of pending LogEntry writes. Log appends a parameterized
 * statement to that list. Update writes the batch in one transaction when it reaches
 * CommitThreshold, when forced, or when the worker's queue runs empty. Read, ReadAnsync and Excute
 * flush pending entries before touching the database, and Terminate flushes, stops the worker and
 * closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace DatabaseWrapper
{
    public class DataBaseOperations
    {
        /// <summary>
        /// Maps a schema name to its version string and upgrade action; registering the same name
        /// again replaces the earlier pair.
        /// </summary>
        private static Dictionary<string, KeyValuePair<string, Action<SQLiteDatabase, string>>> Upgraders = new Dictionary<string, KeyValuePair<string, Action<SQLiteDatabase, string>>>();

        /// <summary>
        /// The worker's state: the open connection plus entries logged but not yet written. It is
        /// read and changed only inside queued requests and the worker's timeout function, so the
        /// list is not locked.
        /// </summary>
        internal class State
        {
            internal readonly SQLiteDatabase Database;
            internal readonly List<LogEntry> Entries;

            internal State(SQLiteDatabase database)
            {
                this.Database = database;
                this.Entries = new List<LogEntry>();
            }
        }

        /// <summary>
        /// One deferred write: SQL text with ? placeholders and the values SQLite.Bind binds to
        /// them in order.
        /// </summary>
        internal class LogEntry
        {
            internal readonly string Sql;
            internal readonly object[] Bindings;

            internal LogEntry(string sql, object[] bindings)
            {
                this.Sql = sql;
                this.Bindings = bindings;
            }
        }

        public static void Register(string name, string version,
                                    Action<SQLiteDatabase, string> upgrade)
        {
            // Registration is refused once Initialize has started the worker.
            if (Worker != null)
                throw new Exception("Error in SQLiteLogger.Register: database has already been initialized.");

            Upgraders[name] = new KeyValuePair<string, Action<SQLiteDatabase, string>>(version, upgrade);
        }

        /// <summary>
        /// Number of pending entries at which Log writes the batch at once instead of waiting for
        /// the queue to drain.
        /// </summary>
        private const int CommitThreshold = 10000;

        /// <summary>
        /// Null until Initialize succeeds and again after Terminate.
        /// </summary>
        private static ThreadedWorker<State> Worker;

        public static void Initialize(string filename)
        {
            SQLiteDatabase db = SQLite.OpenDatabase(filename, SQLite.SQLITE_OPEN_CREATE | SQLite.SQLITE_OPEN_READWRITE);
            try
            {
                DataTable query_table = db.ExecuteQuery("PRAGMA journal_mode=wal");
                if ((query_table.Rows.Count != 1) || ((string)query_table.Rows[0][0] != "wal")) throw new NotSupportedException("bad journal mode");

                Action action = () =>
                {
                    db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS MESSAGE(id INTEGER PRIMARY KEY AUTOINCREMENT, controlid TEXT, sampleid TEXT, status INTEGER, timestamp INTEGER, elaspedtime INTEGER)");
                    db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS ERROR(id INTEGER PRIMARY KEY AUTOINCREMENT, controlid TEXT, description TEXT, detail TEXT, message TEXT, timestamp INTEGER, sampleid TEXT)");
                    db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS SEGMENT(id INTEGER PRIMARY KEY AUTOINCREMENT, controlid TEXT, description TEXT, type TEXT, liscode TEXT)");
                    // After each MESSAGE insert, rows more than 100,000 ids behind the new one are
                    // pruned, along with ERROR and SEGMENT rows sharing their controlid. For
                    // example, inserting id 100,005 deletes MESSAGE ids 1 to 5. Child rows go
                    // first because their subqueries read the MESSAGE rows deleted last.
                    db.ExecuteNonQuery("CREATE TEMPORARY TRIGGER IF NOT EXISTS trigger_clear_log AFTER INSERT ON MESSAGE BEGIN DELETE FROM SEGMENT WHERE controlid IN (SELECT controlid FROM MESSAGE WHERE id <= last_insert_rowid() - 100000); DELETE FROM ERROR WHERE controlid IN ( SELECT controlid FROM MESSAGE WHERE id <= last_insert_rowid() - 100000); DELETE FROM MESSAGE WHERE id <= last_insert_rowid() - 100000; END");
                };
                db.Transaction(action);

                // With no pending entries the worker waits without limit (-1). With entries
                // pending the wait is 0, so as soon as the queue is empty the timeout function
                // force-writes the batch; entries therefore collect only while requests keep
                // arriving.
                ThreadedWorker<State> worker = new ThreadedWorker<State>(
                    (State state) => (state.Entries.Count == 0) ? -1 : 0,
                    (State state) => Update(state, true));
                // From here the worker thread owns db, and Terminate is what closes it.
                worker.Start("LIS Logger", new State(db));
                Worker = worker;
            }
            catch
            {
                // Any failure above closes the connection before the original exception is
                // rethrown to the caller.
                db.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Loops until done: no stored version stores schemaVersion and calls upgrade with null; a
        /// matching version calls upgrade with null; any other version calls upgrade with that
        /// version and checks again, so upgrade must move the stored version (for example through
        /// SetSchemaVersion) for the loop to end.
        /// </summary>
        internal static void UpgradeDB(SQLiteDatabase db, string schemaName,
                                      string schemaVersion,
                                      Action<SQLiteDatabase, string> upgrade)
        {
            while (true)
            {
                string dbVersion = db.GetSchemaVersion(schemaName);
                if (dbVersion == null)
                {
                    db.SetSchemaVersion(schemaName, schemaVersion);
                    upgrade(db, null);
                    return;
                }

                if (dbVersion == schemaVersion)
                {
                    upgrade(db, null);
                    return;
                }

                upgrade(db, dbVersion);
            }
        }

        public static void Terminate()
        {
            // Does nothing if never initialized or already terminated.
            if (Worker == null) return;

            // Force update log-entry to SQLite.
            Worker.EnqueueRequest((State state) => Update(state, true));
            // Stop queues its own request behind the flush, so the flush runs before the worker
            // exits; the final State it returns supplies the connection to close.
            State lastState = Worker.Stop();
            lastState.Database.Dispose();
            Worker = null;
        }

        // Update log-entry to SQLite
        // Commit only when when over 10,000 log-entries
        // IF force = true, commit regardless of CommitThreshold
        internal static State Update(State state, bool force)
        {
            // Nothing to commit
            if (state.Entries.Count < 1)
                return state;

            // For example, with force false, 9,999 pending entries are left alone, and the Log
            // call that adds the 10,000th writes all 10,000 in one transaction.
            if (force || state.Entries.Count >= CommitThreshold)
            {
                SQLiteDatabase database = state.Database;
                Action action = () =>
                {
                    foreach (LogEntry entry in state.Entries)
                        database.ExecuteNonQuery(entry.Sql, entry.Bindings);
                };
                
                // If any statement fails, Transaction rolls back and rethrows, so the entries stay
                // in the list and the exception leaves the worker loop.
                database.Transaction(action);

                // A fresh State with an empty list replaces the written batch; the worker keeps
                // whatever is returned, so callers must use the returned State.
                return new State(database);
            }

            return state;
        }

        /// <summary>
        /// Returns at once: the statement and bindings are only queued, and errors from binding or
        /// running them arise later on the worker thread, not here.
        /// </summary>
        public static void Log(string sql, params object[] bindings)
        {
            Worker.EnqueueRequest((State state) =>
            {
                state.Entries.Add(new LogEntry(sql, bindings));
                return Update(state, false);
            });
        }

        /// <summary>
        /// The callback runs on the worker thread inside the read transaction, so the worker
        /// handles no other request until it returns.
        /// </summary>
        private static State Query(State state, string sql, Action<List<Row>> callback)
        {
            SQLiteDatabase db = state.Database;

            db.Transaction(() =>
                {
                    DataTable table = db.ExecuteQuery(sql);
                    List<Row> results = new List<Row>();
                    FetchResults(table, ref results);
                    callback(results);
                });

            return state;
        }

        /// <summary>
        /// The list is filled inside the transaction and returned after it commits.
        /// </summary>
        private static List<Row> Query(State state, string sql)
        {
            SQLiteDatabase db = state.Database;

            List<Row> results = new List<Row>();

            db.Transaction(() =>
            {
                DataTable table = db.ExecuteQuery(sql);
                FetchResults(table, ref results);
            });

            return results;
        }

        /// <summary>
        /// Copies each DataRow's values in column order into a new Row appended to resultrows; an
        /// empty table adds nothing.
        /// </summary>
        private static void FetchResults(DataTable table, ref List<Row> resultrows)
        {
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                Row new_row = new Row();

                for (int j = 0; j < row.ItemArray.Count(); j++)
                {
                    new_row.Add(row[j]);
                }

                resultrows.Add(new_row);
            }
        }

        // SELECT * from MESSAGE
        public static void ReadAnsync(string sql, Action<List<Row>> callback)
        {
            // Without a worker the call does nothing and the callback is never run.
            if (Worker == null) return;

            Worker.EnqueueRequest((State state) =>
            {
                // Flushing first lets the query see every entry logged before this call.
                state = Update(state, true);
                return Query(state, sql, callback);
            });
        }

        // SELECT * from MESSAGE
        public static List<Row> Read(string sql)
        {
            // Blocks the caller on done until the worker has flushed and queried; an exception
            // from either step is carried back and rethrown here with its original stack trace. It
            // must not be called from inside a worker request, which would wait on a request
            // queued behind itself.
            List<Row> results = null;
            Exception error = null;

            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                Worker.EnqueueRequest((State state) =>
                {
                    try
                    {
                        state = Update(state, true);
                        results = Query(state, sql);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                    // After a successful flush this is the new empty-list State; if the flush
                    // threw, the old State keeps its entries.
                    return state;
                });

                done.WaitOne();
            }

            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();

            return results;
        }

        public static void Excute(string sql)
        {
            // Queued and not awaited: pending entries are written first, then the statement runs
            // in its own transaction, and failures arise on the worker thread.
            Worker.EnqueueRequest(
                (State state) =>
                {
                    state = Update(state, true);
                    Excute(state, sql);
                    return state;
                });
        }

        private static void Excute(State state, string sql)
        {
            SQLiteDatabase db = state.Database;

            db.Transaction(() =>
            {
                db.ExecuteNonQuery(sql);
            });
        }

        /// <summary>
        /// Milliseconds since the Unix epoch, clamped at zero; a time one second past the epoch
        /// gives 1000, and earlier times give 0. The value is a long because Bind accepts integers
        /// but not DateTime.
        /// </summary>
        public static long WriteTimestamp(DateTime timestamp)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            TimeSpan span = timestamp - epoch;

            return (long)Math.Max(0.0, span.TotalMilliseconds);
        }

        public static int WriteBoolean(bool b)
        {
            // Bind has no case for bool, so flags are passed as this 0 or 1 integer.
            return b ? 1 : 0;
        }
    }


    /// <summary>
    /// Column values of one result row, read by position, for instance with a table enum cast to
    /// int.
    /// </summary>
    public class Row
    {
        private List<object> Columns;

        public Row()
        {
            this.Columns = new List<object>();
        }

        public void Add(object obj)
        {
            Columns.Add(obj);
        }

        public object this[int index]
        {
            get
            {
                // Reading past the last column gives null instead of throwing.
                if (index >= Columns.Count) return null;

                return Columns[index];
            }

            set
            {
                // Writing past the last column is ignored; the indexer never grows the row.
                if (index >= Columns.Count) return;

                Columns[index] = value;
            }
        }
    }
}
