///-------------------------------------------------------------
/// Specification HIA-0977-3.4医学实验室信息系统与医院信息系统(LIS-HIS)通讯接口规范
/// Remarks:     7.4分析仪器与实验室信息系统通讯接口规范互制品 ( 2011年11月11日 )
///-------------------------------------------------------------
using SELRODEX.LISLib.Common;
using SELRODEX.LISLib.Log;
namespace SELRODEX.LISLib.HL7Message
{
    /// <summary>
    /// 应答消息
    /// </summary>
    class ACK_R01 : Message
    {
        /// <summary>
        /// Message名称枚举
        /// </summary>
        private class SegmentName
        {
            /// <summary>
            /// 消息头
            /// </summary>
            public const string MSH = "MSH";
            /// <summary>
            /// 分析仪器登记申请
            /// </summary>
            public const string UAC = "UAC";
            /// <summary>
            /// 分析仪器软件描述段
            /// </summary>
            public const string SFT = "SFT";
            /// <summary>
            /// 应答
            /// </summary>
            public const string MSA = "MSA";
            /// <summary>
            /// 错误提示
            /// </summary>
            public const string ERR = "ERR";
        }

        /// <summary>
        /// 类名构造函数
        /// </summary>
        public ACK_R01()
        {
            _Name = "ACK^R01";
        }

        /// <summary>
        /// Returns 0 when the reply's MSH or MSA is inconsistent, 1 when MSA-1 is AE or AR, and 2
        /// when the reply is accepted. MSA is checked only after MSH gives 2, and ERR is looked at
        /// only for 1.
        /// </summary>
        public override int Validate()
        {
            //验证 MSH
            int ret = ValidateHeader();
            if (ret != 2)
            {
                return ret;
            }
            //验证 MSA
            ret = ValidateMSA();
            if(ret == 2)
            {
                return 2;
            }
            //获取 错误提示ERR
            if (ret == 1)
            {
                ValidateERR();
            }
            return ret;
        }

        //验证 MSH的一致性
        private int ValidateHeader()
        {
            Segment seg = GetSegment(SegmentName.MSH);
            Field catchField = seg.GetField(11);     //1.11 处理标识
            Field sendApplication = seg.GetField(5); //1.5 发送应用程序名称
            Field sendFacility = seg.GetField(6);    //1.6 发送机构

            // The processing ID is required, but sending application and facility are compared
            // only when those fields are present, so a reply that omits them still passes.
            if (catchField == null)
            {
                return 0;
            }
            // Must match this message's own ProcessingID exactly.
            if (catchField.Value != ProcessingID)
            {
                return 0;
            }
            //应答报文的发送应用是原始发送消息的接受应用
            //应答报文的发送机构是原始发送消息的接受机构
            if (sendApplication != null && sendApplication.Value != SendApplication)
            {
                return 0;
            }
            if (sendFacility != null && sendFacility.Value != SendFacility)
            {
                return 0;
            }
            return 2;
        }

        //验证 MSA的一致性
        private int ValidateMSA()
        {
            // A reply without an MSA segment is inconsistent.
            Segment seg = GetSegment(SegmentName.MSA);
            if (seg == null)
            {
                return 0;
            }
            Field acknowledgeCode = seg.GetField(1);//1.MSA.1 确认码
            if (acknowledgeCode == null)
            {
                return 0;
            }
            //保持消息控制ID一致性
            Field originalMessageControlId = seg.GetField(2);//1.2 消息控制ID
            if (originalMessageControlId == null)
            {
                return 0;
            }
            // The control ID is recorded before the code is checked, so it is kept for AE and AR
            // replies as well as accepted ones.
            ValidateControlID = originalMessageControlId.Value;
            
            // Any acknowledgement code other than AE or AR, not only AA, counts as accepted.
            if (acknowledgeCode.Value == "AE")
            {
                return 1;
            }
            if (acknowledgeCode.Value == "AR")
            {
                return 1;
            }
            return 2;
        }

        private void ValidateERR()
        {
            Segment seg = GetSegment(SegmentName.ERR);
            // A missing ERR segment is skipped.
            if (seg == null)
            { 
                return; 
            }
            Field code =seg.GetField( 3);//1.ERR.3 错误代码
            Field desc =seg.GetField( 2);//1.ERR.2 系统消息
        }
    }
}
