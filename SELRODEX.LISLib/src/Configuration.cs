/*
 * Holds the settings for one LIS link: the link type, the retry count, the command timeout, a
 * network address and port, and serial-port settings with their defaults.
 */
using System;
using System.IO.Ports;

namespace SELRODEX.LISLib
{
    public class Configuration
    {
        public LISTYPE Type;
        public int MaxLISSendAttempts = 3;
        public int CommandTimeoutSeconds = 15;
        public String LISAddress = "";
        public int LISPort;
        public string ComPort = "COM1";
        public int BaudRate = 9600;
        public bool RTSEnable;
        /// <summary>
        /// Left at the enum default, which for Parity is None.
        /// </summary>
        public Parity Parity;
        public StopBits StopBits = StopBits.One;
        public int DataBits = 8;
        public bool UseCRC16;
    }
}
