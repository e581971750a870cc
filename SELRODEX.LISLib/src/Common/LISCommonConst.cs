/*
 * Holds the library's fixed result codes and the localized texts that go with them. ErrorCode
 * values index ERRTable, and LOGDescription exposes resource strings used when logging connection
 * and transfer errors.
 */
using SELRODEX.LISLib.Properties;

namespace SELRODEX.LISLib.Common
{
    public class ErrorCode
    {
        /// <summary>
        /// These values are positions in ERRORDescription.ERRTable. ASTMTCP.LISResponse uses the
        /// code directly as the index, so 0 gives the timeout text, 1 the reject text and 2 the
        /// accept text.
        /// </summary>
        public const int LIS_RESPONSE_TIMEOUT = 0;
        public const int LIS_REJECT = 1;
        public const int SUCCESS = 2;
    }

    public class ERRORDescription
    {
        public ERRORDescription()
        {

        }

        /// <summary>
        /// A code outside 0 to 3 makes the lookup throw IndexOutOfRangeException; index 3 yields an
        /// empty hint.
        /// </summary>
        public static string[] ERRTable = { Resources.LIS_ERR_TimeOut, Resources.LIS_ERR_Reject, Resources.LIS_ACCEPT, "" };
    }

    /// <summary>
    /// LOG描述
    /// </summary>
    public class LOGDescription
    {
        public LOGDescription() { }

        /// <summary>
        /// 通用连接异常描述
        /// </summary>
        public static readonly string IOException = Resources.LOGDescription_IOException;

        public static readonly string HL7_ConnectedAbnormal_Detail = Resources.LOGDescription_HL7_ConnectedAbnormal_Detail;

        public static readonly string SendAbnormal_Detail = Resources.LOGDescription_SendAbnormal_Detail;

        public static readonly string ReceiveAbnormal_Detail = Resources.LOGDescription_ReceiveAbnormal_Detail;

        public static readonly string LISTIMEOUT_Detail = Resources.LOGDescription_LISTIMEOUT_Detail;

        public static readonly string LISTIMEOUT = Resources.LOGDescription_LISTIMEOUT;

        public static readonly string LISREREJECT = Resources.LOGDescription_LISREREJECT;

        public static readonly string ASTM_ConnectedAbnormal_Detail_RS232 = Resources.LOGDescription_ASTM_ConnectedAbnormal_Detail_RS232;

        public static readonly string ASTM_ConnectedAbnormal_Detail_TCP = Resources.LOGDescription_ASTM_ConnectedAbnormal_Detail_TCP;
    }

    public class AstmMessageDelimiter
    {

    }

}
