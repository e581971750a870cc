using System.Linq;
using System.Globalization;

namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// hasp_status_get_last_error返回的错误码
    /// </summary>
    public sealed class HaspCommonMessages
    {
        #region 公开的消息码

        /// <summary>
        /// 基消息码
        /// </summary>
        public const int MessageBase = 11000;

        /// <summary>
        /// the session handle is broken. The application is then 'out of session' 
        /// and is not authenticated any more on the key which was used to perform 
        /// the login. A call to an API function is required to re-open a session and 
        /// authenticate the application again.
        /// 句柄已失效。应用程序已无法继续提供服务。
        /// </summary>
        private const int HaspStatus_BrokenSession = MessageBase + 4;

        /// <summary>
        /// a communication, driver or security device - related error occurred
        /// 应用程序与授权程序、授权密钥等之间发生通讯失败、授权密钥遗失等故障，无法提供服务。
        /// </summary>
        private const int HaspStatus_DeviceError = MessageBase + 5;

        /// <summary>
        /// neither the local driver nor the local server can be found
        /// 缺乏必要的应用程序文件（如服务器主程序、数据库文件或配置文件等）无法提供服务。
        /// </summary>
        private const int HaspStatus_DriverNotFound = MessageBase + 6;

        /// <summary>
        /// the driver or the global license manager version is too old and 
        /// does not support the specified feature
        /// 应用程序与授权程序之间的协议失效，无法提供服务。
        /// </summary>
        private const int HaspStatus_DriverTooOld = MessageBase + 7;

        /// <summary>
        /// the global license manager could not find a feature that is in 
        /// the scope provided by the application
        /// 指定范围内没有有效的授权信息。
        /// </summary>
        private const int HaspStatus_EmptyScopeResults = MessageBase + 8;

        /// <summary>
        /// the software protection feature is expired on an HL key
        /// 授权失效，应用程序无法提供服务。
        /// </summary>
        private const int HaspStatus_FeatureExpired = MessageBase + 9;

        /// <summary>
        /// the feature is not available
        /// 授权密钥中没有应用程序所需的授权信息。
        /// </summary>
        private const int HaspStatus_FeatureNotFound = MessageBase + 10;

        /// <summary>
        /// the requested feature is not implemented by the installed global license manager
        /// 授权密钥中没有应程序所需的功能
        /// </summary>
        private const int HaspStatus_FeatureNotImplemented = MessageBase + 11;

        /// <summary>
        /// hardware-bound memory content was changed on an HL key
        /// 授权密钥已损坏，应用程序无法提供服务。
        /// </summary>
        private const int HaspStatus_HardwareModified = MessageBase + 12;

        /// <summary>
        /// there is no communication with any key which matches the scope
        /// 应用程序与授权程序、授权密钥等之间发生联系失败！
        /// 可能原因：
        /// ① 网络故障、使用本机网络地址等也会引发此类问题；
        /// ②授权密钥未插入；缺少授权密钥的驱动程序（sentinel license manager）；
        /// </summary>
        private const int HaspStatus_HaspNotFound = MessageBase + 13;

        /// <summary>
        /// the request contains an invalid packet format for API object decryption
        /// 应用程序之间的协议失效，无法提供服务。
        /// </summary>
        private const int HaspStatus_InvalidFormat = MessageBase + 14;

        /// <summary>
        /// the handle was not recognized by the server, for example it has timed out
        /// </summary>
        private const int HaspStatus_InvalidHandle = MessageBase + 15;

        /// <summary>
        /// a parameter passed to the function is incorrect
        /// </summary>
        private const int HaspStatus_InvalidParameter = MessageBase + 16;

        /// <summary>
        /// a communication error among an application, the driver and the dongle
        /// 无效的授权密钥，无法提供服务。
        /// </summary>
        private const int HaspStatus_InvalidVendorCode = MessageBase + 17;

        /// <summary>
        /// an invalid vendor library has been provided to decrypt API object code
        /// </summary>
        private const int HaspStatus_InvalidVendorLib = MessageBase + 18;

        /// <summary>
        /// a communication error between the run-time environment and the sentinel hardware key in USB
        /// 授权密钥未插入，或者缺少授权密钥的驱动程序（sentinel license manager）。
        /// 请先插入授权密钥，然后重启授权程序服务，确保服务开启！
        /// </summary>
        private const int HaspStatus_LocalCommErr = MessageBase + 19;

        /// <summary>
        /// not enough memory to complete the operation
        /// 内存不足，应用程序无法提供服务。
        /// </summary>
        private const int HaspStatus_NotEnoughMemory = MessageBase + 20;

        /// <summary>
        /// the communication component (for network sessions) on the key side has found a problem
        /// 网络通讯出现异常，应用程序与授权密钥之间的通讯失败，应用程序无法提供服务。
        /// </summary>
        private const int HaspStatus_RemoteCommErr = MessageBase + 21;

        /// <summary>
        /// a protection session takes place on the terminal server
        /// </summary>
        private const int HaspStatus_TerminalServiceDetected = MessageBase + 22;

        /// <summary>
        /// as an effect of an intervention the system is suspended and time 
        /// drifts from the expected value, or the system clock is tampered with
        /// 系统时间被非正常方式篡改过，请恢复为正常的时间信息
        /// </summary>
        private const int HaspStatus_TimeError = MessageBase + 23;

        /// <summary>
        /// the number of maximum parallel open features per user limit has been exceeded
        /// 应用程序同时运行的数量不允许超出授权数量。
        /// </summary>
        private const int HaspStatus_TooManyOpenFeatures = MessageBase + 24;

        /// <summary>
        /// exceeded the maximum number of users for the feature in the network
        /// 应用程序同时运行的数量不允许超出授权数量。
        /// </summary>
        private const int HaspStatus_TooManyUsers = MessageBase + 25;

        /// <summary>
        /// The sentinel license manager is too old and does not support remote sessions!
        /// 授权密钥的驱动程序（Sentinel License Manager）版本过低。
        /// 请登录http://www.safenet-inc.com/support/ 下载并安装最新的驱动程序！
        /// </summary>
        private const int HaspStatus_TooOldLM = MessageBase + 26;

        /// <summary>
        /// the request contains a vendor code that does not match the installed license manager
        /// </summary>
        private const int HaspStatus_UnknownVcode = MessageBase + 27;

        /// <summary>
        /// the decryption library cannot be found on the server machine
        /// </summary>
        private const int HaspStatus_VendorLibNotFound = MessageBase + 28;

        /// <summary>
        /// 未知的HaspStatus消息码，实际情况下不应该被调用才对。如果收到这个消息，可能需要关注协议接口的正确性。
        /// </summary>
        private const int HaspStatus_UnknownError = MessageBase + 30;

        /// <summary>
        /// License_Activation_Failed,
        /// </summary>
        public const int License_Activation_Failed = MessageBase + 31;

        /// <summary>
        /// License_Admin_Error,
        /// </summary>
        public const int License_Admin_Error = MessageBase + 32;

        /// <summary>
        /// License_NLccAccount_Unusable,
        /// </summary>
        public const int License_NLccAccount_Unusable = MessageBase + 33;

        #endregion

        #region HaspStatus Messages

        /// <summary>
        /// HaspStatus = GlobalErrors.session_broken
        /// </summary>
        internal static LicenseMessage HaspStatusBrokenSessionMessage(KeyErrorInfo keyInfo)
        {
            var formatMsg = string.Empty;

            // Hardware and network keys use their own resource text, which receives KeyInformation
            // as {0}.
            switch (keyInfo.KeyType)
            {
                case ProtectionKeyType.LocalHardwareKey:
                    formatMsg = Properties.Resources.HaspStatus_BrokenSession_LocalHardwareKey;
                    break;
                case ProtectionKeyType.NetworkConcurrentKey:
                    formatMsg = Properties.Resources.HaspStatus_BrokenSession_NetworkConcurrentKey;
                    break;
                case ProtectionKeyType.Unknown:
                case ProtectionKeyType.LocalSoftwareKey:
                case ProtectionKeyType.TrialKey:
                    // This is a two-stage format. Passing the literal "{0}" as the second argument
                    // leaves a placeholder in the result, and the outer Format below fills it with
                    // KeyInformation. For example, "{0}: {1}" becomes "<description>: {0}", then
                    // "<description>: <info>". Because the description is parsed again as format
                    // text, it must not contain braces.
                    formatMsg = string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_BrokenSession_LocalSoftwareKey,
                        ProtectionKeyTypeDescription.GetDescription(keyInfo.KeyType), "{0}");
                    break;
            }

            // Properties.Resources picks the text by the current UI culture, while CurrentCulture
            // here only governs how the arguments are formatted. The code stays 11004 (MessageBase
            // + 4) for every key type; only the text changes.
            return new LicenseMessage(HaspStatus_BrokenSession,
                string.Format(CultureInfo.CurrentCulture, formatMsg, keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.device_error
        /// </summary>
        internal static LicenseMessage HaspStatusDeviceErrorMessage(KeyErrorInfo keyInfo)
        {
            // Code 11005. {0} receives the key type description and {1} receives keyInfo itself,
            // formatted through its ToString rather than KeyInformation.
            return new LicenseMessage(HaspStatus_DeviceError,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_DeviceError,
                    ProtectionKeyTypeDescription.GetDescription(keyInfo.KeyType), keyInfo));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.driver_not_found
        /// </summary>
        internal static LicenseMessage HaspStatusDriverNotFoundMessage(KeyErrorInfo keyInfo)
        {
            // Code 11006. Like most messages below, this resource may use only {0}, which receives
            // KeyInformation. A higher placeholder makes string.Format throw FormatException.
            return new LicenseMessage(HaspStatus_DriverNotFound,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_DriverNotFound,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.driver_too_old
        /// </summary>
        internal static LicenseMessage HaspStatusDriverTooOldMessage(KeyErrorInfo keyInfo)
        {
            // Code 11007. KeyInformation is the only argument.
            return new LicenseMessage(HaspStatus_DriverTooOld,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_DriverTooOld,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.empty_scope_results
        /// </summary>
        internal static LicenseMessage HaspStatusEmptyScopeResultsMessage(KeyErrorInfo keyInfo)
        {
            var formatMsg = string.Empty;

            // NLCC account keys get their own text here. The software, trial, site-detached and
            // unknown types share one text.
            switch (keyInfo.KeyType)
            {
                case ProtectionKeyType.LocalHardwareKey:
                    formatMsg = Properties.Resources.HaspStatus_EmptyScopeResults_LocalHardwareKey;
                    break;
                case ProtectionKeyType.NetworkConcurrentKey:
                    formatMsg = Properties.Resources.HaspStatus_BrokenSession_NetworkConcurrentKey;
                    break;
                case ProtectionKeyType.NlccAccountKey:
                    formatMsg = Properties.Resources.HaspStatus_EmptyScopeResults_NlccAccountKey;
                    break;
                case ProtectionKeyType.Unknown:
                case ProtectionKeyType.LocalSoftwareKey:
                case ProtectionKeyType.TrialKey:
                case ProtectionKeyType.SiteDetachedKey:
                    formatMsg = Properties.Resources.HaspStatus_EmptyScopeResults_LocalSoftwareKey_TrailKey_Unkown;
                    break;
                // Catches any other value, such as an undefined number cast from the configuration
                // file, and gives it the same text as the shared group above.
                default:
                    formatMsg = Properties.Resources.HaspStatus_EmptyScopeResults_LocalSoftwareKey_TrailKey_Unkown;
                    break;
            }

            // Code 11008 for every key type.
            return new LicenseMessage(HaspStatus_EmptyScopeResults,
                string.Format(CultureInfo.CurrentCulture, formatMsg, keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.feature_expired
        /// </summary>
        internal static LicenseMessage HaspStatusFeatureExpiredMessage(KeyErrorInfo keyInfo)
        {
            // Code 11009, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_FeatureExpired,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_FeatureExpired,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.feature_not_found
        /// </summary>
        internal static LicenseMessage HaspStatusFeatureNotFoundMessage(KeyErrorInfo keyInfo)
        {
            var formatMsg = string.Empty;

            // NlccAccountKey has no case here and reaches default, so it shares the software-key
            // text.
            switch (keyInfo.KeyType)
            {
                case ProtectionKeyType.LocalHardwareKey:
                    formatMsg = Properties.Resources.HaspStatus_FeatureNotFound_LocalHardwareKey;
                    break;
                case ProtectionKeyType.NetworkConcurrentKey:
                    formatMsg = Properties.Resources.HaspStatus_FeatureNotFound_NetworkConcurrentKey;
                    break;
                case ProtectionKeyType.Unknown:
                case ProtectionKeyType.LocalSoftwareKey:
                case ProtectionKeyType.TrialKey:
                case ProtectionKeyType.SiteDetachedKey:
                    formatMsg = Properties.Resources.HaspStatus_FeatureNotFound_LocalSoftwareKey_Common;
                    break;
                // Any value not listed above, including undefined numbers, gets the common
                // software-key text.
                default:
                    formatMsg = Properties.Resources.HaspStatus_FeatureNotFound_LocalSoftwareKey_Common;
                    break;
            }

            // Code 11010 whichever branch chose the text.
            return new LicenseMessage(HaspStatus_FeatureNotFound,
                string.Format(CultureInfo.CurrentCulture, formatMsg, keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.feature_not_implemented
        /// </summary>
        internal static LicenseMessage HaspStatusFeatureNotImplementedMessage(KeyErrorInfo keyInfo)
        {
            // Code 11011, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_FeatureNotImplemented,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_FeatureNotImplemented,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.invalid_hl_encryption
        /// </summary>
        internal static LicenseMessage HaspStatusHardwareModifiedMessage(KeyErrorInfo keyInfo)
        {
            // Code 11012, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_HardwareModified,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_HardwareModified,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.hasp_not_found
        /// </summary>
        internal static LicenseMessage HaspStatusHaspNotFoundMessage(KeyErrorInfo keyInfo)
        {
            var formatMsg = string.Empty;

            // The key type chooses the text. NlccAccountKey is not listed and falls to default.
            switch (keyInfo.KeyType)
            {
                case ProtectionKeyType.LocalHardwareKey:
                    formatMsg = Properties.Resources.HaspStatus_HaspNotFound_LocalHardwareKey;
                    break;
                case ProtectionKeyType.NetworkConcurrentKey:
                    formatMsg = Properties.Resources.HaspStatus_HaspNotFound_NetworkConcurrentKey;
                    break;
                case ProtectionKeyType.Unknown:
                case ProtectionKeyType.LocalSoftwareKey:
                case ProtectionKeyType.TrialKey:
                case ProtectionKeyType.SiteDetachedKey:
                    formatMsg = Properties.Resources.HaspStatus_HaspNotFound_LocalSoftwareKey_Common;
                    break;
                // Undefined or unlisted key types share the common software-key text.
                default:
                    formatMsg = Properties.Resources.HaspStatus_HaspNotFound_LocalSoftwareKey_Common;
                    break;
            }

            // Code 11013 for every key type.
            return new LicenseMessage(HaspStatus_HaspNotFound,
                string.Format(CultureInfo.CurrentCulture, formatMsg, keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.invalid_format
        /// </summary>
        internal static LicenseMessage HaspStatusInvalidFormatMessage(KeyErrorInfo keyInfo)
        {
            // Code 11014, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_InvalidFormat,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_InvalidFormat,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// Code 11015 (MessageBase + 15). The resource gets KeyInformation as {0}.
        /// </summary>
        internal static LicenseMessage HaspStatusInvalidHandleMessage(KeyErrorInfo keyInfo)
        {
            return new LicenseMessage(HaspStatus_InvalidHandle,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_InvalidHandle,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// Code 11016 (MessageBase + 16). The resource gets KeyInformation as {0}.
        /// </summary>
        internal static LicenseMessage HaspStatusInvalidParameterMessage(KeyErrorInfo keyInfo)
        {
            return new LicenseMessage(HaspStatus_InvalidParameter,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_InvalidParameter,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.invalid_vcode
        /// </summary>
        internal static LicenseMessage HaspStatusInvalidVendorCodeMessage(KeyErrorInfo keyInfo)
        {
            // Code 11017, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_InvalidVendorCode,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_InvalidVendorCode,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.invalid_vendor_lib
        /// </summary>
        internal static LicenseMessage HaspStatusInvalidVendorLibMessage(KeyErrorInfo keyInfo)
        {
            // Code 11018, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_InvalidVendorLib,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_InvalidVendorLib,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.local_comm_err
        /// </summary>
        internal static LicenseMessage HaspStatusLocalCommErrMessage(KeyErrorInfo keyInfo)
        {
            // Code 11019, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_LocalCommErr,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_LocalCommErr,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.not_enough_memory
        /// </summary>
        internal static LicenseMessage HaspStatusNotEnoughMemoryMessage(KeyErrorInfo keyInfo)
        {
            // Code 11020, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_NotEnoughMemory,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_NotEnoughMemory,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.remote_comm_err
        /// </summary>
        internal static LicenseMessage HaspStatusRemoteCommErrMessage(KeyErrorInfo keyInfo)
        {
            // Code 11021, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_RemoteCommErr,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_RemoteCommErr,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.terminal_service
        /// </summary>
        internal static LicenseMessage HaspStatusTerminalServiceDetectedMessage(KeyErrorInfo keyInfo)
        {
            // Code 11022, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_TerminalServiceDetected,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_TerminalServiceDetected,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.time_error
        /// </summary>
        internal static LicenseMessage HaspStatusTimeErrorMessage(KeyErrorInfo keyInfo)
        {
            // Code 11023, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_TimeError,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_TimeError,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.too_many_open_features
        /// </summary>
        internal static LicenseMessage HaspStatusTooManyOpenFeaturesMessage(KeyErrorInfo keyInfo)
        {
            // Code 11024. It uses its own resource, separate from the too-many-users text, even
            // though both describe a usage limit.
            return new LicenseMessage(HaspStatus_TooManyOpenFeatures,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_TooManyOpenFeatures,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.too_many_users
        /// </summary>
        internal static LicenseMessage HaspStatusTooManyUsersMessage(KeyErrorInfo keyInfo)
        {
            // Code 11025, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_TooManyUsers,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_TooManyUsers,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.too_old_lm
        /// </summary>
        internal static LicenseMessage HaspStatusTooOldLMMessage(KeyErrorInfo keyInfo)
        {
            // Code 11026, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_TooOldLM,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_TooOldLM,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.unknown_vcode
        /// </summary>
        internal static LicenseMessage HaspStatusUnknownVcodeMessage(KeyErrorInfo keyInfo)
        {
            // Code 11027, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_UnknownVcode,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_UnknownVcode,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// HaspStatus = GlobalErrors.vendor_lib_not_found
        /// </summary>
        internal static LicenseMessage HaspStatusVendorLibNotFoundMessage(KeyErrorInfo keyInfo)
        {
            // Code 11028, with KeyInformation as {0}.
            return new LicenseMessage(HaspStatus_VendorLibNotFound,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_VendorLibNotFound,
                    keyInfo.KeyInformation));
        }

        /// <summary>
        /// Code 11030, used for a status that has no message of its own. {0} is the status name
        /// from HaspStatus.ToString(), which is the bare number for a value with no enum name. {1}
        /// is the key type description and {2} is KeyInformation, so the resource may use up to
        /// {2}.
        /// </summary>
        internal static LicenseMessage HaspStatusUnknownErrorMessage(Aladdin.HASP.HaspStatus haspStatus,
            KeyErrorInfo keyInfo)
        {
            return new LicenseMessage(HaspStatus_UnknownError,
                string.Format(CultureInfo.CurrentCulture, Properties.Resources.HaspStatus_UnknownError,
                    haspStatus.ToString(), ProtectionKeyTypeDescription.GetDescription(keyInfo.KeyType),
                    keyInfo.KeyInformation));
        }

        #endregion
    }
}
