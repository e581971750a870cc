namespace SELRODEX.LISLib.Common
{
    public class HL7MessageDelimiter
    {
        /// <summary>
        /// MLLP framing: a message goes out as SB + body + EB + CR, so each sent frame is three
        /// bytes longer than its body.
        /// </summary>
        public const byte SB = 0x0b; //start block
        public const byte EB = 0x1c; //end block <FS><CR>
        public const byte CR = 0x0d; //<CR>
    }

    public class HL7ACKCODE
    {
        /// <summary>
        /// Acknowledgement codes an HL7 reply can carry.
        /// </summary>
        public const string AA = "AA";  //Original mode: Application Accept Enhanced mode: Application Acknowledgement Accept
        public const string AE = "AE";  //Original mode: Application Error Enhanced mode: Application Acknowledgement Error
        public const string AR = "AR";  //Original mode: Application Reject Enhanced mode: Application Acknowledgement Reject
    }
}
