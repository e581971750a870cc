using System;
using System.Collections.Generic;
using System.IO;
using DatabaseWrapper;

namespace SELRODEX.Kaluza.Core {
    /// <summary>
    /// Writes the program's own logs (exceptions, activities) to a SQLite file in the log folder, on
    /// a background thread, as the LIS log does with its own file. Schemas register before
    /// Initialize, which brings each one to its version through its upgrade callback.
    /// </summary>
    public static class SQLiteLogger {
        private const string FileName = "Kaluza.db3";

        private static readonly Dictionary<string, KeyValuePair<string, Action<SQLiteDatabase, string>>> Upgraders = new Dictionary<string, KeyValuePair<string, Action<SQLiteDatabase, string>>>();

        private static ThreadedWorker<DataBaseOperations.State> Worker;

        public static void Register(string name, string version, Action<SQLiteDatabase, string> upgrade) {
            if (Worker != null)
                throw new InvalidOperationException("Error in SQLiteLogger.Register: database has already been initialized.");

            Upgraders[name] = new KeyValuePair<string, Action<SQLiteDatabase, string>>(version, upgrade);
        }

        /// <summary>
        /// Opens or creates the file in <see cref="ExceptionLoggerUtilities.LogPath"/>. When the
        /// file cannot be opened, no schema becomes active and nothing is logged.
        /// </summary>
        public static void Initialize() {
            SQLiteDatabase db = SQLite.OpenDatabase(Path.Combine(ExceptionLoggerUtilities.LogPath ?? ".", FileName), SQLite.SQLITE_OPEN_CREATE | SQLite.SQLITE_OPEN_READWRITE);
            if (db == null) return;
            try {
                db.Transaction(() => {
                    db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS [version]([name] TEXT PRIMARY KEY, [version] TEXT)");
                    foreach (var upgrader in Upgraders)
                        DataBaseOperations.UpgradeDB(db, upgrader.Key, upgrader.Value.Key, upgrader.Value.Value);
                });

                ThreadedWorker<DataBaseOperations.State> worker = new ThreadedWorker<DataBaseOperations.State>(
                    state => (state.Entries.Count == 0) ? -1 : 0,
                    state => DataBaseOperations.Update(state, true));
                worker.Start("SQLite Logger", new DataBaseOperations.State(db));
                Worker = worker;
            } catch {
                db.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Writes what is buffered, then stops the thread and closes the file.
        /// </summary>
        public static void Terminate() {
            if (Worker == null) return;

            Worker.EnqueueRequest(state => DataBaseOperations.Update(state, true));
            Worker.Stop().Database.Dispose();
            Worker = null;
        }

        public static void Log(string sql, params object[] bindings) {
            Worker.EnqueueRequest(state => {
                state.Entries.Add(new DataBaseOperations.LogEntry(sql, bindings));
                return DataBaseOperations.Update(state, false);
            });
        }

        public static long WriteTimestamp(DateTime timestamp) {
            return DataBaseOperations.WriteTimestamp(timestamp);
        }

        public static int WriteBoolean(bool b) {
            return DataBaseOperations.WriteBoolean(b);
        }
    }
}
