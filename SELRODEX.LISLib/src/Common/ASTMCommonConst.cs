namespace SELRODEX.LISLib.Common
{
    /// <summary>
    /// Byte values of the ASTM control characters; the receive loop in ASTMTCP switches on ACK,
    /// ENQ, EOT and NAK and passes over every other byte.
    /// </summary>
    public class ASTMFrameControl
    {
        public const byte STX = 2; //frame start
        public const byte ETX = 3; //frame end without frame link
        public const byte EOT = 4; //message end
        public const byte ENQ = 5; // inquire
        public const byte ACK = 6; //positive response
        public const byte LF = 10;
        public const byte CR = 13; //telegram end
        public const byte NAK = 21; //negative response
        public const byte ETB = 23; //frame end with frame link

        //handshark protocol
        public const byte MaxFrameNumber = 7;

        /// <summary>
        /// Frame length caps; a transmitter reports the one for its link through MaxFrameLength,
        /// and TCP allows far longer frames than the serial port.
        /// </summary>
        public const int SerialPortMaxFrameLength = 240;

        public const int TCPMaxFrameLength = 63993;
    }

    /// <summary>
    /// ASTM Protocol Data Type 
    /// </summary>
    public class ObservationValueType
    {
        /// <summary>
        /// Type codes carried in NodeItem.ValueType.
        /// </summary>
        public const string NM = "NM"; //Numeric
        public const string ST = "ST"; //String Data--Coded entries
        public const string ED = "ED"; //encapsulated data
    }
}
