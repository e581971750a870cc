/*
 * Turns Sentinel Admin API status codes into LicenseException objects that carry a localized user
 * message and a diagnostics text. The type initializer fills a static table once, mapping each
 * handled AdminStatus to a MessageEntry. Each entry holds the message type, the localized resource
 * string, the API's own description and a troubleshooting hint. ToException looks the status up in
 * that table and builds the exception from the entry. Statuses missing from the table fall back to
 * a generic Terminal message whose diagnostics name the status. The converter only builds
 * exceptions; throwing them is left to the caller.
 */
using SELRODEX.License.Licensing;
using System.Collections.Generic;

namespace SELRODEX.License.Admin.Internal
{
    /// <summary>
    /// Used only through its static members. All state lives in the static table, so nothing is
    /// held per instance.
    /// </summary>
    internal class AdminStatus2LicenseExceptionConverter
    {
        /// <summary>
        /// Maps each AdminStatus to its prepared MessageEntry. It is written only in the static
        /// constructor and only read by ToException afterwards, so its contents stay fixed once the
        /// type is initialized.
        /// </summary>
        private static Dictionary<SafeNet.Sentinel.AdminStatus, MessageEntry> _DictAdminStatus2MessageEntry;

        /// <summary>
        /// Runs once, before the first use of ToException, and registers one entry per handled
        /// status. Dictionary.Add throws on a key that is already present. Registering the same
        /// status twice would therefore make this initializer fail, and every later use of the type
        /// would raise a TypeInitializationException. Only API_STATUS_OK and
        /// API_STATUS_SCOPE_RESULTS_EMPTY are Terminal; every other entry is an Alert. Several
        /// statuses share one resource string: ten API-misuse codes point to
        /// AdminStatus_ProgramErrorCommon, and two integrated-manager codes share
        /// AdminStatus_LocalOnly_And_NoIntegratedLm.
        /// </summary>
        static AdminStatus2LicenseExceptionConverter()
        {
            // Each MessageEntry repeats its own key as the first constructor argument. The key and
            // the entry's LdkAdminStatus must stay identical when a row is added or edited,
            // because the diagnostics text prints the entry's copy rather than the dictionary key.
            _DictAdminStatus2MessageEntry =
                new Dictionary<SafeNet.Sentinel.AdminStatus, MessageEntry>();

            // API_STATUS_OK 
            // Request was successfully completed.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_OK,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_OK,
                LicenseMessageType.Terminal,
                Properties.Resources.AdminStatus_StatusOK,
                "Request was successfully completed.",
                "NA"));

            // API_STATUS_INSUFFICIENT_MEMORY 
            // System is out of memory.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_INSUFFICIENT_MEMORY,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_INSUFFICIENT_MEMORY,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_InsufMem,
                "System is out of memory.",
                "NA"));

            // API_STATUS_CONTEXT_CORRUPT 
            // The License Manager context is corrupt or contains invalid data.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_CONTEXT_CORRUPT,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_CONTEXT_CORRUPT,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_InvalidContext,
                "The License Manager context is corrupt or contains invalid data.",
                "LDK License Manager Service was out of memory."));

            // API_STATUS_LM_NOT_FOUND 
            // The specified License Manager could not be found.
            // Message: Cannot find the LDK License Manager Service (hasplms.exe).
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_LM_NOT_FOUND,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_LM_NOT_FOUND,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_LmNotFound,
                "The specified License Manager could not be found.",
                "Cannot find the LDK License Manager Service (hasplms.exe)."));

            // API_STATUS_LM_TOO_OLD 
            // The specified License Manager was found, 
            // but it is an earlier version that does not support Sentinel Admin API functions.
            // 
            // The LMS(LDK License Manager Service) is too old, please check LMS version.                        
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_LM_TOO_OLD,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_LM_TOO_OLD,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_LmTooOld,
                "The specified License Manager was found, but it is an earlier version that does not support Sentinel Admin API functions.",
                "LMS(LDK License Manager Service) is too old, please check LMS(hsaplms.exe) version. the current product version shall 17.2.1.51259 or higher."));

            // API_STATUS_LOCAL_NW_ERROR 
            // An error occurred while the API was initializing the local network interface.
            // Message: LMS failed to initialize local network interface.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_LOCAL_NW_ERROR,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_LOCAL_NW_ERROR,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_LocalNetWorkError,
                "An error occurred while the API was initializing the local network interface.",
                "LMS failed to initialize local network interface."));


            // API_STATUS_METHOD_NOT_ALLOWED_REMOTE 
            // Internal Error: Method processed locally was forwarded to network.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_METHOD_NOT_ALLOWED_REMOTE,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_METHOD_NOT_ALLOWED_REMOTE,
                LicenseMessageType.Alert,                
                Properties.Resources.AdminStatus_LocalOnly_And_NoIntegratedLm,
                "Internal Error: Method processed locally was forwarded to network.",
                "NA"));


            // API_STATUS_INTEGRATED_LM_NOT_ALLOWED
            // In standalone Admin API only: 
            //     Context was created to address the Integrated License Manager (sntl_integrated_lm). 
            //     However, the Integrated License Manager is only available with the Integrated Admin API.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_INTEGRATED_LM_NOT_ALLOWED,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_INTEGRATED_LM_NOT_ALLOWED,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_LocalOnly_And_NoIntegratedLm,
                "In standalone Admin API only: Context was created to address the Integrated License Manager (sntl_integrated_lm). However, the Integrated License Manager is only available with the Integrated Admin API.",
                "NA"));

            // API_STATUS_UPDATE_ERROR
            // Error applying an update (see reply for further explanation).
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_UPDATE_ERROR,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_UPDATE_ERROR,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_UpdateError,
                "Error applying an update (see reply for further explanation).",
                "NA"));

            // API_STATUS_DOT_NET_PROXY_OUT_OF_DATE
			// .NET DLL found broken.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_DOT_NET_PROXY_OUT_OF_DATE,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_DOT_NET_PROXY_OUT_OF_DATE,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_DotNetDllBroken,
                ".NET DLL found broken.",
                "Lms .net DLL are broken."));


            // API_STATUS_PROGRAM_ERROR_IN_XML
            // The XML request code contains errors. See the resulting information XML for details.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_PROGRAM_ERROR_IN_XML,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_PROGRAM_ERROR_IN_XML,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_ProgramErrorCommon,
                "The XML request code contains errors. See the resulting information XML for details.",
                "Wrong using AdminApi."));

            // API_STATUS_SCOPE_ERROR
            // The scope definition in the <haspscope> block contains an error.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_SCOPE_ERROR,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_SCOPE_ERROR,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_ProgramErrorCommon,
                "The scope definition in the <haspscope> block contains an error.",
                "Wrong using AdminApi."));

            // API_STATUS_ILLEGAL_VALUE
            // An XML element tried to set an illegal value.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_ILLEGAL_VALUE,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_ILLEGAL_VALUE,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_ProgramErrorCommon,
                "An XML element tried to set an illegal value.",
                "Wrong using AdminApi."));

            // API_STATUS_READONLY_VALUE
            // Trying to set a read-only value.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_READONLY_VALUE,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_READONLY_VALUE,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_ProgramErrorCommon,
                "Trying to set a read-only value.",
                "Wrong using AdminApi."));

            // API_STATUS_VALUE_NOT_FOUND
            // Trying to request a non-existent value.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_VALUE_NOT_FOUND,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_VALUE_NOT_FOUND,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_ProgramErrorCommon,
                "Trying to request a non-existent value.",
                "Wrong using AdminApi."));

            // API_STATUS_INVALID_PARAMETER
            // Get method: The format or scope parameter is NULL.
            // Set method: The input parameter is NULL.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_INVALID_PARAMETER,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_INVALID_PARAMETER,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_ProgramErrorCommon,
                "Get method: The format or scope parameter is NULL.Set method: The input parameter is NULL.",
                "Wrong using AdminApi."));

            // API_STATUS_INVALID_VENDOR_CODE
            // Invalid vendor code was passed.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_INVALID_VENDOR_CODE,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_INVALID_VENDOR_CODE,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_ProgramErrorCommon,
                "Invalid vendor code was passed.",
                "Wrong using AdminApi."));

            // API_STATUS_UNKNOWN_VENDOR_CODE
            // The vendor code is not recognized by the API.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_UNKNOWN_VENDOR_CODE,
               new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_UNKNOWN_VENDOR_CODE,
               LicenseMessageType.Alert,
               Properties.Resources.AdminStatus_ProgramErrorCommon,
               "The vendor code is not recognized by the API.",
               "Wrong using AdminApi."));

            // API_STATUS_CONNECT_NOT_CALLED
            // AdminApi.connect method is not called.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_CONNECT_NOT_CALLED,
               new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_CONNECT_NOT_CALLED,
               LicenseMessageType.Alert,
               Properties.Resources.AdminStatus_ProgramErrorCommon,
               "AdminApi.connect method is not called.",
               "Wrong using AdminApi."));

            // API_STATUS_INSUFFICIENT_BUFFER/API_STATUS_RESULT_TOO_BIG
            // Returned result is too big. Use a scope to narrow the results. 
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_RESULT_TOO_BIG,
               new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_RESULT_TOO_BIG,
               LicenseMessageType.Alert,
               Properties.Resources.AdminStatus_ProgramErrorCommon,
               "Returned result is too big. Use a scope to narrow the results. ",
               "Wrong using AdminApi."));

            // API_STATUS_PSW_REQUIRED
            // Password is required.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_PSW_REQUIRED,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_PSW_REQUIRED,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_PasswordRequired,
                "the LMS password may be changed(current version we use empty password).",
                "Password is required."));


            // API_STATUS_ERROR_SETTING_NEW_PSW
            // Error setting new password.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_ERROR_SETTING_NEW_PSW,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_ERROR_SETTING_NEW_PSW,
                LicenseMessageType.Alert,
                Properties.Resources.AdminStatus_CannotSetPassword,
                "Currently, we do not use any api related this. please check the details.",
                "Error setting new password."));

            // API_STATUS_SCOPE_RESULTS_EMPTY
            // Unable to locate any items that match the scope.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_SCOPE_RESULTS_EMPTY,
                new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_SCOPE_RESULTS_EMPTY,
                LicenseMessageType.Terminal,
                Properties.Resources.AdminStatus_ScopeResultsEmpty,
                "Unable to locate any items that match the scope.",
                "This is not error, just show that no key is installed."));

            // API_STATUS_FILE_UNREADABLE
            // An error occurred when attempting to read the file specified by the prefix "file://". 
            // The file does not exist or cannot be accessed.
            _DictAdminStatus2MessageEntry.Add(SafeNet.Sentinel.AdminStatus.API_STATUS_FILE_UNREADABLE,
               new MessageEntry(SafeNet.Sentinel.AdminStatus.API_STATUS_FILE_UNREADABLE,
               LicenseMessageType.Alert,
               Properties.Resources.AdminStatus_CannotReadFile,
               "An error occurred when attempting to read the file specified by the prefix \"file://\". The file does not exist or cannot be accessed.",
               "The status is not implemented. This may be caused by the LMS updates."));
        }

        /// <summary>
        /// Builds, but does not throw, the exception for an Admin API status. For a mapped status,
        /// the message comes from the entry's LicenseMessage and the log from its Diagnostics text.
        /// Example: API_STATUS_LM_NOT_FOUND yields an Alert with the AdminStatus_LmNotFound text.
        /// Its log reads AdminStatus: "API_STATUS_LM_NOT_FOUND", LDK Description: "The specified
        /// License Manager could not be found.". Trouble-shooting hint: "Cannot find the LDK
        /// License Manager Service (hasplms.exe).". Even API_STATUS_OK produces an exception, so
        /// success has to be filtered out before calling if no exception is wanted.
        /// </summary>
        public static LicenseException ToException(SafeNet.Sentinel.AdminStatus ldkAdminStatus)
        {
            // Statuses absent from the table take the else branch, so the indexer below is never
            // reached with a missing key.
            if (_DictAdminStatus2MessageEntry.ContainsKey(ldkAdminStatus))
            {
                // The entry itself is shared, but each read of its LicenseMessage creates a fresh
                // object. Exceptions built here therefore never share a message instance.
                var messageEntry = _DictAdminStatus2MessageEntry[ldkAdminStatus];
                // The object initializer sets DiagnoticsLog after the LicenseException constructor
                // has run. This attaches the entry's composed diagnostics string to the new
                // exception.
                return new LicenseException(messageEntry.LicenseMessage)
                {
                    DiagnoticsLog = messageEntry.Diagnostics
                };
            }
            else
            {
                // The status is formatted with its enum name when it is a defined member, and as
                // its bare number otherwise. Either way the log still identifies the code that had
                // no table entry.
                string diagnose = string.Format("The status: {0} is not implemented. This may be caused by the LMS updates.", ldkAdminStatus);
                // The fallback message is always Terminal. It uses the same code 11032 that
                // MessageEntry uses, the AdminStatus_Unkown resource text and an empty argument
                // array, matching how table entries build their messages.
                LicenseMessage message = new LicenseMessage(LicenseMessageType.Terminal,
                    11032,
                    Properties.Resources.AdminStatus_Unkown,
                    new object[0]);
                // Same shape as the mapped branch, so callers get one exception type whatever the
                // status. Only the diagnostics text tells a mapped status from an unmapped one.
                return new LicenseException(message)
                {
                    DiagnoticsLog = diagnose
                };
            }
        }

        /// <summary>
        /// Holds one table row. Every value is set in the constructor, and all setters are private,
        /// so an entry cannot change after creation. Callers can read only the key, the composed
        /// diagnostics string and a freshly built LicenseMessage.
        /// </summary>
        internal class MessageEntry
        {
            /// <summary>
            /// ldkDescription and diagnosticHint reach callers only through Diagnostics.
            /// messageType and localizedMessage reach them only through LicenseMessage.
            /// </summary>
            public MessageEntry(SafeNet.Sentinel.AdminStatus ldkAdminStatus, LicenseMessageType messageType, string localizedMessage, string ldkDescription, string diagnosticHint)
            {
                LdkAdminStatus = ldkAdminStatus;
                MessageType = messageType;
                LocalizedMessage = localizedMessage;
                LdkDescription = ldkDescription;
                DiagnosticHint = diagnosticHint;
            }

            /// <summary>
            /// Public so the status can be read back from an entry. Diagnostics prints this value,
            /// not the dictionary key it was stored under.
            /// </summary>
            public SafeNet.Sentinel.AdminStatus LdkAdminStatus { get; private set; }

            /// <summary>
            /// These four properties stay private. The message type and localized text are exposed
            /// only inside LicenseMessage, and the two descriptive strings only inside Diagnostics.
            /// </summary>
            private LicenseMessageType MessageType { get; set; }
            private string LocalizedMessage { get; set; }
            private string LdkDescription { get; set; }
            private string DiagnosticHint { get; set; }

            public string Diagnostics
            {
                get
                {
                    // Composed on every read rather than stored, combining the status name with
                    // the two descriptive strings. A hint of "NA" is printed as it is, so many
                    // entries show Trouble-shooting hint: "NA".
                    return string.Format(
"AdminStatus: \"{0}\", LDK Description: \"{1}\". Trouble-shooting hint: \"{2}\"", LdkAdminStatus, LdkDescription, DiagnosticHint);
                }
            }

            /// <summary>
            /// Each access returns a new LicenseMessage built from the stored type and localized
            /// text. It always uses code 11032 and an empty array of format arguments, as the
            /// fallback in ToException does.
            /// </summary>
            public LicenseMessage LicenseMessage { get { return new LicenseMessage(MessageType, 11032, LocalizedMessage, new object[0]); } }
        }
    }
}
