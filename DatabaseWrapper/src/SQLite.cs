/*
 * Calls the native sqlite3 library through P/Invoke and wraps it in layers. SQLite holds the
 * imports plus helpers that bind .NET values to statement parameters and turn stepped rows into a
 * DataTable. SQLiteDatabase owns a connection handle, prepares a fresh statement for each call and
 * runs transactions that retry on SQLITE_BUSY with a growing sleep, while SQLiteStatement owns one
 * prepared statement and steps it. ThreadedWorker runs queued Func<T,T> requests one at a time on
 * a background thread, handing each the state returned by the one before, and calls a timeout
 * function when no request arrives in time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

namespace DatabaseWrapper
{
    internal class SQLiteException : Exception
    {
        /// <summary>
        /// Formats the caller, the numeric code and SQLite's own text for that code; for example,
        /// who "sqlite3_step" and code 5 give "sqlite3_step (5): " followed by that text.
        /// </summary>
        internal SQLiteException(string who, int code)
            : base(String.Format("{0} ({1}): {2}", who, code, SQLite.UTF8ToString(SQLite.sqlite3_errstr(code))))
        {
        }
    }


    internal static class SQLite
    {
        /// <summary>
        /// Result codes, column types and open flags from the SQLite C API; they must equal the
        /// native library's numbers.
        /// </summary>
        internal const int SQLITE_OK = 0;
        internal const int SQLITE_BUSY = 5;
        private const int SQLITE_ROW = 100;
        internal const int SQLITE_DONE = 101;
        /// <summary>
        /// A destructor argument of -1 tells SQLite to copy bound text or blob bytes during the
        /// bind call, so the managed array may move or be collected afterwards.
        /// </summary>
        private static IntPtr SQLITE_TRANSIENT = new IntPtr(-1);
        private const int SQLITE_INTEGER = 1;
        private const int SQLITE_FLOAT = 2;
        private const int SQLITE_TEXT = 3;
        private const int SQLITE_BLOB = 4;
        private const int SQLITE_NULL = 5;
        internal const int SQLITE_OPEN_READONLY = 1;
        internal const int SQLITE_OPEN_READWRITE = 2;
        internal const int SQLITE_OPEN_CREATE = 4;
        private const int SQLITE_TOOBIG = 18;


        /// <summary>
        /// Each import uses the C calling convention of the sqlite3 exports; IntPtr stands for the
        /// native pointer type named in the inline comment.
        /// </summary>
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_bind_blob(IntPtr /*sqlite3_stmt*/ stmt, int index, byte[] value, int len, IntPtr type);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_bind_double(IntPtr /*sqlite3_stmt*/ stmt, int index, double value);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_bind_int64(IntPtr /*sqlite3_stmt*/ stmt, int index, Int64 value);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_bind_null(IntPtr /*sqlite3_stmt*/ stmt, int index);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_bind_text(IntPtr /*sqlite3_stmt*/ stmt, int index, byte[] value, int len, IntPtr type);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_close(IntPtr /*sqlite3*/ db);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr /*const void **/ sqlite3_column_blob(IntPtr /*sqlite3_stmt*/ stmt, int column);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_column_bytes(IntPtr /*sqlite3_stmt*/ stmt, int column);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_column_count(IntPtr /*sqlite3_stmt*/ stmt);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern double sqlite3_column_double(IntPtr /*sqlite3_stmt*/ stmt, int column);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 sqlite3_column_int64(IntPtr /*sqlite3_stmt*/ stmt, int column);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr /*const char **/ sqlite3_column_name(IntPtr /*sqlite3_stmt*/ stmt, int column);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr /*const unsigned char **/ sqlite3_column_text(IntPtr /*sqlite3_stmt*/ stmt, int column);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_column_type(IntPtr /*sqlite3_stmt*/ stmt, int column);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr /*const char **/ sqlite3_errstr(int code);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_extended_errcode(IntPtr /*sqlite3 **/ db);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_extended_result_codes(IntPtr /*sqlite3 **/ db, int onoff);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_finalize(IntPtr /*sqlite3_stmt*/ stmt);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_open_v2(string filename, out IntPtr /*sqlite3 **/ db, int flags, IntPtr zVfs);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_prepare_v2(IntPtr /*sqlite3 **/ db, string zSql, int nByte, out IntPtr /*sqlite3_stmt **/ ppStmpt, IntPtr pzTail);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_reset(IntPtr /*sqlite3_stmt*/ stmt);
        [DllImport("sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sqlite3_step(IntPtr /*sqlite3_stmt*/ stmt);


        /// <summary>
        /// Counts bytes up to the NUL terminator, then decodes that many as UTF-8; bytes 61 62 00
        /// give "ab". The pointer must not be null.
        /// </summary>
        internal static string UTF8ToString(IntPtr ptr)
        {
            int length = 0; while (Marshal.ReadByte(ptr, length) != 0) length++;
            if (length == 0) return String.Empty;
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes, 0, length);
        }


        /// <summary>
        /// sqlite3_open16 takes the file name as UTF-16, so it is marshalled as a wide string.
        /// </summary>
        [DllImport("sqlite3.dll", EntryPoint = "sqlite3_open16", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Open16([MarshalAs(UnmanagedType.LPWStr)]string filename, out IntPtr db);

        /// <summary>
        /// On an open failure SQLite may still have allocated a handle, so its extended error code
        /// is read and it is closed before throwing. Every exception is caught, written to Trace
        /// and turned into a null return.
        /// </summary>
        internal static SQLiteDatabase OpenDatabase(string filename, int flags)
        {
            try
            {
                IntPtr db;
                int status = SQLite.Open16(filename, out db);
                if (status != SQLITE_OK)
                {
                    if (db != IntPtr.Zero)
                    {
                        status = sqlite3_extended_errcode(db);
                        SQLite.sqlite3_close(db);
                    }
                    throw new SQLiteException("sqlite3_open16", status);
                }
                // Turns on extended result codes for this connection, so later calls may return
                // codes above 255 whose low byte is the primary code.
                SQLite.sqlite3_extended_result_codes(db, 1 /* non-zero for on */);
                return new SQLiteDatabase(filename, db);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                return null;
            }
        }


        /// <summary>
        /// Binds by position: bindings[0] goes to parameter 1. Null binds NULL,
        /// Byte/Int16/Int32/Int64 bind as 64-bit integers, Single/Double as real, String as UTF-8
        /// text and byte[] as blob; any other type, such as bool, DateTime or UInt32, throws
        /// ArgumentException with earlier values already bound.
        /// </summary>
        internal static void Bind(IntPtr stmtHandle, object[] bindings)
        {
            // reset values of bound variables
            SQLite.sqlite3_reset(stmtHandle);

            // iterate over values, lowest index first
            int status;
            string caller;

            int index = 1; // sqlite treats leftmost value as 1
            foreach (object value in bindings)
            {
                if (value == null)
                {
                    caller = "sqlite3_bind_null";
                    status = SQLite.sqlite3_bind_null(stmtHandle, index);
                }
                else if (value is Int64 || value is Int32 || value is Int16 || value is Byte)
                {
                    caller = "sqlite3_bind_int64";
                    status = SQLite.sqlite3_bind_int64(stmtHandle, index, Convert.ToInt64(value));
                }
                else if (value is Double || value is Single)
                {
                    caller = "sqlite3_bind_double";
                    status = SQLite.sqlite3_bind_double(stmtHandle, index, Convert.ToDouble(value));
                }
                else if (value is String)
                {
                    caller = "sqlite3_bind_text";
                    byte[] utf8 = Encoding.UTF8.GetBytes((string)value);
                    long length = utf8.LongLength;
                    // A length above Int32.MaxValue cannot pass through the int parameter, so it
                    // is reported as SQLITE_TOOBIG through the same exception path as a failed
                    // bind.
                    if (length > Int32.MaxValue)
                        status = SQLITE_TOOBIG;
                    else
                        status = SQLite.sqlite3_bind_text(stmtHandle, index, utf8, (int)length, SQLITE_TRANSIENT);
                }
                else if (value is byte[])
                {
                    caller = "sqlite3_bind_blob";
                    byte[] bytes = (byte[])value;
                    long length = bytes.LongLength;
                    if (length > Int32.MaxValue)
                        status = SQLITE_TOOBIG;
                    else
                        status = SQLite.sqlite3_bind_blob(stmtHandle, index, bytes, (int)length, SQLITE_TRANSIENT);
                }
                else
                    throw new ArgumentException();

                // A failed bind throws with the name of the call that failed and its status.
                if (status != SQLITE_OK) throw new SQLiteException(caller, status);
                index++;
            }
        }


        /// <summary>
        /// Column names are taken from the first row. If the first step returns SQLITE_DONE, an
        /// empty DataTable with no columns is returned. Any step result other than SQLITE_ROW or
        /// SQLITE_DONE throws a SQLiteException. The reset in finally leaves the statement reusable
        /// either way.
        /// </summary>
        internal static DataTable ExecuteQuery(IntPtr /*sqlite3_stmt*/ stmtHandle, object[] bindings)
        {
            SQLite.Bind(stmtHandle, bindings);
            try
            {
                DataTable dataTable = new DataTable();
                int status = sqlite3_step(stmtHandle);
                if (SQLITE_ROW == status)
                {
                    int numColumn = sqlite3_column_count(stmtHandle);
                    for (int column = 0; column < numColumn; column++)
                        dataTable.Columns.Add(UTF8ToString(sqlite3_column_name(stmtHandle, column)));

                    do
                    {
                        numColumn = sqlite3_column_count(stmtHandle);

                        object[] objectRow = new object[numColumn];
                        for (int column = 0; column < numColumn; column++)
                        {
                            object value;
                            // Each value is read with the accessor for its storage type: INTEGER
                            // as Int64, FLOAT as Double, NULL as null.
                            switch (sqlite3_column_type(stmtHandle, column))
                            {
                                case SQLITE_NULL:
                                    value = null;
                                    break;

                                case SQLITE_INTEGER:
                                    value = sqlite3_column_int64(stmtHandle, column);
                                    break;

                                case SQLITE_FLOAT:
                                    value = sqlite3_column_double(stmtHandle, column);
                                    break;

                                case SQLITE_TEXT:
                                    IntPtr pText = sqlite3_column_text(stmtHandle, column);
                                    // The byte count is taken after sqlite3_column_text, so it is
                                    // the length of that UTF-8 text, which is then decoded.
                                    int lenText = sqlite3_column_bytes(stmtHandle, column);
                                    byte[] bytesText = new byte[lenText];
                                    Marshal.Copy(pText, bytesText, 0, lenText);
                                    value = Encoding.UTF8.GetString(bytesText);
                                    break;

                                // Any other type, that is BLOB, is copied as bytes; a zero-length
                                // blob becomes an empty array without reading its pointer, which
                                // SQLite may return as null.
                                default:
                                    IntPtr pBlob = sqlite3_column_blob(stmtHandle, column);
                                    int lenBlob = sqlite3_column_bytes(stmtHandle, column);
                                    byte[] bytesBlob = new byte[lenBlob];
                                    if (lenBlob > 0) Marshal.Copy(pBlob, bytesBlob, 0, lenBlob);
                                    value = bytesBlob;
                                    break;
                            }
                            objectRow[column] = value;
                        }
                        dataTable.Rows.Add(objectRow);
                        status = sqlite3_step(stmtHandle);
                    }
                    while (SQLITE_ROW == status);
                }
                if (status != SQLITE_DONE) throw new SQLiteException("sqlite3_step", status);
                return dataTable;
            }
            finally
            {
                SQLite.sqlite3_reset(stmtHandle);
            }
        }
    }


    public class SQLiteDatabase : IDisposable
    {
        /// <summary>
        /// Used only in the retry record that ExecuteWithRetryOnBusy logs.
        /// </summary>
        private readonly string Filename;
        private IntPtr Handle;

        internal SQLiteDatabase(string filename, IntPtr handle)
        {
            this.Filename = filename;
            this.Handle = handle;
        }

        public void Dispose()
        {
            // Zeroing the handle after closing makes repeated Dispose calls do nothing.
            if (this.Handle == IntPtr.Zero) return;
            SQLite.sqlite3_close(this.Handle);
            this.Handle = IntPtr.Zero;
        }


        private SQLiteStatement Prepare(string sql)
        {
            IntPtr stmt;
            // A negative byte count makes SQLite read the marshalled string up to its NUL
            // terminator, so the length does not depend on the encoding.
            int status = SQLite.sqlite3_prepare_v2(this.Handle, sql, -1, out stmt, IntPtr.Zero);
            if (status != SQLite.SQLITE_OK) throw new SQLiteException("sqlite3_prepare_v2", status);
            return new SQLiteStatement(this, stmt);
        }

        /// <summary>
        /// Each call prepares, runs and finalizes its own statement; nothing is cached between
        /// calls.
        /// </summary>
        public void ExecuteNonQuery(string sql, params object[] bindings)
        {
            using (SQLiteStatement statement = this.Prepare(sql))
                statement.ExecuteNonQuery(bindings);
        }

        public DataTable ExecuteQuery(string sql, params object[] bindings)
        {
            // The DataTable is fully built before the using block finalizes the statement.
            using (SQLiteStatement statement = this.Prepare(sql))
                return statement.ExecuteQuery(bindings);
        }

        // return duration in millisecond
        private int GetSleepTime(int count)
        {
            // Maps the retry count to a sleep: retries 0, 1 and 2 sleep 2, 3 and 6 ms, and 11 or
            // more sleep 101 ms. Over the 500 sleeps ExecuteWithRetryOnBusy allows, this adds up
            // to 239 ms for the first eleven plus 489 × 101 ms, 49,628 ms in all.
            int backoff = count;
            switch (backoff)
            {
                case 0:
                    return 2;
                case 1:
                    return 3;
                case 2:
                    return 6;
                case 3:
                    return 11;
                case 4:
                    return 16;
                case 5:
                    return 21;
                case 6:
                    return 26;
                case 7:
                    return 26;
                case 8:
                    return 26;
                case 9:
                    return 51;
                case 10:
                    return 51;
                default:
                    return 101;
            }
        }

        private void ExecuteWithRetryOnBusy(string sql)
        {
            // The same prepared statement is stepped again on each retry, which works because
            // ExecuteNonQueryRaw resets it after every step.
            using (SQLiteStatement statement = Prepare(sql))
            {
                DateTime startTime = DateTime.UtcNow;
                int retries = 0;
                while (true)
                {
                    int result = statement.ExecuteNonQueryRaw();
                    switch (result)
                    {
                        case SQLite.SQLITE_BUSY:
                            // After 500 sleeps the next busy result throws; any result other than
                            // BUSY or DONE throws at once.
                            if (500 <= retries)
                                throw new Exception(String.Format("ExecuteWithRetryOnBusy {0} {1}", sql, retries));
                            Thread.Sleep(this.GetSleepTime(retries));
                            retries++;
                            break;

                        case SQLite.SQLITE_DONE:
                            // A statement that succeeded only after retries is recorded through
                            // DataBaseOperations.Log with start time, file name, elapsed
                            // milliseconds, retry count and SQL; Log only queues it, so this does
                            // not wait on the worker.
                            if (retries > 0)
                            {
                                DateTime endTime = DateTime.UtcNow;

                                DataBaseOperations.Log(
                                    "INSERT INTO transaction_retry(timestamp,database,duration,count,sql) VALUES(?,?,?,?,?)",
                                    DataBaseOperations.WriteTimestamp(startTime),
                                    this.Filename,
                                    (long)(endTime - startTime).TotalMilliseconds,
                                    retries,
                                    sql);
                            }
                            return;

                        default:
                            throw new SQLiteException("ExecuteWithRetryOnBusy", result);
                    }
                }
            }
        }

        /// <summary>
        /// BEGIN IMMEDIATE takes the write lock up front, so a busy database is met here, where it
        /// is retried, and not part-way through thunk. An exception from thunk or COMMIT rolls back
        /// and is rethrown. thunk must not call Transaction again, since SQLite refuses BEGIN
        /// inside an open transaction.
        /// </summary>
        public void Transaction(Action thunk)
        {
            this.ExecuteWithRetryOnBusy("BEGIN IMMEDIATE");
            try
            {
                thunk();
                this.ExecuteWithRetryOnBusy("COMMIT");
            }
            catch (Exception e)
            {
                this.ExecuteWithRetryOnBusy("ROLLBACK");
                throw e;
            }
        }

        public string GetSchemaVersion(string name)
        {
            // No matching row gives null, and so does a stored value that is not a string.
            DataTable records = this.ExecuteQuery(
                "SELECT version FROM version WHERE name=? LIMIT 1", name);
            return (records.Rows.Count == 0) ? null
                                             : records.Rows[0][0] as string;
        }

        public void SetSchemaVersion(string name, string version)
        {
            // INSERT OR REPLACE creates or overwrites the row for name in one call when name is a
            // unique key of the version table.
            this.ExecuteNonQuery(
                "INSERT OR REPLACE INTO version (name, version) VALUES (?, ?)",
                name, version);
        }
    }


    /// <summary>
    /// Owns one prepared statement from SQLiteDatabase.Prepare; Dispose finalizes it once and
    /// zeroes the handle.
    /// </summary>
    internal class SQLiteStatement : IDisposable
    {
        private readonly SQLiteDatabase Database;
        private IntPtr Handle;

        internal SQLiteStatement(SQLiteDatabase database, IntPtr handle)
        {
            this.Database = database;
            this.Handle = handle;
        }

        public void Dispose()
        {
            if (this.Handle == IntPtr.Zero) return;
            SQLite.sqlite3_finalize(this.Handle);
            this.Handle = IntPtr.Zero;
        }


        /// <summary>
        /// Rebinds, steps once and returns the raw step code; the reset in finally lets the
        /// statement be stepped again.
        /// </summary>
        internal int ExecuteNonQueryRaw(params object[] bindings)
        {
            SQLite.Bind(this.Handle, bindings);
            try
            {
                return SQLite.sqlite3_step(this.Handle);
            }
            finally
            {
                SQLite.sqlite3_reset(this.Handle);
            }
        }

        internal void ExecuteNonQuery(params object[] bindings)
        {
            int status = this.ExecuteNonQueryRaw(bindings);
            // The statement must finish in one step; one that yields a row returns SQLITE_ROW and
            // throws here.
            if (SQLite.SQLITE_DONE != status)
                throw new SQLiteException("sqlite3_step", status);
        }

        internal DataTable ExecuteQuery(params object[] bindings)
        {
            return SQLite.ExecuteQuery(this.Handle, bindings);
        }
    }

    /// <summary>
    /// Each request receives the current State and returns the next one, which the loop stores
    /// before taking the next request; all requests run on the one worker thread in the order they
    /// were queued.
    /// </summary>
    public class ThreadedWorker<T>
    {
        private Thread WorkerThread;
        private Queue<Func<T, T>> Requests;
        /// <summary>
        /// Manual-reset event that stays signaled while Requests is non-empty.
        /// </summary>
        private EventWaitHandle QueueEvent;
        /// <summary>
        /// Cleared only by the request Stop queues, on the worker thread itself.
        /// </summary>
        private bool Continue;
        public T State;

        /// <summary>
        /// Milliseconds to wait for a request given the current state: -1 waits without limit and 0
        /// checks without waiting.
        /// </summary>
        private Func<T, int> ComputeTimeout;
        private Func<T, T> TimeoutFunc;

        public event EventHandler<ThreadExceptionOccurredEventArgs> ExceptionOccurred;

        /// <summary>
        /// Waits without limit and leaves the state unchanged on timeout, so only requests do work.
        /// </summary>
        public ThreadedWorker() : this(s => -1, s => s) { }

        public ThreadedWorker(Func<T, int> computeTimeout, Func<T, T> timeoutFunc)
        {
            this.Requests = new Queue<Func<T,T>>();
            this.QueueEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

            this.ComputeTimeout = computeTimeout;
            this.TimeoutFunc = timeoutFunc;
        }

        public void Start(string threadName, T initialState)
        {
            this.State = initialState;

            this.Continue = true;
            this.WorkerThread = new Thread(this.SafeThreadLoop);
            this.WorkerThread.Name = threadName;
            // As a background thread it does not keep the process alive if Stop is never called.
            this.WorkerThread.IsBackground = true;
            this.WorkerThread.Start();
        }

        /// <summary>
        /// Queues a request that clears Continue, so every request queued before it still runs,
        /// then waits up to 5 seconds and throws TimeoutException if the thread is still running.
        /// The thread field and event are released either way, and a later Stop returns State at
        /// once.
        /// </summary>
        public T Stop()
        {
            // Stop() has been already called
            if (this.WorkerThread == null) return this.State;

            this.EnqueueRequest((s) =>
            {
                this.Continue = false;
                return s;
            });

            try
            {
                if (!WorkerThread.Join(5000)) throw new System.TimeoutException();
            }
            finally
            {
                this.WorkerThread = null;
                this.QueueEvent.Close();
            }

            return State;
        }
        
        /// <summary>
        /// An exception escaping a request or the timeout function ends the loop; it goes to
        /// ExceptionOccurred subscribers, or is rethrown when there are none. A thread abort is
        /// absorbed.
        /// </summary>
        private void SafeThreadLoop()
        {
            try
            {
                this.ThreadLoop();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                if (this.ExceptionOccurred != null)
                    this.ExceptionOccurred(this, new ThreadExceptionOccurredEventArgs(e));
                else
                    throw;
            }
        }

        private void ThreadLoop()
        {
            while (this.Continue)
            {
                // A signaled event means a request is waiting; otherwise TimeoutFunc runs. The
                // timeout is computed from the current state before each wait.
                if (this.QueueEvent.WaitOne(this.ComputeTimeout(State), false))
                    this.State = this.DequeueRequest()(this.State);
                else
                    this.State = this.TimeoutFunc(State);
            }
        }
        
        public void EnqueueRequest(Func<T, T> request)
        {
            // Enqueue and Set share the lock DequeueRequest holds for Dequeue and Reset, so a
            // reset cannot clear the signal for a request added just after the queue was seen
            // empty.
            lock (this)
            {
                this.Requests.Enqueue(request);
                this.QueueEvent.Set();
            }
        }

        private Func<T, T> DequeueRequest()
        {
            Func<T, T> request;

            lock (this)
            {
                request = this.Requests.Dequeue();
                // The event is reset only when the queue is empty, so the next wait returns at
                // once while requests remain.
                if (this.Requests.Count == 0) this.QueueEvent.Reset();
            }

            return request;
        }
    }

    /// <summary>
    /// Carries an exception that escaped the worker loop to ExceptionOccurred handlers.
    /// </summary>
    public class ThreadExceptionOccurredEventArgs : EventArgs
    {
        public readonly Exception Exception;

        public ThreadExceptionOccurredEventArgs(Exception e)
        {
            this.Exception = e;
        }
    }
}
