namespace SELRODEX.License.Licensing.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The licensing library's texts, read from Resources.resx for the current UI culture.
    /// </summary>
    public class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("SELRODEX.License.Licensing.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static string ActivationServer_ErrorMsg_CannotAccess
        {
            get { return ResourceManager.GetString("ActivationServer_ErrorMsg_CannotAccess", Culture); }
        }

        public static string Common_Button_ChangeLicense_Text
        {
            get { return ResourceManager.GetString("Common_Button_ChangeLicense_Text", Culture); }
        }

        public static string Common_ErrorCode
        {
            get { return ResourceManager.GetString("Common_ErrorCode", Culture); }
        }

        public static string Common_ExpireIn
        {
            get { return ResourceManager.GetString("Common_ExpireIn", Culture); }
        }

        public static string Common_Expired
        {
            get { return ResourceManager.GetString("Common_Expired", Culture); }
        }

        public static string Common_Label_ContinueToUseTrailLicense
        {
            get { return ResourceManager.GetString("Common_Label_ContinueToUseTrailLicense", Culture); }
        }

        public static string EmsClient_Msg_FailedToAccessActivationServer
        {
            get { return ResourceManager.GetString("EmsClient_Msg_FailedToAccessActivationServer", Culture); }
        }

        public static string EmsClient_Msg_InvalidProductKey
        {
            get { return ResourceManager.GetString("EmsClient_Msg_InvalidProductKey", Culture); }
        }

        public static string EmsClient_Msg_NoMoreActivation
        {
            get { return ResourceManager.GetString("EmsClient_Msg_NoMoreActivation", Culture); }
        }

        public static string HaspStatus_BrokenSession_LocalHardwareKey
        {
            get { return ResourceManager.GetString("HaspStatus_BrokenSession_LocalHardwareKey", Culture); }
        }

        public static string HaspStatus_BrokenSession_LocalSoftwareKey
        {
            get { return ResourceManager.GetString("HaspStatus_BrokenSession_LocalSoftwareKey", Culture); }
        }

        public static string HaspStatus_BrokenSession_NetworkConcurrentKey
        {
            get { return ResourceManager.GetString("HaspStatus_BrokenSession_NetworkConcurrentKey", Culture); }
        }

        public static string HaspStatus_DeviceError
        {
            get { return ResourceManager.GetString("HaspStatus_DeviceError", Culture); }
        }

        public static string HaspStatus_DriverNotFound
        {
            get { return ResourceManager.GetString("HaspStatus_DriverNotFound", Culture); }
        }

        public static string HaspStatus_DriverTooOld
        {
            get { return ResourceManager.GetString("HaspStatus_DriverTooOld", Culture); }
        }

        public static string HaspStatus_EmptyScopeResults_LocalHardwareKey
        {
            get { return ResourceManager.GetString("HaspStatus_EmptyScopeResults_LocalHardwareKey", Culture); }
        }

        public static string HaspStatus_EmptyScopeResults_LocalSoftwareKey_TrailKey_Unkown
        {
            get { return ResourceManager.GetString("HaspStatus_EmptyScopeResults_LocalSoftwareKey_TrailKey_Unkown", Culture); }
        }

        public static string HaspStatus_EmptyScopeResults_NlccAccountKey
        {
            get { return ResourceManager.GetString("HaspStatus_EmptyScopeResults_NlccAccountKey", Culture); }
        }

        public static string HaspStatus_FeatureExpired
        {
            get { return ResourceManager.GetString("HaspStatus_FeatureExpired", Culture); }
        }

        public static string HaspStatus_FeatureNotFound_LocalHardwareKey
        {
            get { return ResourceManager.GetString("HaspStatus_FeatureNotFound_LocalHardwareKey", Culture); }
        }

        public static string HaspStatus_FeatureNotFound_LocalSoftwareKey_Common
        {
            get { return ResourceManager.GetString("HaspStatus_FeatureNotFound_LocalSoftwareKey_Common", Culture); }
        }

        public static string HaspStatus_FeatureNotFound_NetworkConcurrentKey
        {
            get { return ResourceManager.GetString("HaspStatus_FeatureNotFound_NetworkConcurrentKey", Culture); }
        }

        public static string HaspStatus_FeatureNotImplemented
        {
            get { return ResourceManager.GetString("HaspStatus_FeatureNotImplemented", Culture); }
        }

        public static string HaspStatus_HardwareModified
        {
            get { return ResourceManager.GetString("HaspStatus_HardwareModified", Culture); }
        }

        public static string HaspStatus_HaspNotFound_LocalHardwareKey
        {
            get { return ResourceManager.GetString("HaspStatus_HaspNotFound_LocalHardwareKey", Culture); }
        }

        public static string HaspStatus_HaspNotFound_LocalSoftwareKey_Common
        {
            get { return ResourceManager.GetString("HaspStatus_HaspNotFound_LocalSoftwareKey_Common", Culture); }
        }

        public static string HaspStatus_HaspNotFound_NetworkConcurrentKey
        {
            get { return ResourceManager.GetString("HaspStatus_HaspNotFound_NetworkConcurrentKey", Culture); }
        }

        public static string HaspStatus_InvalidFormat
        {
            get { return ResourceManager.GetString("HaspStatus_InvalidFormat", Culture); }
        }

        public static string HaspStatus_InvalidHandle
        {
            get { return ResourceManager.GetString("HaspStatus_InvalidHandle", Culture); }
        }

        public static string HaspStatus_InvalidParameter
        {
            get { return ResourceManager.GetString("HaspStatus_InvalidParameter", Culture); }
        }

        public static string HaspStatus_InvalidVendorCode
        {
            get { return ResourceManager.GetString("HaspStatus_InvalidVendorCode", Culture); }
        }

        public static string HaspStatus_InvalidVendorLib
        {
            get { return ResourceManager.GetString("HaspStatus_InvalidVendorLib", Culture); }
        }

        public static string HaspStatus_LocalCommErr
        {
            get { return ResourceManager.GetString("HaspStatus_LocalCommErr", Culture); }
        }

        public static string HaspStatus_NotEnoughMemory
        {
            get { return ResourceManager.GetString("HaspStatus_NotEnoughMemory", Culture); }
        }

        public static string HaspStatus_RemoteCommErr
        {
            get { return ResourceManager.GetString("HaspStatus_RemoteCommErr", Culture); }
        }

        public static string HaspStatus_TerminalServiceDetected
        {
            get { return ResourceManager.GetString("HaspStatus_TerminalServiceDetected", Culture); }
        }

        public static string HaspStatus_TimeError
        {
            get { return ResourceManager.GetString("HaspStatus_TimeError", Culture); }
        }

        public static string HaspStatus_TooManyOpenFeatures
        {
            get { return ResourceManager.GetString("HaspStatus_TooManyOpenFeatures", Culture); }
        }

        public static string HaspStatus_TooManyUsers
        {
            get { return ResourceManager.GetString("HaspStatus_TooManyUsers", Culture); }
        }

        public static string HaspStatus_TooOldLM
        {
            get { return ResourceManager.GetString("HaspStatus_TooOldLM", Culture); }
        }

        public static string HaspStatus_UnknownError
        {
            get { return ResourceManager.GetString("HaspStatus_UnknownError", Culture); }
        }

        public static string HaspStatus_UnknownVcode
        {
            get { return ResourceManager.GetString("HaspStatus_UnknownVcode", Culture); }
        }

        public static string HaspStatus_VendorLibNotFound
        {
            get { return ResourceManager.GetString("HaspStatus_VendorLibNotFound", Culture); }
        }

        public static string Hasp_LicenseType
        {
            get { return ResourceManager.GetString("Hasp_LicenseType", Culture); }
        }

        public static string Hasp_LicenseType_Detached
        {
            get { return ResourceManager.GetString("Hasp_LicenseType_Detached", Culture); }
        }

        public static string Hasp_LicenseType_Executions
        {
            get { return ResourceManager.GetString("Hasp_LicenseType_Executions", Culture); }
        }

        public static string Hasp_LicenseType_Perpetual
        {
            get { return ResourceManager.GetString("Hasp_LicenseType_Perpetual", Culture); }
        }

        public static string Hasp_LicenseType_Subscription
        {
            get { return ResourceManager.GetString("Hasp_LicenseType_Subscription", Culture); }
        }

        public static string Hasp_LicenseType_Time
        {
            get { return ResourceManager.GetString("Hasp_LicenseType_Time", Culture); }
        }

        public static string Hasp_LicenseType_Trial
        {
            get { return ResourceManager.GetString("Hasp_LicenseType_Trial", Culture); }
        }

        public static string Hasp_NetworkLicenses
        {
            get { return ResourceManager.GetString("Hasp_NetworkLicenses", Culture); }
        }

        public static string Hasp_SerialNumber
        {
            get { return ResourceManager.GetString("Hasp_SerialNumber", Culture); }
        }

        public static string Nlcc_Status_AccountExpired
        {
            get { return ResourceManager.GetString("Nlcc_Status_AccountExpired", Culture); }
        }

        public static string Nlcc_Status_AccountIsDeniedByAdmin
        {
            get { return ResourceManager.GetString("Nlcc_Status_AccountIsDeniedByAdmin", Culture); }
        }

        public static string Nlcc_Status_AccountIsOnline
        {
            get { return ResourceManager.GetString("Nlcc_Status_AccountIsOnline", Culture); }
        }

        public static string Nlcc_Status_AccountLoggedOut
        {
            get { return ResourceManager.GetString("Nlcc_Status_AccountLoggedOut", Culture); }
        }

        public static string Nlcc_Status_Account_KickedOff_Or_LoggedInAnotherPlace
        {
            get { return ResourceManager.GetString("Nlcc_Status_Account_KickedOff_Or_LoggedInAnotherPlace", Culture); }
        }

        public static string Nlcc_Status_CannotAccessToNlccSrv
        {
            get { return ResourceManager.GetString("Nlcc_Status_CannotAccessToNlccSrv", Culture); }
        }

        public static string Nlcc_Status_InternalError
        {
            get { return ResourceManager.GetString("Nlcc_Status_InternalError", Culture); }
        }

        public static string Nlcc_Status_InvalidNlccAccount_Details
        {
            get { return ResourceManager.GetString("Nlcc_Status_InvalidNlccAccount_Details", Culture); }
        }

        public static string Nlcc_Status_InvalidNlccSrvURL
        {
            get { return ResourceManager.GetString("Nlcc_Status_InvalidNlccSrvURL", Culture); }
        }

        public static string Nlcc_Status_LostNlccSrvConnection
        {
            get { return ResourceManager.GetString("Nlcc_Status_LostNlccSrvConnection", Culture); }
        }

        public static string Nlcc_Status_NeedLogin
        {
            get { return ResourceManager.GetString("Nlcc_Status_NeedLogin", Culture); }
        }

        public static string Nlcc_Status_NoEmptySeat
        {
            get { return ResourceManager.GetString("Nlcc_Status_NoEmptySeat", Culture); }
        }

        public static string Nlcc_Status_NotSupportedFeatureId
        {
            get { return ResourceManager.GetString("Nlcc_Status_NotSupportedFeatureId", Culture); }
        }

        public static string Nlcc_Status_PasswordChangedAfterLogin
        {
            get { return ResourceManager.GetString("Nlcc_Status_PasswordChangedAfterLogin", Culture); }
        }

        public static string Nlcc_Statusg_NoPermissionToUseKaluza
        {
            get { return ResourceManager.GetString("Nlcc_Statusg_NoPermissionToUseKaluza", Culture); }
        }

        public static string ProtectionKeyType_LocalHardwareKey
        {
            get { return ResourceManager.GetString("ProtectionKeyType_LocalHardwareKey", Culture); }
        }

        public static string ProtectionKeyType_LocalSoftwareKey
        {
            get { return ResourceManager.GetString("ProtectionKeyType_LocalSoftwareKey", Culture); }
        }

        public static string ProtectionKeyType_NetworkConcurrentKey
        {
            get { return ResourceManager.GetString("ProtectionKeyType_NetworkConcurrentKey", Culture); }
        }

        public static string ProtectionKeyType_NlccAccountKey
        {
            get { return ResourceManager.GetString("ProtectionKeyType_NlccAccountKey", Culture); }
        }

        public static string ProtectionKeyType_SiteDetachedKey
        {
            get { return ResourceManager.GetString("ProtectionKeyType_SiteDetachedKey", Culture); }
        }

        public static string ProtectionKeyType_TrialKey
        {
            get { return ResourceManager.GetString("ProtectionKeyType_TrialKey", Culture); }
        }

        public static string ProtectionKeyType_Unknown
        {
            get { return ResourceManager.GetString("ProtectionKeyType_Unknown", Culture); }
        }
    }
}
