/*
 * Records sent messages, their result segments and errors in a database file named LISLog.db3
 * under a per-application log folder, and reads them back. Initialize finds that folder through
 * LogUtilities and passes the file path to DataBaseOperations, which every later write and read
 * uses. Each write and read returns at once unless the static UseLog switch, false by default, has
 * been turned on. Writes are static calls. Reads go through the instance returned by GetInstance:
 * they query asynchronously and hand converted LogInfoRecord or LogErrorRecord lists to the
 * delegate assigned to InfoRecordChanged or ErrorRecordChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.IO;
using SELRODEX.LISLib.ASTMMessage;
using SELRODEX.LISLib.HL7Message;
using SELRODEX.LISLib.Common;
using System.ComponentModel;

using System.Windows;
using DatabaseWrapper;

namespace SELRODEX.LISLib.Log
{
    /// <summary>
    /// Static logging calls need no instance; the instance only carries the notifier delegates and
    /// the asynchronous read methods.
    /// </summary>
    public class LISLog
    {
        /// <summary>
        /// Master switch read by every logging and reading method below; until a caller sets UseLog
        /// to true, nothing is written or read.
        /// </summary>
        private static bool _UseLog = false;
        #region Member
        private static LISLog _Instance = null;
        /// <summary>
        /// Guards creation of _Instance in GetInstance, so concurrent first calls all get the same
        /// object.
        /// </summary>
        private static object _LISLogLock = new object();
        #endregion

        //-------------------------------------------------------
        // public method

        public static void Initialize()
        {
            // GetEntryAssembly can return null, for example when the process was started from
            // unmanaged code; LogUtilities then falls back to the current directory.
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            LogUtilities.InitializeLogFileName(entryAssembly);

            // The return value of InitializeLogFileName is not checked; this block makes sure the
            // folder exists before its path is passed on.
            string BasePath =  LogUtilities.LogPath;
            // if log path does not exist, create it here
            if (!Directory.Exists(BasePath))
            {
                Directory.CreateDirectory(BasePath);
            }

            string fileName = "LISLog.db3";
            string path = System.IO.Path.Combine(BasePath, fileName);

            // Runs whatever the value of UseLog, as does Terminate.
            DataBaseOperations.Initialize(path);
        }

        public static void Terminate()
        {
            DataBaseOperations.Terminate();
        }

        public static void LogMessage(string controlid, string sampleid, int status, long timestamp, long elaspedtime)
        {
            if (!UseLog)
                return;

            // The five placeholders are bound by position, so the arguments in the Log call must
            // keep the column order controlid, sampleid, status, timestamp, elaspedtime.
            string sql = "INSERT INTO [MESSAGE] ([controlid],[sampleid],[status],[timestamp],[elaspedtime]) " +
                            "VALUES(?,?,?,?,?)";
            DataBaseOperations.Log(sql, controlid, sampleid, status, timestamp, elaspedtime);
        }

        public static void LogSegment(string controlid, string liscode, string description, string type)
        {
            if (!UseLog)
                return;

            // Segment rows are linked to their message only by controlid; no other key ties them
            // together.
            string sql = "INSERT INTO [SEGMENT] ([controlid],[liscode],[description],[type]) " +
                            "VALUES(?,?,?,?)";
            DataBaseOperations.Log(sql, controlid, liscode, description, type);
        }

        public static void LogError(string controlid, string description, string detail, string message, long timestamp, string sampleid)
        {
            if (!UseLog)
                return;

            string sql = "INSERT INTO [ERROR] ([controlid], [description], [detail], [message], [timestamp], [sampleid] ) " +
                            "VALUES(?,?,?,?,?,?)";

            DataBaseOperations.Log(sql, controlid, description, detail, message, timestamp, sampleid);
        }

        public static void UpdateStatus(String controlid, int status)
        {
            if (!UseLog)
                return;

            // Unlike the inserts, this builds the statement text. Status is an int, so it formats
            // as plain digits, and controlid passes through EscapeSqlText. Every MESSAGE row with
            // this controlid is updated.
            string sql = string.Format("UPDATE [MESSAGE] SET [status] = {0} WHERE [controlid] = '{1}'", status, EscapeSqlText(controlid));
            DataBaseOperations.Excute(sql);
        }

        public static void UpdateElaspedTime(String controlid, int elaspedtime)
        {
            if (!UseLog)
                return;

            // Same pattern as UpdateStatus, but this takes an int while LogMessage stores
            // elaspedtime as a long.
            string sql = string.Format("UPDATE [MESSAGE] SET [elaspedtime] = {0} WHERE [controlid] = '{1}'", elaspedtime, EscapeSqlText(controlid));
            DataBaseOperations.Excute(sql);
        }

        private static string EscapeSqlText(string text)
        {
            // Null becomes an empty string, and each single quote is doubled, which is how SQL
            // writes a quote inside a literal: a'b becomes a''b.
            return (text ?? "").Replace("'", "''");
        }

        internal static void LogInfoRecord(SELRODEX.LISLib.HL7Message.Message Message, int status, long timestamp, long elaspedtime)
        {
            if (!UseLog)
                return;

            string controlid = Message.ControlID;
            string sampleid = Message.SampleID;

            // The message row is written first; the segment rows that follow share its controlid.
            LogMessage(controlid, sampleid, status, timestamp, elaspedtime);

            // A null list means no OBX segments, so only the message row exists, and the inner
            // join in ReadInfo will leave that message out.
            List<Segment> obxSegmentlist = Message.GetMultipleSegment("OBX");
            if (obxSegmentlist == null)
                return;

            foreach (Segment segment in obxSegmentlist)
            {
                // Segments that are not OBX instances are skipped.
                OBX obx = segment as OBX;
                if (obx != null)
                {
                    // In HL7, OBX-3 holds the observation identifier as '^'-separated components:
                    // "GLU^Glucose" gives liscode GLU and description Glucose, while a value with
                    // no '^' gives only a liscode and an empty description.
                    Field field = obx.GetField(3);
                    string[] items = field.Value.Split('^');
                    string liscode = "";
                    string description = "";
                    if (items.Length > 0)
                    {
                        liscode = items[0];
                    }

                    if (items.Length > 1)
                    {
                        description = items[1];
                    }

                    // OBX-2 is the HL7 value type, turned into a display label by ConvertHL7Type.
                    Field typeField = obx.GetField(2);
                    string type = ConvertHL7Type(typeField.Value);

                    LogSegment(controlid, liscode, description, type);
                }
            }
        }

        private static string ConvertHL7Type(string type)
        {
            // NM maps to Statistics, ST to KeyWord and ED to Plot; any other value, null included,
            // maps to Unknown. All four come from the library's Resources class.
            if (type == "NM")
                return Properties.Resources.Statistics;
            else if (type == "ST")
                return Properties.Resources.KeyWord;
            else if (type == "ED")
                return Properties.Resources.Plot;
            else
                return Properties.Resources.Unknown;
        }

        //log TCP/RS232 send message records and response control ids
        internal static void LogInfoRecord(SELRODEX.LISLib.ASTMMessage.Message Message, int status, long timestamp, long elaspedtime)
        {
            if (!UseLog)
                return;
            string controlid = Message.ControlID;
            string sampleid = Message.SampleID;

            LogMessage(controlid, sampleid, status, timestamp, elaspedtime);

            // Null means the message has no records of this kind, so only the message row is
            // written.
            List<Record> records = Message.GetMultipleRecord("R");
            if (records == null)
                return;

            // These are declared outside the loop, so liscode, description and type carry over
            // from one record to the next when they are not reassigned.
            Field field = null;
            string[] items = null;
            string liscode = "";
            string description = "";

            string type = "";

            //ST(TYPE)^Sequence#^Sampleid^Item$(Item 3 could contains multiple items)重复项分隔符~组件分隔符^转义字符\子组件分隔符&
            foreach (Record record in records)
            {

                // A record is read either as R or as M, each supplying its own Type and field 3.
                R r = record as R;
                if (r != null)
                {
                    field = r.GetField(3);
                    type = r.Type;
                }
                M m = record as M;
                if (m != null)
                {
                    field = m.GetField(3);
                    type = m.Type;
                }
                // Example: a field 3 value of "A^1^S01^GLU" splits into four components, so
                // liscode becomes GLU. Description is always empty for these records.
                items = field.Value.Split('^');
                if (items != null)
                {
                    // The LIS code is taken from the fourth component, but only when there are at
                    // least four components; otherwise the code from the previous record is logged
                    // again.
                    if (items.Length > 3)
                    {
                        liscode = items[3];
                        description = "";
                    }
                    LogSegment(controlid, liscode, description, type);
                }

            }
        }

        public static void LogErrorRecord(string controlid, string description, string detail, string message, string sampleid ,long time)
        {
            if (!UseLog)
                return;

            // The wrapper takes sampleid before time, and LogError expects them in the opposite
            // order, so they are swapped here.
            LogError(controlid, description, detail, message, time, sampleid);
        }

        public static void DeleteLog()
        {
            if (!UseLog)
                return;

            // Only the rows are deleted; the three tables themselves remain for later inserts.
            DataBaseOperations.Excute("DELETE FROM MESSAGE");
            DataBaseOperations.Excute("DELETE FROM SEGMENT");
            DataBaseOperations.Excute("DELETE FROM ERROR");
        }

        /// <summary>
        /// Static, so one switch covers every caller in the process.
        /// </summary>
        public static bool UseLog
        {
            get
            {
                return _UseLog;
            }
            set
            {
                _UseLog = value;
            }
        }
        /// <summary>
        /// Get the instance of SELRODEX.LISLib.Log.LISLog
        /// </summary>
        public static LISLog GetInstance()
        {
            lock (_LISLogLock)
            {
                if (_Instance == null)
                {
                    _Instance = new LISLog();
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Private constructor, so GetInstance is the only way to obtain an instance.
        /// </summary>
        private LISLog() 
        { 
        }

        #region delegate
        public delegate void InfoNotifier(List<LogInfoRecord> records);

        public delegate void ErrorNotifier(List<LogErrorRecord> records);
        #endregion
        #region Event
        /// <summary>
        /// The property holds a single delegate slot: assigning with = replaces any earlier
        /// handler, and += on the property combines them.
        /// </summary>
        private InfoNotifier _InfoRecordChanged;

        public InfoNotifier InfoRecordChanged
        {
            get { return _InfoRecordChanged; }
            set { _InfoRecordChanged = value; }
        }

        private ErrorNotifier _ErrorRecordChanged;

        public ErrorNotifier ErrorRecordChanged
        {
            get { return _ErrorRecordChanged; }
            set { _ErrorRecordChanged = value; }
        }

        #endregion

        public void ReadInfo()
        {
            if (!UseLog)
                return;

            // The inner join gives one row per segment and repeats the message columns on each.
            // Messages with no segment rows are dropped, and rows come oldest timestamp first.
            string sql = "SELECT M.[id], M.[controlid], M.[sampleid],  M.[status], M.[timestamp],  M.[elaspedtime],  S.[liscode], S.[description], S.[type] FROM MESSAGE AS M JOIN SEGMENT AS S ON M.[controlid] = S.[controlid] order by M.[timestamp]";
            // Returns before the query finishes; the rows arrive later in OnMessageCompleted.
            DataBaseOperations.ReadAnsync(sql, OnMessageCompleted);
        }

        private void OnMessageCompleted(List<Row> messages)
        {
            try
            {
                List<LogInfoRecord> records = new List<LogInfoRecord>();
                LogInfoRecord record;
                // Indices follow the SELECT list: 0 id (unused), 1 controlid, 2 sampleid, 3
                // status, 4 timestamp, 5 elaspedtime, 6 liscode, 7 description (stored as Item), 8
                // type.
                for (int i = 0; i < messages.Count; i++)
                {
                    Row row = messages[i];
                    record = new LogInfoRecord();
                    record.Controlid = row[1] as string;
                    record.Time = Convert.ToInt64(row[4]);
                    record.Eslapedtime = Convert.ToInt64(row[5]);
                    record.Status = Convert.ToInt32(row[3]);
                    record.Sampleid = row[2] as string;
                    record.Liscode = row[6] as string;
                    record.Item = row[7] as string;
                    record.Type = row[8] as string;

                    records.Add(record);
                }

                // Called even when no rows came back, with an empty list. Because the call sits
                // inside the try, an exception thrown by the subscriber is also caught and only
                // traced.
                if (_InfoRecordChanged != null)
                {
                    _InfoRecordChanged(records);
                }

            }
            catch (System.Exception exp)
            {
                Trace.WriteLine(string.Format("LISLog:OnMessageCompleted exception : {0}", exp.Message));
            }
        }

        public void ReadError()
        {
            if (!UseLog)
                return;

            // With SELECT *, the indices used in OnErrorCompleted depend on the column order of
            // the ERROR table.
            string sql = "SELECT *FROM ERROR";
            DataBaseOperations.ReadAnsync(sql, OnErrorCompleted);
        }

        private void OnErrorCompleted(List<Row> errors)
        {
            List<LogErrorRecord> records = new List<LogErrorRecord>();
            LogErrorRecord record;
            // Indices assume one column at 0 followed by the LogError insert order: controlid,
            // description, detail, message, timestamp, sampleid. There is no try/catch here, so a
            // conversion exception leaves the callback.
            for (int i = 0; i < errors.Count; i++)
            {
                Row row = errors[i];
                record = new LogErrorRecord();
                record.Controlid = row[1] as string;
                record.Description = row[2] as string;
                record.Details = row[3] as string;
                record.Time = Convert.ToInt64(row[5]);
                record.Sampleid = row[6] as string;
                record.Messagetext = row[4] as string;

                records.Add(record);
            }

            if (_ErrorRecordChanged != null)
            {
                _ErrorRecordChanged(records);
            }
        }
        #region public function

        /// <summary>
        /// Milliseconds since dtStart, the Unix epoch, taken from local wall-clock time
        /// (DateTime.Now) rather than UTC. Math.Max turns a clock set before dtStart into 0.
        /// </summary>
        public static long GetCurrentTime()
        {
            DateTime dtStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            TimeSpan toNow = DateTime.Now - dtStart;
            return (long)Math.Max(0.0, toNow.TotalMilliseconds);

        }

        /// <summary>
        /// Inverse of GetCurrentTime: 1000 gives one second after dtStart, with DateTimeKind
        /// Unspecified, so a stored value reads back as the same local time.
        /// </summary>
        public DateTime Int64ToDateTime(long time)
        {
            DateTime dtStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);

            return dtStart.AddMilliseconds(time);

        }
        #endregion
    }

    /// <summary>
    /// Data holder filled by OnErrorCompleted, one per ERROR row; Time holds the stored timestamp
    /// unchanged.
    /// </summary>
    public class LogErrorRecord
    {
        #region Member
        private string _controlid;
        private long _time;
        private string _description;
        private string _details;
        private string _messagetext;
        private string _sampleid;
        #endregion
        #region Property
        public string Controlid
        {
            get { return _controlid; }
            set { _controlid = value; }
        }

        public long Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string Details
        {
            get { return _details; }
            set { _details = value; }
        }

        public string Messagetext
        {
            get { return _messagetext; }
            set { _messagetext = value; }
        }

        public string Sampleid
        {
            get { return _sampleid; }
            set { _sampleid = value; }
        }
        #endregion

    }

    /// <summary>
    /// One row of the MESSAGE–SEGMENT join, so the message fields repeat for each segment, and Item
    /// holds the segment description.
    /// </summary>
    public class LogInfoRecord
    {
        #region Member
        private string _controlid;
        private string _liscode;
        private long _time;
        private string _sampleid;
        private string _item;
        private string _type;

        private int _status;

        private long _eslapedtime;
        #endregion
        #region Property
        public string Controlid
        {
            get
            {
                return _controlid;
            }
            set
            {
                _controlid = value;
            }
        }

        public string Liscode
        {
            get { return _liscode; }
            set { _liscode = value; }
        }

        public long Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public string Sampleid
        {
            get { return _sampleid; }
            set { _sampleid = value; }
        }

        public string Item
        {
            get { return _item; }
            set { _item = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }


        public int Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public long Eslapedtime
        {
            get { return _eslapedtime; }
            set { _eslapedtime = value; }
        }
        #endregion
    }

    /// <summary>
    /// Works out the log folder: InitializeLogFileName sets LogPath, and LISLog.Initialize reads
    /// it.
    /// </summary>
    class LogUtilities
    {
        internal const string CompanyName = "Oblerel Dorvinia";
        internal const string DefaultProductName = "Kaluza";
        internal const string DefaultVersion = "1.0.0.0";

        public static string LogPath
        {
            get;
            internal set;
        }

        //-------------------------------------------------------
        // Internal or Private
        //-------------------------------------------------------
        internal static bool InitializeLogFileName(Assembly assembly)
        {
            // Without an entry assembly, logging uses the current working directory.
            if (assembly == null)
            {
                LogPath = ".";
                return true;
            }

            // Any exception from path lookup or folder creation returns false and leaves LogPath
            // as it was.
            try
            {
                LogPath = GetAppDataPath(assembly);
                Directory.CreateDirectory(LogPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static string GetAppDataPath(Assembly assembly)
        {
            // Get the path for the application specific folder
            string productName = GetProductName(assembly);
            // One specific product name selects the machine-wide CommonApplicationData folder;
            // every other product gets the per-user LocalApplicationData folder.
            string productFolder = Environment.GetFolderPath(productName == "Kaluza for Gallios" ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.LocalApplicationData);
            return PathCombine(productFolder, CompanyName, productName, GetFormattedVersion(assembly));
        }

        internal static String GetProductName(ICustomAttributeProvider assembly)
        {
            if (assembly == null)
                return DefaultProductName;

            // Takes the first AssemblyProductAttribute, inherited ones included; with none,
            // DefaultProductName is used.
            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
            if ((attributes.Length > 0))
            {
                AssemblyProductAttribute product = attributes[0] as AssemblyProductAttribute;
                if (product != null)
                    return product.Product;
            }
            return DefaultProductName;
        }

        private static string PathCombine(params string[] paths)
        {
            string result = "";
            // Folds Path.Combine from an empty start; as with Path.Combine itself, a rooted later
            // part discards everything before it.
            for (int loop = 0; loop < paths.Length; loop++)
            {
                result = System.IO.Path.Combine(result, paths[loop]);
            }
            return result;
        }

        internal static String GetFormattedVersion(Assembly assembly)
        {
            String version;
            try
            {
                var assemblyVersion = assembly.GetName().Version;
                // Writes all four parts, for example 2.3.0.5.
                version = string.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2}.{3}", assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Build, assemblyVersion.Revision);
            }
            catch
            {
                // Reached on any failure, such as a null assembly or a missing version.
                version = DefaultVersion;
            }
            return version;
        }

    }//End of LogUtilities
}
