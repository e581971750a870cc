// Stand-in for the protection-key (HASP) runtime API, which no registry serves: the status codes
// that the licensing code names. See Hasp.cs.
namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk,
        AlreadyLoggedOut,
        BrokenSession,
        CloneDetected,
        DeviceError,
        DriverNotFound,
        DriverTooOld,
        EmptyScopeResults,
        FeatureExpired,
        FeatureNotFound,
        FeatureTypeNotImplemented,
        HardwareModified,
        HaspNotFound,
        InsufficientMemory,
        InvalidFormat,
        InvalidHandle,
        InvalidParameter,
        InvalidVendorCode,
        InvalidVendorLib,
        LocalCommErr,
        RemoteCommErr,
        TerminalServiceDetected,
        TimeError,
        TooManyOpenFeatures,
        TooManyUsers,
        TooOldLM,
        UnknownVcode,
        UpdateAlreadyAdded,
        VendorLibNotFound
    }
}
