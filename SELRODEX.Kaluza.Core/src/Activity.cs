/*
 * Tracks nested activities separately on each thread and logs them, with their details, to SQLite
 * through SQLiteLogger. StartActivity makes a new Activity the thread's current one and inserts a
 * row with zero duration. EndActivity runs an UPDATE that fills in duration and error, then makes
 * the parent current again; WithActivity pairs the two around a delegate. LogAction and LogUser
 * attach detail rows to the current activity. Until UpgradeDB has created the tables, every
 * logging method returns without writing, and UpgradeDB only reaches SQLiteLogger through
 * RegisterLogger.
 */
using System;
using System.Linq;
using System.Diagnostics.Contracts;
using System.Threading;
using DatabaseWrapper;

namespace SELRODEX.Kaluza.Core {
    /// <summary>
    /// Each instance is one link in a thread's chain of activities: its ID, the enclosing activity
    /// and the ID of the outermost one.
    /// </summary>
    public class Activity {
        private const string SchemaName = "Activity";
        private const string SchemaVersion = "bn0wdl6ad0sn3ydfn0uc8tue4";
        
        /// <summary>
        /// Shared by all threads and changed only by Interlocked.Increment or CreateDBHook. The
        /// first ID handed out is one more than this value, so 2 on a fresh start.
        /// </summary>
        private static long NextID = 1;
        
        internal readonly long ID;
        internal readonly Activity Parent;
        /// <summary>
        /// ID of the outermost activity in the chain; equals ID for a top-level activity.
        /// </summary>
        internal readonly long Root;
        /// <summary>
        /// Each thread gets its own copy, starting null, so nesting on one thread never sees
        /// another thread's activities.
        /// </summary>
        [ThreadStatic]
        private static Activity CurrentActivity;
        
        /// <summary>
        /// Set only by UpgradeDB once the tables exist; every logging method checks it first.
        /// </summary>
        private static bool IsSchemaActive = false;
        
        internal Activity(long id, Activity parent, long root) {
            ID = id;
            Parent = parent;
            Root = root;
        }
        
        private static long GetNextID() {
            // Atomic, so StartActivity calls running at the same time on different threads get
            // distinct IDs.
            return Interlocked.Increment(ref NextID);
        }
        
        /// <summary>
        /// Adds indexes and the pruning trigger, then moves NextID past the highest stored id so
        /// new inserts don't reuse a primary key already in the table.
        /// </summary>
        private static void CreateDBHook(SQLiteDatabase db) {
            db.ExecuteNonQuery("CREATE INDEX IF NOT EXISTS activity_start on activity(start)");
            
            db.ExecuteNonQuery("CREATE INDEX IF NOT EXISTS detail_action_activity on detail_action(activity)");
            db.ExecuteNonQuery("CREATE INDEX IF NOT EXISTS detail_user_activity on detail_user(activity)");
            
            // A TEMPORARY trigger exists only on this connection, so it is created here rather
            // than stored in the file. After each activity insert it deletes activity,
            // detail_action and detail_user rows whose id is at least 100000 below
            // last_insert_rowid(); at 150000, everything up to 50000 goes.
            db.ExecuteNonQuery("CREATE TEMPORARY TRIGGER prune_activity " +
                "AFTER INSERT ON activity " +
                "BEGIN " +
                "DELETE FROM activity WHERE id <= last_insert_rowid() - 100000; " +
                "DELETE FROM detail_action WHERE activity <= last_insert_rowid() - 100000; " +
                "DELETE FROM detail_user WHERE activity <= last_insert_rowid() - 100000; " +
                "END");
            
            // On an empty table max(id) comes back as DBNull, which leaves NextID as it is.
            var query = db.ExecuteQuery("select max(id) from activity");
            object max = query.Rows[0][0];
            if (max is DBNull) {
                // That's ok - we'll keep this NextID.
                return;
            }
            // Example: a max id of 40 sets NextID to 41, and GetNextID then returns 42.
            NextID = Convert.ToInt64(max) + 1;
        }
        
        /// <summary>
        /// -1 means no activity is current on this thread.
        /// </summary>
        private static long CurrentActivityID() {
            // Careful to capture CurrentActivity just once.
            var cur = CurrentActivity;
            if (cur != null) {
                return cur.ID;
            } else {
                return -1;
            }
        }
        
        /// <summary>
        /// A top-level activity is its own root, and a nested one inherits its parent's Root.
        /// Example: a start with no parent that gets id 5 has root 5; a nested start that then
        /// gets, say, id 6 has parent 5 and root 5.
        /// </summary>
        public static long StartActivity(string type) {
            // Careful to capture CurrentActivity just once.
            var parent = CurrentActivity;
            
            var id = GetNextID();
            
            long root;
            if (parent == null) {
                root = id;
            } else {
                root = parent.Root;
            }
            
            CurrentActivity = new Activity(id, parent, root);
            
            // Duration 0 and an empty error are placeholders that UpdateActivityLog overwrites;
            // parent is stored as -1 for a top-level activity.
            LogActivity(id, type, parent != null ? parent.ID : -1, root, DateTime.UtcNow, 0, "");

            return id;
        }
        
        /// <summary>
        /// Activities must end in reverse order of their starts on the same thread. With nothing
        /// current it throws NullReferenceException, and for any id but the current one it throws
        /// InvalidOperationException without changing state. Returns the parent's ID, or -1 after
        /// the outermost ends.
        /// </summary>
        public static long EndActivity(long id, Exception e) {
            // Careful to capture CurrentActivity just once.
            var cur = CurrentActivity;
            if (cur == null) {
                throw new NullReferenceException("unmatched end activity");
            }
            if (cur.ID != id) {
                throw new InvalidOperationException("mismatched end activity");
            }
            
            UpdateActivityLog(id, e);
            
            CurrentActivity = cur.Parent;

            return CurrentActivityID();
        }
        
        private static void UpdateActivityLog(long id, Exception e) {
            if (!IsSchemaActive) {
                // Not active, do nothing.
                return;
            }
            // Duration is computed in SQL as the current timestamp minus the stored start, both in
            // SQLiteLogger.WriteTimestamp form; error stays empty when e is null.
            SQLiteLogger.Log("UPDATE [activity] SET [duration]=? - start,[error]=? WHERE id = ?",
                             SQLiteLogger.WriteTimestamp(DateTime.UtcNow),
                             e == null ? "" : e.ToString(),
                             id);
        }
        
        /// <summary>
        /// If thunk throws, the activity ends with that exception and a bare throw rethrows it with
        /// its stack trace; otherwise it ends with a null error.
        /// </summary>
        public static void WithActivity(string type, Action thunk) {
            var id = StartActivity(type);
            try {
                thunk();
            } catch(Exception e) {
                EndActivity(id, e);
                throw;
            }
            EndActivity(id, null);
        }
        
        /// <summary>
        /// Writes nothing when no activity is current on this thread.
        /// </summary>
        public static void LogAction(string type, string description, bool isCanceled) {
            long current = CurrentActivityID();
            if (current >= 0) {
                LogDetailAction(current, type, description, isCanceled);
            }
        }
        
        /// <summary>
        /// Unlike LogAction, this logs even when no activity is current, storing -1 as the
        /// activity.
        /// </summary>
        public static void LogUser(string operation, string name, string text, string command) {
            LogDetailUser(CurrentActivityID(), DateTime.UtcNow, operation, name, text, command);
        }
        
        public static void RegisterLogger() {
            // Passes UpgradeDB as the callback for this schema name and version.
            SQLiteLogger.Register(SchemaName, SchemaVersion, UpgradeDB);
        }
        
        /// <summary>
        /// IF NOT EXISTS lets this run against a file that already has these tables.
        /// </summary>
        private static void CreateDB(SQLiteDatabase db) {
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS [activity]([id] INTEGER primary key, [type] TEXT, [parent] INTEGER, [root] INTEGER, [start] INTEGER, [duration] INTEGER, [error] TEXT)");
            
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS [detail_action]([activity] INTEGER, [type] TEXT, [description] TEXT, [is_canceled] INTEGER)");
            
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS [detail_user]([activity] INTEGER, [timestamp] INTEGER, [operation] TEXT, [name] TEXT, [text] TEXT, [command] TEXT)");
            
            CreateDBHook(db);
        }
        
        private static void LogActivity(long id, string type, long parent, long root, DateTime start, long duration, string error) {
            if (!IsSchemaActive) {
                // Not active, do nothing.
                return;
            }
            SQLiteLogger.Log("INSERT INTO [activity]([id],[type],[parent],[root],[start],[duration],[error]) VALUES(?,?,?,?,?,?,?)",
                             id, type, parent, root, SQLiteLogger.WriteTimestamp(start), duration, error);
        }
        
        private static void LogDetailAction(long activity, string type, string description, bool isCanceled) {
            if (!IsSchemaActive) {
                // Not active, do nothing.
                return;
            }
            SQLiteLogger.Log("INSERT INTO [detail_action]([activity],[type],[description],[is_canceled]) VALUES(?,?,?,?)",
                             activity, type, description, SQLiteLogger.WriteBoolean(isCanceled));
        }
        
        private static void LogDetailUser(long activity, DateTime timestamp, string operation, string name, string text, string command) {
            if (!IsSchemaActive) {
                // Not active, do nothing.
                return;
            }
            SQLiteLogger.Log("INSERT INTO [detail_user]([activity],[timestamp],[operation],[name],[text],[command]) VALUES(?,?,?,?,?,?)",
                             activity, SQLiteLogger.WriteTimestamp(timestamp), operation, name, text, command);
        }
        
        /// <summary>
        /// Only a null version is handled: it creates the tables and switches logging on. Any other
        /// version throws NotSupportedException and leaves IsSchemaActive false.
        /// </summary>
        private static void UpgradeDB(SQLiteDatabase db, string version) {
            switch (version) {
              case null:
                CreateDB(db);
                IsSchemaActive = true;
                break;
              default:
                throw new NotSupportedException(Invariant.Format("Unsupported DB version: {0} {1}", SchemaName, version));
            }
        }
    }
}
