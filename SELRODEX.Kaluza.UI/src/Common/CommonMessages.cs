using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Static KaluzaMessages shared between various components and activities
    /// </summary>
    public sealed class CommonMessages
    {
        #region Fields & Constants

        /// <summary>
        /// Defines (in part) the starting point for Common Error Message IDs
        /// </summary>
        public const int MessageBase = 11000;

        /// <summary>
        /// Every message ID is MessageBase plus a fixed offset, so this one is 11001. IDs must stay
        /// unique across this class, and changing an offset changes the ID a user or log sees for
        /// the same error.
        /// </summary>
        private const int CommonReachedGateLimitError = CommonMessages.MessageBase + 1;
        private const int CommonApplyCompensationColumnSizeMismatchError = CommonMessages.MessageBase + 2;
        private const int CommonApplyCompensationNoMatchingColumnsError = CommonMessages.MessageBase + 3;

        //HASP messages  The not aplicable codes 29, 31 and 36 are not included
        private const int HaspStatus_BrokenSession = CommonMessages.MessageBase + 4;
        /// <summary>
        /// The HASP status IDs are contiguous from offset 4 to 28, so HaspNotFound below is 11013.
        /// Offset 29 is not used, and the unknown-status catch-all sits at offset 30.
        /// </summary>
        private const int HaspStatus_DeviceError = CommonMessages.MessageBase + 5;
        private const int HaspStatus_DriverNotFound = CommonMessages.MessageBase + 6;
        private const int HaspStatus_DriverTooOld = CommonMessages.MessageBase + 7;
        private const int HaspStatus_EmptyScopeResults = CommonMessages.MessageBase + 8;
        private const int HaspStatus_FeatureExpired = CommonMessages.MessageBase + 9;
        private const int HaspStatus_FeatureNotFound = CommonMessages.MessageBase + 10;
        private const int HaspStatus_FeatureNotImplemented = CommonMessages.MessageBase + 11;
        private const int HaspStatus_HardwareModified = CommonMessages.MessageBase + 12;
        private const int HaspStatus_HaspNotFound = CommonMessages.MessageBase + 13;
        private const int HaspStatus_InvalidFormat = CommonMessages.MessageBase + 14;
        private const int HaspStatus_InvalidHandle = CommonMessages.MessageBase + 15;
        private const int HaspStatus_InvalidParameter = CommonMessages.MessageBase + 16;
        private const int HaspStatus_InvalidVendorCode = CommonMessages.MessageBase + 17;
        private const int HaspStatus_InvalidVendorLib = CommonMessages.MessageBase + 18;
        private const int HaspStatus_LocalCommErr = CommonMessages.MessageBase + 19;
        private const int HaspStatus_NotEnoughMemory = CommonMessages.MessageBase + 20;
        private const int HaspStatus_RemoteCommErr = CommonMessages.MessageBase + 21;
        private const int HaspStatus_TerminalServiceDetected = CommonMessages.MessageBase + 22;
        private const int HaspStatus_TimeError = CommonMessages.MessageBase + 23;
        private const int HaspStatus_TooManyOpenFeatures = CommonMessages.MessageBase + 24;
        private const int HaspStatus_TooManyUsers = CommonMessages.MessageBase + 25;
        private const int HaspStatus_TooOldLM = CommonMessages.MessageBase + 26;
        private const int HaspStatus_UnknownVcode = CommonMessages.MessageBase + 27;
        private const int HaspStatus_VendorLibNotFound = CommonMessages.MessageBase + 28;
        private const int HaspStatus_UnknownError = CommonMessages.MessageBase + 30;

        /// <summary>
        /// The offsets from here on are not contiguous, and the gaps are not used by this class.
        /// Before reusing a gap offset, check that it is not claimed elsewhere.
        /// </summary>
        private const int DragDropExternalError = CommonMessages.MessageBase + 40;
        private const int FileEventCountMismatch = CommonMessages.MessageBase + 43;
        private const int DoControlAssignment_NoEventData = CommonMessages.MessageBase + 45;
        private const int DoControlAssignment_NoDetectors = CommonMessages.MessageBase + 46;
        private const int DoControlAssignment_UnableToProcess = CommonMessages.MessageBase + 47;
        private const int DoControlAssignment_CouldNotIdentify = CommonMessages.MessageBase + 48;
        /// <summary>
        /// This offset is 49, giving ID 11049.
        /// </summary>
        private const int GateSelectionHasMultipleDataSets = CommonMessages.MessageBase +49;
        private const int UnauthorizedAccessCode = CommonMessages.MessageBase + 52;
        private const int SecurityCode = CommonMessages.MessageBase + 53;
        private const int DirectoryNotFoundCode = CommonMessages.MessageBase + 54;
        private const int IOExceptionCode = CommonMessages.MessageBase + 55;
        private const int DataBindingErrorCode = CommonMessages.MessageBase + 56;
        private const int HelpFileOpen = CommonMessages.MessageBase + 57;
        private const int HelpFileMissing = CommonMessages.MessageBase + 58;
        private const int DorviniaFlowOpen = CommonMessages.MessageBase + 59;
        private const int ExportDataFailed = CommonMessages.MessageBase + 60;
        private const int ApplyCompensationInvalidTarget = CommonMessages.MessageBase + 61;
        private const int NoMessageAvailable = CommonMessages.MessageBase + 62;
        /// <summary>
        /// This offset was added at 63, after NoMessageAvailable at 62, instead of next to the
        /// other compensation errors. This keeps the existing IDs unchanged.
        /// </summary>
        private const int CommonApplyCompensationDisjointDetectorsError = CommonMessages.MessageBase + 63;

        #endregion

        #region Constructors

        /// <summary>
        /// Private constructor to prevent initialization.
        /// </summary>
        private CommonMessages()
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Returns a KaluzaMessage that alerts the user they have reached the
        /// maximum gate limit.
        /// </summary>
        public static KaluzaMessage ReachedGateLimitError
        {
            // The getter builds a new KaluzaMessage on every read, so callers never share or
            // change one cached instance.
            get
            {
                // The gate-limit count shown to the user comes from
                // Core.Constants.MaximumColorEnabledCount. If that constant changes, the text
                // changes with it.
                return new KaluzaMessage(KaluzaMessageType.Error, CommonReachedGateLimitError,
                    Properties.Resources.Common_EnableGatesError, Core.Constants.MaximumColorEnabledCount);
            }
        }

        /// <summary>
        /// Returns a KaluzaMessage that alerts the user they there is a
        /// size mismatch between a source and destination experient (for applying compensation).
        /// </summary>
        public static KaluzaMessage ApplyCompensationColumnSizeMismatchError(int sourceSize, string sourceName, int destinationSize, string destinationName)
        {
            // A null or empty data set name is shown as the localized EmptyDataSet text, so the
            // message never contains a blank name. The argument order must match the placeholders
            // in Common_ApplyCompensation_SizeError: source size, source name, destination size,
            // destination name.
            return new KaluzaMessage(KaluzaMessageType.Error, CommonApplyCompensationColumnSizeMismatchError, 
                Properties.Resources.Common_ApplyCompensation_SizeError,
                sourceSize,
                string.IsNullOrEmpty(sourceName) ? Kaluza.Model.Properties.Resources.EmptyDataSet : sourceName,
                destinationSize,
                string.IsNullOrEmpty(destinationName) ? Kaluza.Model.Properties.Resources.EmptyDataSet : destinationName);
        }

        /// <summary>
        /// Returns a KaluzaMessage that alerts the user that source and destination detectors are disjoint.  It is always an Error.
        /// </summary>
        public static KaluzaMessage ApplyCompensationDisjointDetectorsError(string sourceName, string destinationName)
        {
            // Both names fall back to the EmptyDataSet text when they are null or empty. The
            // message type is always Error.
            return new KaluzaMessage(KaluzaMessageType.Error, CommonApplyCompensationDisjointDetectorsError, 
                Properties.Resources.Common_ApplyCompensation_DisjointError,
                string.IsNullOrEmpty(sourceName) ? Kaluza.Model.Properties.Resources.EmptyDataSet : sourceName,
                string.IsNullOrEmpty(destinationName) ? Kaluza.Model.Properties.Resources.EmptyDataSet : destinationName);
        }

        /// <summary>
        /// Returns a KaluzaMessage that alerts the user that compensation cannot be applied as
        /// the source and destination data sets have different detectors.
        /// </summary>
        public static KaluzaMessage ApplyCompensationNoMatchingColumnsError(string sourceName, string destinationName)
        {
            // This uses the same empty-name fallback as the disjoint-detector error, but with a
            // separate ID and resource text.
            return new KaluzaMessage(KaluzaMessageType.Error, CommonApplyCompensationNoMatchingColumnsError,
                Properties.Resources.Common_ApplyCompensation_DetectorError,
                string.IsNullOrEmpty(sourceName) ? Kaluza.Model.Properties.Resources.EmptyDataSet : sourceName,
                string.IsNullOrEmpty(destinationName) ? Kaluza.Model.Properties.Resources.EmptyDataSet : destinationName);
        }

        /// <summary>
        /// Returns a KaluzaMessage that alerts the user that compensation cannot be applied for some reason.
        /// </summary>
        public static KaluzaMessage ApplyCompensationInvalidTargetError(string destinationName)
        {
            // Unlike the other compensation errors, destinationName is passed as given, with no
            // EmptyDataSet fallback.
            return new KaluzaMessage(KaluzaMessageType.Error, CommonMessages.ApplyCompensationInvalidTarget,
                Properties.Resources.Common_ApplyCompensation_InvalidTargetError, destinationName);
        }

        /// <summary>
        /// Returns a KaluzaMessage that alerts the user that the session expired.
        /// </summary>
        internal static KaluzaMessage HaspStatusBrokenSessionMessage(string keyInfo)
        {
            // For HASP messages the text is formatted here with the current culture, and the
            // constructor takes only an ID and the finished text. No message type is passed,
            // unlike the file and compensation errors.
            return new KaluzaMessage(CommonMessages.HaspStatus_BrokenSession,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_BrokenSession,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that alerts the user that the driver encountered an error while trying to communicate with the key.
        /// </summary>
        internal static KaluzaMessage HaspStatusDeviceErrorMessage(string keyInfo)
        {
            // keyInfo is inserted into the resource's placeholder when the message is built, so
            // the text is fixed at construction.
            return new KaluzaMessage(CommonMessages.HaspStatus_DeviceError,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_DeviceError, keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that alerts the user that no key driver is found.
        /// </summary>
        internal static KaluzaMessage HaspStatusDriverNotFoundMessage(string keyInfo)
        {
            // This follows the same pattern as the other HASP factories: a fixed ID and the
            // current-culture formatted resource with keyInfo.
            return new KaluzaMessage(CommonMessages.HaspStatus_DriverNotFound,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_DriverNotFound,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that alerts the user that the key driver is too old.
        /// </summary>
        internal static KaluzaMessage HaspStatusDriverTooOldMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_DriverTooOld,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_DriverTooOld,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that there is an empty scope.
        /// </summary>
        internal static KaluzaMessage HaspStatusEmptyScopeResultsMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_EmptyScopeResults,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_EmptyScopeResults,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that the feature has expired.
        /// </summary>
        internal static KaluzaMessage HaspStatusFeatureExpiredMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_FeatureExpired,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_FeatureExpired,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that the feature was not found on the key.
        /// </summary>
        internal static KaluzaMessage HaspStatusFeatureNotFoundMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_FeatureNotFound,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_FeatureNotFound,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that the feature is not implemented.
        /// </summary>
        internal static KaluzaMessage HaspStatusFeatureNotImplementedMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_FeatureNotImplemented,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_FeatureNotImplemented,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that the key has been modified.
        /// </summary>
        internal static KaluzaMessage HaspStatusHardwareModifiedMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_HardwareModified,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_HardwareModified,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that no key was found.
        /// </summary>
        internal static KaluzaMessage HaspStatusHaspNotFoundMessage(string keyInfo)
        {
            // This is the ID for a missing key, MessageBase plus 13, which is 11013.
            return new KaluzaMessage(CommonMessages.HaspStatus_HaspNotFound,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_HaspNotFound,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that an update could not be applied due to incorrect format in the update data.
        /// </summary>
        internal static KaluzaMessage HaspStatusInvalidFormatMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_InvalidFormat,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_InvalidFormat,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that no session exists for the specified handle.  This constant can only be returned when V2C or XML API was logged in.
        /// </summary>
        internal static KaluzaMessage HaspStatusInvalidHandleMessage(string keyInfo)
        {
            // The formatting and ID handling match the other HASP factories. Only the resource
            // text and the constant change.
            return new KaluzaMessage(CommonMessages.HaspStatus_InvalidHandle,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_InvalidHandle,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that an error has been detected in one of the call parameters.
        /// </summary>
        internal static KaluzaMessage HaspStatusInvalidParameterMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_InvalidParameter,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_InvalidParameter,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that the specified vendor code could not be interpreted by the key.
        /// </summary>
        internal static KaluzaMessage HaspStatusInvalidVendorCodeMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_InvalidVendorCode,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_InvalidVendorCode,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that an invalid library file was loaded.
        /// </summary>
        internal static KaluzaMessage HaspStatusInvalidVendorLibMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_InvalidVendorLib,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_InvalidVendorLib,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that the communication with the driver is in error.
        /// </summary>
        internal static KaluzaMessage HaspStatusLocalCommErrMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_LocalCommErr,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_LocalCommErr,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that there was insufficient memory to allocate data for the encryption / decryption.
        /// </summary>
        internal static KaluzaMessage HaspStatusNotEnoughMemoryMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_NotEnoughMemory,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_NotEnoughMemory,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that the communication with the license server is invalid.
        /// </summary>
        internal static KaluzaMessage HaspStatusRemoteCommErrMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_RemoteCommErr,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_RemoteCommErr,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that if running on a terminal service.
        /// </summary>
        internal static KaluzaMessage HaspStatusTerminalServiceDetectedMessage(string keyInfo)
        {
            // keyInfo is the only argument, so the resource must have exactly one placeholder,
            // {0}.
            return new KaluzaMessage(CommonMessages.HaspStatus_TerminalServiceDetected,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_TerminalServiceDetected,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that system time or feature timer is incorrect.
        /// </summary>
        internal static KaluzaMessage HaspStatusTimeErrorMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_TimeError,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_TimeError,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that too many open features (i.e. no more sessions available).
        /// </summary>
        internal static KaluzaMessage HaspStatusTooManyOpenFeaturesMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_TooManyOpenFeatures,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_TooManyOpenFeatures,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that the license manager has run out of sessions.
        /// </summary>
        internal static KaluzaMessage HaspStatusTooManyUsersMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_TooManyUsers,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_TooManyUsers,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that the version of installed license manager is too old and not compatible with the runtime version of Sentinel LDK.
        /// </summary>
        internal static KaluzaMessage HaspStatusTooOldLMMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_TooOldLM,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_TooOldLM,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that no information found for the specified vendor code.
        /// </summary>
        internal static KaluzaMessage HaspStatusUnknownVcodeMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_UnknownVcode,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_UnknownVcode,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that the vendor library haspvlib.dll is not found.
        /// </summary>
        internal static KaluzaMessage HaspStatusVendorLibNotFoundMessage(string keyInfo)
        {
            return new KaluzaMessage(CommonMessages.HaspStatus_VendorLibNotFound,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_VendorLibNotFound,
                    keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that an unknown error occurred during a key read/write operation.
        /// </summary>
        internal static KaluzaMessage HaspStatusUnknownErrorMessage(Aladdin.HASP.HaspStatus haspStatus, string keyInfo)
        {
            // This is the only HASP factory with two arguments. The status enum name goes into {0}
            // and keyInfo into {1}, so the resource must expect both, in that order.
            return new KaluzaMessage(CommonMessages.HaspStatus_UnknownError,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_UnknownError,
                    haspStatus.ToString(), keyInfo));
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that an external drag and drop operation failed.
        /// </summary>
        internal static KaluzaMessage DragDropExternalErrorMessage()
        {
            // This message has no format arguments and no explicit message type.
            return new KaluzaMessage(CommonMessages.DragDropExternalError,
                    Properties.Resources.Common_DragDropExternalError);
        }

        /// <summary>
        /// Returns a KaluzaMessage that alerts the user that a dragged file doesn't have expected event count .
        /// </summary>
        internal static KaluzaMessage FileEventCountMismatchError
        {
            get
            {
                // This is marked as an Error and takes no arguments. A new instance is built on
                // every read.
                return new KaluzaMessage(KaluzaMessageType.Error, CommonMessages.FileEventCountMismatch,
                        Properties.Resources.Common_EventCountError);
            }
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that no annotation control name could be identified in dragged file.
        /// </summary>
        internal static KaluzaMessage DoControlAssignment_NoEventDataError
        {
            get
            {
                // DoControlAssignment messages are built without an explicit message type, unlike
                // FileEventCountMismatchError just above.
                return new KaluzaMessage(CommonMessages.DoControlAssignment_NoEventData,
                        Properties.Resources.DoControlAssignment_NoEventDataError);
            }
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that no annotation control name could be found for any detector.
        /// </summary>
        internal static KaluzaMessage DoControlAssignment_NoDetectorsError
        {
            get
            {
                // Each of the DoControlAssignment messages has its own ID at offsets 45 to 48, so
                // the four failures can be told apart in the ID alone.
                return new KaluzaMessage(CommonMessages.DoControlAssignment_NoDetectors,
                        Properties.Resources.DoControlAssignment_NoDetectorsError);
            }
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that dragged file does not contain any annotation data.
        /// </summary>
        internal static KaluzaMessage DoControlAssignment_UnableToProcessError
        {
            get
            {
                // Like the others in this group, this returns a new instance on every read, with a
                // fixed resource text and no arguments.
                return new KaluzaMessage(CommonMessages.DoControlAssignment_UnableToProcess,
                        Properties.Resources.DoControlAssignment_UnableToProcessError);
            }
        }

        /// <summary>
        /// Returns a KaluzaMessage that states that the annotation channel and metal label dragged from the legend cannot be identified.
        /// </summary>
        internal static KaluzaMessage DoControlAssignment_CouldNotIdentifyError
        {
            get
            {
                // The resource key here has no Error suffix, unlike the three messages above.
                return new KaluzaMessage(CommonMessages.DoControlAssignment_CouldNotIdentify,
                        Properties.Resources.DoControlAssignment_CouldNotIdentify);
            }
        }

        /// <summary>
        /// Returns a KaluzaMessage that alerts the user they have selected Gates across multiple DataSetModels.
        /// </summary>
        public static KaluzaMessage GateSelectionHasMultipleDataSetsError
        {
            get
            {
                // This is public, unlike the DoControlAssignment messages, so callers outside this
                // assembly can raise it.
                return new KaluzaMessage(CommonMessages.GateSelectionHasMultipleDataSets,
                    Properties.Resources.Common_GateSelectHasMultipleDataSetsError);
            }
        }

        /// <summary>
        /// Returns a KaluzaMessage from unauthorized file path
        /// </summary>
        public static KaluzaMessage UnauthorizedAccessError(string path)
        {
            // path is passed to KaluzaMessage as a format argument rather than formatted here. The
            // text is expected to show it in a {0} placeholder.
            return new KaluzaMessage(KaluzaMessageType.Error, CommonMessages.UnauthorizedAccessCode,
                Properties.Resources.Common_UnauthorizedAccessMessage, path);
        }

        /// <summary>
        /// Returns a KaluzaMessage from unauthorized security setup
        /// </summary>
        public static KaluzaMessage SecurityError(string path)
        {
            // This uses the same pattern as UnauthorizedAccessError, with a separate ID so
            // security failures stay distinct.
            return new KaluzaMessage(KaluzaMessageType.Error, CommonMessages.SecurityCode,
                Properties.Resources.Common_SecurityErrorMessage, path);
        }

        /// <summary>
        /// Returns a KaluzaMessage for an I/O error on the given path
        /// </summary>
        public static KaluzaMessage IOError(string path)
        {
            // This is the I/O error message, ID 11055.
            return new KaluzaMessage(KaluzaMessageType.Error, CommonMessages.IOExceptionCode,
                Properties.Resources.Common_IOErrorMessage, path);
        }

        /// <summary>
        /// Returns a KaluzaMessage for a directory that could not be found
        /// </summary>
        public static KaluzaMessage DirectoryNotFoundError(string path)
        {
            // This is the directory-not-found message, ID 11054, which comes just before the I/O
            // error ID.
            return new KaluzaMessage(KaluzaMessageType.Error, CommonMessages.DirectoryNotFoundCode,
                Properties.Resources.Common_DirectoryNotFoundErrorMessage, path);
        }

        /// <summary>
        /// Returns a KaluzaMessage for a data binding error
        /// </summary>
        public static KaluzaMessage DataBindingError(string message)
        {
            // The format string is written inline here rather than taken from resources. message
            // fills the {0} placeholder after the line break.
            return new KaluzaMessage(KaluzaMessageType.Error, CommonMessages.DataBindingErrorCode,
                "Data binding error!" + System.Environment.NewLine + "{0}", message);
        }

        /// <summary>
        /// Returns a KaluzaMessage for a help file that could not be opened
        /// </summary>
        public static KaluzaMessage HelpFileOpenError(string helpFile)
        {
            // The text is formatted here with the current culture, and the finished string is
            // passed with no further arguments.
            return new KaluzaMessage(KaluzaMessageType.Error, CommonMessages.HelpFileOpen,
                string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Main_HelpFile_OpenError, helpFile));
        }

        /// <summary>
        /// Returns a KaluzaMessage for a missing help file
        /// </summary>
        public static KaluzaMessage HelpFileMissingError(string helpFile)
        {
            // This is formatted the same way as HelpFileOpenError, with a separate ID so a missing
            // file and a failed open can be told apart.
            return new KaluzaMessage(KaluzaMessageType.Error, CommonMessages.HelpFileMissing,
                string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Main_HelpFile_MissingFile, helpFile));
        }

        /// <summary>
        /// Returns a KaluzaMessage for a web page that could not be opened
        /// </summary>
        public static KaluzaMessage DorviniaFlowOpenError
        {
            get
            {
                // The URL text comes from resources and fills the error text's placeholder, so
                // both resources have to be kept in step.
                return new KaluzaMessage(KaluzaMessageType.Error, CommonMessages.DorviniaFlowOpen,
                    Properties.Resources.Main_About_DorviniaFlowError, Properties.Resources.Main_About_DorviniaFlowURL);
            }
        }

        /// <summary>
        /// Returns a KaluzaMessage for a failed data export
        /// </summary>
        public static KaluzaMessage ExportDataFailedError(string fileName)
        {
            // fileName is passed as a format argument for the Main_ExportDataFailed text.
            return new KaluzaMessage(KaluzaMessageType.Error, CommonMessages.ExportDataFailed,
                Properties.Resources.Main_ExportDataFailed, fileName);
        }

        /// <summary>
        /// Returns a KaluzaMessage stating that no message is available
        /// </summary>
        internal static KaluzaMessage NoMessageAvailableError()
        {
            // This serves as a catch-all Error when no specific message exists, using its own
            // fixed ID, 11062.
            return new KaluzaMessage(KaluzaMessageType.Error, CommonMessages.NoMessageAvailable,
                Properties.Resources.Common_NoMessageAvailable);
        }

        #endregion
    }
}
