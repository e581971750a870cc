using System;
using System.Collections.Generic;
using System.ComponentModel;
using DatabaseWrapper;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Text;
using System.Threading;

namespace SELRODEX.Kaluza.Core {
	/// <summary>
	/// Extra exception details to log.
	/// </summary>
	public delegate void ExceptionLoggerMessageHelper(Exception ex, StringBuilder message);

	/// <summary>
	/// Utility methods for managing a log file.
	/// </summary>
	public static class ExceptionLoggerUtilities {
		#region Constants
		/// <summary>
		/// Name under which this schema is registered with SQLiteLogger; it is also used in the
		/// unsupported-version error text.
		/// </summary>
		private const string SchemaName = "ExceptionLoggerUtilities";
		private const string SchemaVersion = "ikz78i7gxgmh7ji48s634sbhb";
		/// <summary>
		/// The name for the company used in storing information in AppData for storage.
		/// </summary>
		internal const string CompanyName = "Oblerel Dorvinia";
		/// <summary>
		/// The product name to use in storing logs in AppData for storage.
		/// </summary>
		internal const string DefaultProductName = "Kaluza";
		/// <summary>
		/// The version number to use in storing logs in Apppdata for storage.
		/// </summary>
		internal const string DefaultVersion = "1.0.0.0";
		#endregion
		#region Fields
		/// <summary>
		/// Set only by UpgradeDB after the tables exist; until then LogErrors and LogVersionInfo
		/// silently skip the database write.
		/// </summary>
		private static bool IsSchemaActive;
		#region Descriptions
		/// <summary>
		/// Indexed directly by a Win32_SystemEnclosure chassis type code, so entry order must match
		/// the code values; index 0 is an empty placeholder and codes past the end decode to an
		/// empty string.
		/// </summary>
		private static readonly string[] ChassisDescriptions = {
			// Devices
			"",
			"Other",
			"Unknown",
			"Desktop",
			"Low Profile Desktop",
			"Pizza Box ",
			"Mini Tower",
			"Tower",
			"Portable",
			"Laptop",
			"Notebook",
			"Hand Held",
			"Docking Station",
			"All in One",
			"Sub Notebook",
			"Space-Saving",
			"Lunch Box ",
			// Enclosures
			"Main System Chassis",
			"Expansion Chassis",
			"SubChassis",
			"Bus Expansion Chassis",
			"Peripheral Chassis",
			"Storage Chassis",
			"Rack Mount Chassis",
			"Sealed-Case PC"
		};
		#endregion
		#region Generated fields
		/// <summary>
		/// Run in order for every exception message; a helper that throws is skipped and does not
		/// stop the others.
		/// </summary>
		internal static readonly List<ExceptionLoggerMessageHelper> Helpers = new List<ExceptionLoggerMessageHelper>();
		private static object Lock = new object();
		#endregion
		#endregion
		#region Methods
		#region Logging
		/// <summary>
		/// Registers the exception logging schema with the SQLite logger.
		/// </summary>
		public static void RegisterLogger() {
			SQLiteLogger.Register(SchemaName, SchemaVersion, UpgradeDB);
		}

		/// <summary>
		/// Tables use IF NOT EXISTS, but the prune triggers are TEMPORARY and so belong to this
		/// connection only.
		/// </summary>
		private static void CreateDB(SQLiteDatabase db) {
			db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS [errors]([timestamp] INTEGER, [message] TEXT)");
			db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS [version_info]([timestamp] INTEGER, [date] TEXT, [version] TEXT, [memory] INTEGER, [os_version] TEXT, [os_arch] TEXT, [os_language] INTEGER, [locale] TEXT, [machine] TEXT)");
			// Triggers that keep the tables from growing without limit
			db.ExecuteNonQuery("CREATE TEMPORARY TRIGGER [prune_errors] AFTER INSERT ON [errors] BEGIN DELETE FROM [errors] WHERE ROWID <= last_insert_rowid() - 100; END");
			// Keeps about the last 1000 version rows; each insert deletes rows whose ROWID is 1000
			// or more below the new one, e.g. inserting ROWID 1500 removes rows 1 through 500. The
			// errors trigger above keeps about 100 the same way.
			db.ExecuteNonQuery("CREATE TEMPORARY TRIGGER [prune_version_info] AFTER INSERT ON [version_info] BEGIN DELETE FROM [version_info] WHERE ROWID <= last_insert_rowid() - 1000; END");
			CreateDBHook(db);
		}

		/// <summary>
		/// Errors are written to the database only after the schema is active.
		/// </summary>
		private static void LogErrors(DateTime timestamp, string message) {
			if(IsSchemaActive) {
				SQLiteLogger.Log("INSERT INTO [errors]([timestamp],[message]) VALUES(?,?)", SQLiteLogger.WriteTimestamp(timestamp), message);
			}
		}

		private static void LogVersionInfo(DateTime timestamp, string date, string version, long memory, string osVersion, string osArch, long osLanguage, string locale, string machine) {
			if (IsSchemaActive) {
				SQLiteLogger.Log("INSERT INTO [version_info]([timestamp],[date],[version],[memory],[os_version],[os_arch],[os_language],[locale],[machine]) VALUES(?,?,?,?,?,?,?,?,?)", SQLiteLogger.WriteTimestamp(timestamp), date, version, memory, osVersion, osArch, osLanguage, locale, machine);
			}
		}

		/// <summary>
		/// Only a missing schema version (null) is handled: the tables are created and logging is
		/// switched on. Any stored version throws, so a schema change needs a new case here.
		/// </summary>
		private static void UpgradeDB(SQLiteDatabase db, string version) {
			switch (version) {
				case null:
					CreateDB(db);
					IsSchemaActive = true;
					return;
				default:
					throw new NotSupportedException(Invariant.Format("Unsupported DB version: {0} {1}", SchemaName, version));
			}
		}

		#endregion
		#region Operating System info
		/// <summary>
		/// Everything here is captured once per process. The entry assembly may be null, and the
		/// name, location and log path fall back to defaults in that case. The WMI initializers
		/// catch their own failures, so a failed query leaves its properties at their defaults.
		/// </summary>
		static ExceptionLoggerUtilities() {
			Version = VersionUtilities.VersionToString();
			CommandLine = Environment.CommandLine;
			MachineName = Environment.MachineName;
			OperatingSystemVersion = System.Environment.OSVersion.VersionString;
			ProcessorCount = System.Environment.ProcessorCount;
			ClrVersion = System.Environment.Version.ToString(4);
			InitializeOperatingSystemInfo();
			InitializeDeviceInfo();
			InitializeProcessorInfo();
			InitializeComputerInfo();
			Assembly assembly = Assembly.GetEntryAssembly();
			InitializeNameAndLocation(assembly);
			// Runs after InitializeNameAndLocation because the log name is built from Location,
			// and it sets LogDate, which the name also uses.
			InitializeLogFileName(assembly);
		}

		/// <summary>
		/// Adds a helper that appends extra details to logged exception messages.
		/// </summary>
		/// <param name="helper">The helper to add.</param>
		/// <exception cref="ArgumentNullException"><paramref name="helper"/> must not be <see langword="null"/>.</exception>
		public static void AddHelper(ExceptionLoggerMessageHelper helper) {
			// Helpers is a plain List with no lock, so adding helpers while a message is being
			// formatted on another thread is not guarded.
			if (helper == null) {
				throw new ArgumentNullException(nameof(helper));
			}
			Helpers.Add(helper);
		}

		/// <summary>
		/// Tells you the date of the current log file.
		/// <para>The value is usually <see cref="DateTime.Now"/>, but is stored to keep log files consistent during run time.</para>
		/// </summary>
		internal static DateTime LogDate {
			get;
			set;
		}

		/// <summary>
		/// The directory on the user's machine where the log files reside.
		/// </summary>
		public static string LogPath {
			get;
			internal set;
		}

		/// <summary>
		/// The name of the log file.
		/// </summary>
		internal static string LogName {
			get {
				// Example: Location "C:\App\Kaluza.exe" and LogDate 2 March, 09:05 give
				// "Kaluza-YYYYMMDD-0905.log" with that date filled in. The hour and minute come
				// from when LogDate was last set, so a new file starts only at startup or when
				// RollLogFile sees a new day.
				return Path.GetFileNameWithoutExtension(ExceptionLoggerUtilities.Location) + string.Format(System.Globalization.CultureInfo.CurrentCulture, "-{0:D4}{1:D2}{2:D2}-{3:D2}{4:D2}.log", LogDate.Year, LogDate.Month, LogDate.Day, LogDate.Hour, LogDate.Minute);
			}
		}

		/// <summary>
		/// The log file path. 
		/// <para>The log file will be <c>Kaluza-YYYYMMDD-HHMM.log</c> in the app data folder.</para>
		/// </summary>
		public static string LogFile {
			get {
				return Path.Combine(LogPath, LogName);
			}
		}

		/// <summary>
		/// The name of the currently executing assembly.
		/// <para>You should probably call <see cref="InitializeNameAndLocation"/> before reading.</para>
		/// </summary>
		public static string Name {
			get;
			private set;
		}

		/// <summary>
		/// The location of the currently executing assembly.
		/// <para>You should probably call <see cref="InitializeNameAndLocation"/> before reading.</para>
		/// </summary>
		public static string Location {
			get;
			private set;
		}

		/// <summary>
		/// The version of the currently executing assembly, typically in the form <c>A.B.C.D</c>.
		/// </summary>
		public static string Version {
			get;
			private set;
		}

		#region System.Environment
		/// <summary>
		/// The values of <see cref="Environment.CommandLine"/> for this application instance.
		/// </summary>
		public static string CommandLine {
			get;
			private set;
		}

		/// <summary>
		/// The values of <see cref="Environment.MachineName"/> for this machine.
		/// </summary>
		public static string MachineName {
			get;
			private set;
		}

		/// <summary>
		/// The values of <see cref="Environment.OSVersion"/>.<see cref="OperatingSystem.VersionString"/> for this machine.
		/// </summary>
		public static string OperatingSystemVersion {
			get;
			private set;
		}

		/// <summary>
		/// The values of <see cref="Environment.ProcessorCount"/> for this machine.
		/// </summary>
		public static int ProcessorCount {
			get;
			private set;
		}

		/// <summary>
		/// The values of <see cref="Environment.Version"/>.ToString(4).
		/// </summary>
		public static string ClrVersion {
			get;
			private set;
		}
		#endregion

		#region Device Info
		/// <summary>
		/// The hardware description included in each log entry.
		/// </summary>
		public static string Hardware {
			get;
			set;
		}

		/// <summary>
		/// The values of <c>Win32_VideoController.Description</c> for this machine.
		/// </summary>
		public static IList<string> Devices {
			get;
			private set;
		}
		#endregion

		#region Operating System Info
		/// <summary>
		/// The values of <c>Win32_OperatingSystem.TotalVisibleMemorySize</c> for this machine.
		/// </summary>
		public static int TotalVisibleMemorySize {
			get;
			private set;
		}

		/// <summary>
		/// The values of <c>Win32_OperatingSystem.OSLanguage</c> for this machine.
		/// </summary>
		public static int OperatingSystemLanguage {
			get;
			private set;
		}

		/// <summary>
		/// The values of <c>Win32_OperatingSystem.ServicePackMajorVersion</c> for this machine.
		/// </summary>
		public static int ServicePackMajorVersion {
			get;
			private set;
		}

		/// <summary>
		/// The values of <c>Win32_OperatingSystem.ServicePackMinorVersion</c> for this machine.
		/// </summary>
		public static int ServicePackMinorVersion {
			get;
			private set;
		}

		/// <summary>
		/// The values of <c>Win32_OperatingSystem.OperatingSystemSKU</c> for this machine.
		/// </summary>
		public static int OperatingSystemSku {
			get;
			private set;
		}

		/// <summary>
		/// The values of <c>Win32_OperatingSystem.OSArchitecture</c> for this machine.
		/// </summary>
		public static string OperatingSystemArchitecture {
			get;
			private set;
		}

		/// <summary>
		/// The values of <c>Win32_OperatingSystem.Locale</c> for this machine.
		/// </summary>
		public static string Locale {
			get;
			private set;
		}
		#endregion

		#region Processor Info
		/// <summary>
		/// The values of <c>Win32_Processor.Manufacturer</c> for this machine.
		/// </summary>
		public static string CpuManufacturer {
			get;
			private set;
		}

		/// <summary>
		/// The values of <c>Win32_Processor.Name</c> for this machine.
		/// </summary>
		public static string CpuName {
			get;
			private set;
		}

		/// <summary>
		/// The values of <c>Win32_Processor.Description</c> for this machine.
		/// </summary>
		public static string CpuDescription {
			get;
			private set;
		}
		#endregion

		#region Computer System Info
		/// <summary>
		/// The values of <c>Win32_ComputerSystem.Manufacturer</c> for this machine.
		/// </summary>
		public static string ComputerManufacturer {
			get;
			private set;
		}

		/// <summary>
		/// The values of <c>Win32_ComputerSystem.Model</c> for this machine.
		/// </summary>
		public static string ComputerModel {
			get;
			private set;
		}

		/// <summary>
		/// The values of <c>Win32_SystemEnclosure.ChassisTypes</c> for this machine.
		/// </summary>
		public static string ComputerChassis {
			get;
			private set;
		}
		#endregion
		#endregion

		/// <summary>
		/// Add a log entry in a lock.
		/// </summary>
		/// <param name="getMessage">The function used to load the formatted error message on the exception logging activity as text.</param>
		private static void AppendToLogFile(Func<string> getMessage) {
			// The lock serializes the database write, the log roll and the file append across
			// threads. All errors are swallowed so that logging never throws into the caller.
			lock (Lock) {
				try {
					// The message is built inside the lock and the try, so a formatting failure is
					// swallowed along with write failures.
					string content = getMessage();
					try {
						// A database failure must not stop the file write that follows.
						LogErrors(DateTime.UtcNow, content);
					} catch {}
					// The roll is checked before LogFile is read, so an entry written after
					// midnight goes into a new file.
					RollLogFile();
					// Recreates the folder in case it was removed after startup; this does nothing
					// if it already exists.
					Directory.CreateDirectory(LogPath);
					using (StreamWriter writer = File.AppendText(LogFile)) {
						writer.Write(content);
					}
				} catch {}
			}
		}

		/// <summary>
		/// Add a log entry with exception information in a lock.
		/// </summary>
		/// <param name="ex">Exception information to be available about the logging activity.</param>
		public static void AppendExceptionToLogFile(this Exception ex) {
			AppendToLogFile(() => GetLogFormattedExceptionMessage(ex));
		}

		/// <summary>
		/// Add a log entry with warning information in a lock.
		/// </summary>
		/// <param name="text">Warning information to be available about the logging activity.</param>
		public static void AppendWarningToLogFile(string text) {
			AppendToLogFile(() => GetLogFormattedWarningMessage(text));
		}

		/// <summary>
		/// Appends common prefix information to a logging activity to a string builder.
		/// </summary>
		/// <param name="message">The error message on which to build the log information on.</param>
		internal static void AppendLogPrefix(StringBuilder message) {
			message.Append(Environment.NewLine);
			message.Append(Environment.NewLine);
			message.Append(@"Kaluza Version=");
			message.Append(Version);
			message.Append(Environment.NewLine);
			message.Append(@"Name=");
			message.Append(Name);
			message.Append(Environment.NewLine);
			message.Append(@"Location=");
			message.Append(Location);
			message.Append(Environment.NewLine);
			message.Append(@"Date=");
			message.Append(DateTime.Now);
			message.Append(Environment.NewLine);
			message.Append(@"Command Line=");
			message.Append(CommandLine);
			message.Append(Environment.NewLine);
			message.Append(@"Current Directory=");
			message.Append(Environment.CurrentDirectory);
			message.Append(Environment.NewLine);
			message.Append(@"Machine Name=");
			message.Append(MachineName);
			message.Append(Environment.NewLine);
			message.Append(@"OS Version=");
			message.Append(OperatingSystemVersion);
			message.Append(Environment.NewLine);
			message.Append(@"OS Architecture=");
			message.Append(OperatingSystemArchitecture);
			message.Append(Environment.NewLine);
			message.Append(@"Service Pack Major Version=");
			message.Append(ServicePackMajorVersion.ToString(CultureInfo.CurrentCulture));
			message.Append(Environment.NewLine);
			message.Append(@"Service Pack Minor Version=");
			message.Append(ServicePackMinorVersion.ToString(CultureInfo.CurrentCulture));
			message.Append(Environment.NewLine);
			message.Append(@"OS Language=");
			message.Append(OperatingSystemLanguage.ToString(CultureInfo.CurrentCulture));
			message.Append(Environment.NewLine);
			message.Append(@"Locale=");
			message.Append(Locale);
			message.Append(Environment.NewLine);
			message.Append(@"Computer Manufacturer=");
			message.Append(ComputerManufacturer);
			message.Append(Environment.NewLine);
			message.Append(@"Computer Model=");
			message.Append(ComputerModel);
			message.Append(Environment.NewLine);
			message.Append(@"Computer Chassis=");
			message.Append(ComputerChassis);
			message.Append(Environment.NewLine);
			message.Append(@"Processor Count=");
			message.Append(ProcessorCount);
			message.Append(Environment.NewLine);
			message.Append(@"Processor Manufacturer=");
			message.Append(CpuManufacturer);
			message.Append(Environment.NewLine);
			message.Append(@"Processor Name=");
			message.Append(CpuName);
			message.Append(Environment.NewLine);
			message.Append(@"Processor Description=");
			message.Append(CpuDescription);
			message.Append(Environment.NewLine);
			message.Append(@"CLR Version=");
			message.Append(ClrVersion);
			message.Append(Environment.NewLine);
			message.Append(@"Working Set Size=");
			message.Append(Environment.WorkingSet.ToString(CultureInfo.CurrentCulture));
			message.Append(Environment.NewLine);
			message.Append(@"Total Visible Memory Size=");
			message.Append(TotalVisibleMemorySize.ToString(CultureInfo.CurrentCulture));
			message.Append(Environment.NewLine);
			message.Append(@"Hardware=");
			message.Append(Hardware);
			// Devices is null if the video controller query failed before assigning it, and no
			// device lines are written then.
			foreach (string device in Devices ?? new string[0]) {
				message.Append(Environment.NewLine);
				message.Append(@"Device=");
				message.Append(device);
			}
		}

		/// <summary>
		/// Gets the formatted message for an exception for reporting that goes with all logging activities.
		/// </summary>
		/// <param name="ex">The exception where log information is needed from.</param>
		/// <returns>The formatted log information for an exception.</returns>
		public static string GetLogFormattedExceptionMessage(Exception ex) {
			StringBuilder message = new StringBuilder();
			try {
				GetLogFormattedExceptionMessage(message, ex);
				// For AbortActionException the wrapped OriginalException gets its own full block,
				// including a repeated prefix, after the outer chain.
				switch (ex) {
					case AbortActionException abort:
						GetLogFormattedExceptionMessage(message, abort.OriginalException);
						break;
				}
				return message.ToString();
			} catch {
				// An empty string means formatting failed; AppendToLogFile then writes nothing
				// useful but still rolls the file.
				return string.Empty;
			}
		}

		/// <summary>
		/// Transforms information into a formatted message for an exception for reporting that goes with all logging activities.
		/// </summary>
		/// <param name="ex">The exception where log information is needed from.</param>
		/// <param name="message">The error message on which to build the log information on.</param>
		internal static void GetLogFormattedExceptionMessage(StringBuilder message, Exception ex) {
			message.Append(Environment.NewLine);
			message.Append(Environment.NewLine);
			message.Append(@"Exception:");
			AppendLogPrefix(message);
			RunHelpers(ex, message);
			// Walks the InnerException chain from outermost to innermost.
			while (ex != null) {
				message.Append(Environment.NewLine);
				message.Append(Environment.NewLine);
				message.Append(@"Type=");
				message.Append(ex.GetType().FullName);
				message.Append(Environment.NewLine);
				message.Append(Environment.NewLine);
				message.Append(@"Message=");
				// Prefixes each line of a multi-line message with "Message=" so that every line
				// stays tagged in the log.
				message.Append(ex.Message.Replace(Environment.NewLine, Environment.NewLine + @"Message="));
				message.Append(Environment.NewLine);
				message.Append(Environment.NewLine);
				message.Append(@"Stack:");
				message.Append(Environment.NewLine);
				message.Append(ex.StackTrace);
				ex = ex.InnerException;
			}
		}

		/// <summary>
		/// Gets the formatted message for a warning for reporting that goes with all logging activities.
		/// </summary>
		/// <param name="text">The text where log information is needed from.</param>
		/// <returns>The formatted log information for a warning.</returns>
		public static string GetLogFormattedWarningMessage(string text) {
			StringBuilder message = new StringBuilder();
			try {
				message.Append(Environment.NewLine);
				message.Append(Environment.NewLine);
				message.Append(@"Warning:");
				AppendLogPrefix(message);
				message.Append(Environment.NewLine);
				message.Append(@"Message=");
				message.Append(text);
				return message.ToString();
			} catch {
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns false if any helper threw. The caller does not check the result.
		/// </summary>
		internal static bool RunHelpers(Exception ex, StringBuilder formattedLogMessage) {
			bool retValue = true;
			foreach (ExceptionLoggerMessageHelper helper in ExceptionLoggerUtilities.Helpers) {
				try {
					helper(ex, formattedLogMessage);
				} catch {
					retValue = false;
				}
			}
			return retValue;
		}

		internal static bool InitializeDeviceInfo() {
			List<string> devices = new List<string>();
			try {
				var managementScope = new ManagementScope(@"root\CIMV2");
				var selectQuery = new SelectQuery("Win32_VideoController");
				var managementObjectSearcher = new ManagementObjectSearcher(managementScope, selectQuery);

				foreach (ManagementBaseObject mo in managementObjectSearcher.Get()) {
					// One-element array so the lambdas below can update the same string.
					string[] device = { string.Empty };

					AssignPropertyValue(mo, "Description", value => device[0] = value.ToString());
					// Controllers with no description are left out of the list.
					if (string.IsNullOrEmpty(device[0])) {
						continue;
					}

					AssignPropertyValue(mo, "DriverVersion", value => device[0] = string.Concat(device[0], " [version ", value, "]"));

					ManagementBaseObject m = mo;
					// Resolution is added only when both the width and the height are present.
					AssignPropertyValue(m, "CurrentHorizontalResolution", width => {
						AssignPropertyValue(m, "CurrentVerticalResolution", height => device[0] = string.Concat(device[0], " (@ ", width, "x", height, ")"));
					});
					devices.Add(device[0]);
				}
				Devices = devices.AsReadOnly();
				return true;
			} catch {
				return false;
			}
		}

		internal static bool InitializeOperatingSystemInfo() {
			try {
				var managementScope = new ManagementScope(@"root\CIMV2");
				var selectQuery = new SelectQuery("Win32_OperatingSystem");
				var managementObjectSearcher = new ManagementObjectSearcher(managementScope, selectQuery);

				foreach (ManagementBaseObject mo in managementObjectSearcher.Get()) {
					// WMI reports these as unsigned types; each value must be unboxed to its exact
					// type before narrowing. TotalVisibleMemorySize is in kilobytes and wraps if
					// it exceeds int.MaxValue.
					AssignPropertyValue(mo, "TotalVisibleMemorySize", value => TotalVisibleMemorySize = (int)(ulong)value);
					AssignPropertyValue(mo, "OSLanguage", value => OperatingSystemLanguage = (int)(uint)value);
					AssignPropertyValue(mo, "ServicePackMajorVersion", value => ServicePackMajorVersion = (ushort)value);
					AssignPropertyValue(mo, "ServicePackMinorVersion", value => ServicePackMinorVersion = (ushort)value);
					AssignPropertyValue(mo, "Locale", value => Locale = value.ToString());
					AssignPropertyValue(mo, "OperatingSystemSKU", value => OperatingSystemSku = (int)(uint)value);
					AssignPropertyValue(mo, "OSArchitecture", value => OperatingSystemArchitecture = value.ToString());
				}
				return true;
			} catch {
				return false;
			}
		}

		internal static bool InitializeProcessorInfo() {
			try {
				var managementScope = new ManagementScope(@"root\CIMV2");
				var selectQuery = new SelectQuery("Win32_Processor");
				var managementObjectSearcher = new ManagementObjectSearcher(managementScope, selectQuery);

				foreach (ManagementBaseObject mo in managementObjectSearcher.Get()) {
					AssignPropertyValue(mo, "Manufacturer", value => CpuManufacturer = value.ToString());
					AssignPropertyValue(mo, "Name", value => CpuName = value.ToString());
					AssignPropertyValue(mo, "Description", value => CpuDescription = value.ToString());
				}
				return true;
			} catch {
				return false;
			}
		}

		internal static bool InitializeComputerInfo() {
			try {
				var managementScope = new ManagementScope(@"root\CIMV2");
				var selectQuery = new SelectQuery("Win32_ComputerSystem");
				var managementObjectSearcher = new ManagementObjectSearcher(managementScope, selectQuery);

				foreach (ManagementBaseObject mo in managementObjectSearcher.Get()) {
					AssignPropertyValue(mo, "Manufacturer", value => ComputerManufacturer = value.ToString());
					AssignPropertyValue(mo, "Model", value => ComputerModel = value.ToString());
				}

				selectQuery = new SelectQuery("Win32_SystemEnclosure");
				managementObjectSearcher = new ManagementObjectSearcher(managementScope, selectQuery);

				// ChassisTypes is an array; only its first entry is decoded, so the return inside
				// the loop stops it after one item.
				foreach (ManagementObject mo in managementObjectSearcher.Get()) {
					AssignPropertyValue(mo, "ChassisTypes", value => {
						var values = (ushort[])value;
						foreach (var chassisType in values) {
							ComputerChassis = DecodeChassisType(chassisType);
							return;
						}
					});
				}
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Missing properties and null values leave the target untouched. An exception thrown by
		/// assign is caught here too and reported as false.
		/// </summary>
		internal static bool AssignPropertyValue(ManagementBaseObject o, string key, Action<object> assign) {
			try {
				var value = o.GetPropertyValue(key);
				if (value != null) {
					assign(value);
				}
				return true;
			} catch (Exception) {
				return false;
			}
		}

		internal static string DecodeChassisType(int chassisType) {
			// Guards the table lookup; unknown or out-of-range codes decode to an empty string
			// instead of throwing.
			if (chassisType < 0 || chassisType >= ChassisDescriptions.Length) {
				return string.Empty;
			}

			return ChassisDescriptions[chassisType];
		}

		internal static string GetProductName(ICustomAttributeProvider assembly) {
			if (assembly == null) {
				return DefaultProductName;
			}
			object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
			if (attributes.Length > 0) {
				// Only the first product attribute is used.
				if (attributes[0] is AssemblyProductAttribute attribute) {
					return attribute.Product;
				}
			}
			return DefaultProductName;
		}

		public static string GetProductName() {
			return GetProductName(Assembly.GetEntryAssembly());
		}

		internal static string GetFormattedVersion(Assembly assembly) {
			try {
				// A null assembly makes this throw, which returns DefaultVersion. A missing
				// version would make it throw as well.
				Version version = assembly.GetName().Version;
				return string.Format(CultureInfo.CurrentCulture, @"{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
			} catch {
				return DefaultVersion;
			}
		}

		internal static string GetAppDataPath(Assembly assembly) {
			string productName = GetProductName(assembly);
			// This one product name stores logs in the machine-wide data folder; every other
			// product uses the per-user local folder.
			string rootPath = System.Environment.GetFolderPath(productName == @"Kaluza for Gallios" ? System.Environment.SpecialFolder.CommonApplicationData : System.Environment.SpecialFolder.LocalApplicationData);
			return PathCombine(rootPath, CompanyName, productName, GetFormattedVersion(assembly));
		}

		private static string PathCombine(params string[] paths) {
			string path = @"";
			for (int i = 0; i < paths.Length; i++) {
				path = Path.Combine(path, paths[i]);
			}
			return path;
		}

		internal static void InitializeNameAndLocation(Assembly assembly) {
			if (assembly != null) {
				Name = assembly.FullName;
				Location = assembly.Location;
			} else {
				Name = DefaultProductName;
				// Relative fallback path; only its file name matters for LogName.
				Location = @".\" + Name + @".exe";
			}
		}

		internal static bool InitializeLogFileName(Assembly assembly) {
			LogDate = DateTime.Now;
			if (assembly == null) {
				// With no entry assembly, logs go to the current directory and no folder is
				// created.
				LogPath = ".";
				return true;
			}
			try {
				LogPath = GetAppDataPath(assembly);
				Directory.CreateDirectory(LogPath);
				return true;
			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Internal use only; Change the log file if the day has changed.
		/// </summary>
		internal static void RollLogFile() {
			DateTime now = DateTime.Now;
			// Only a change of calendar day starts a new file; the new file name takes the hour
			// and minute of the first write that day.
			if (now.Year != LogDate.Year || now.Month != LogDate.Month || now.Day != LogDate.Day) {
				LogDate = now;
			}
		}

		/// <summary>
		/// Determines whether or not the specified <see cref="Win32Exception"/> is degenerate.
		/// </summary>
		/// <param name="ex">The <see cref="Win32Exception"/> that may be degenerate.</param>
		/// <returns><see langword="true"/> if the <see cref="Win32Exception"/> is degenerate; otherwise <see langword="false"/>.</returns>
		public static bool IsDegenerateWin32Exception(Win32Exception ex) {
			// A NativeErrorCode of 0 means no Win32 error was recorded.
			return ex != null && ex.NativeErrorCode == 0;
		}
		#endregion

		private static void CreateDBHook(SQLiteDatabase db) {
			db.ExecuteNonQuery("CREATE INDEX IF NOT EXISTS errors_timestamp on errors(timestamp)");
			db.ExecuteNonQuery("CREATE INDEX IF NOT EXISTS version_info_timestamp on version_info(timestamp)");
		}

		internal static void LogVersionInfo() {
			DateTime now = DateTime.UtcNow;
			// The timestamp column holds UTC; the date text is the same moment in local time,
			// formatted with fixed separators.
			LogVersionInfo(now, Invariant.Format("{0:yyyy'-'MM'-'dd' 'HH':'mm':'ss}", now.ToLocalTime()), Version, TotalVisibleMemorySize, OperatingSystemVersion, OperatingSystemArchitecture, OperatingSystemLanguage, Locale, MachineName);
		}
	}
}
