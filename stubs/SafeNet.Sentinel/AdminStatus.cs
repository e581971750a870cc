// Stand-in for the licence-manager admin API (SafeNet.Sentinel): the status codes its callers name.
// The success names that the callers use are one value.
namespace SafeNet.Sentinel
{
    public enum AdminStatus
    {
        API_STATUS_OK = 0,
        ADMIN_OK = API_STATUS_OK,
        OK = API_STATUS_OK,
        StatusOk = API_STATUS_OK,
        Success = API_STATUS_OK,
        SP_SUCCESS = API_STATUS_OK,
        /// <summary>
        /// After success, the codes are numbered 1, 2, 3 and on in order of declaration, so a code
        /// cast to an integer need not match the licence manager's own numbering.
        /// </summary>
        API_STATUS_INSUFFICIENT_MEMORY,
        API_STATUS_CONTEXT_CORRUPT,
        API_STATUS_LM_NOT_FOUND,
        API_STATUS_LM_TOO_OLD,
        API_STATUS_LOCAL_NW_ERROR,
        API_STATUS_METHOD_NOT_ALLOWED_REMOTE,
        API_STATUS_INTEGRATED_LM_NOT_ALLOWED,
        API_STATUS_UPDATE_ERROR,
        API_STATUS_DOT_NET_PROXY_OUT_OF_DATE,
        API_STATUS_PROGRAM_ERROR_IN_XML,
        API_STATUS_SCOPE_ERROR,
        API_STATUS_ILLEGAL_VALUE,
        API_STATUS_READONLY_VALUE,
        API_STATUS_VALUE_NOT_FOUND,
        API_STATUS_INVALID_PARAMETER,
        API_STATUS_INVALID_VENDOR_CODE,
        API_STATUS_UNKNOWN_VENDOR_CODE,
        API_STATUS_CONNECT_NOT_CALLED,
        API_STATUS_RESULT_TOO_BIG,
        API_STATUS_PSW_REQUIRED,
        API_STATUS_ERROR_SETTING_NEW_PSW,
        API_STATUS_SCOPE_RESULTS_EMPTY,
        API_STATUS_FILE_UNREADABLE,
        NoApiDylib,
    }
}
