/*
 * Holds the LIS link settings in one shared LISConfigData object and moves them to and from the
 * application's Settings.Default store: a network flag, the protocol type, the command timeout,
 * the TCP address and port, and the serial port parameters. Callers get the object with
 * GetInstance and call LoadConfigData to replace the field defaults with stored values. They then
 * edit the fields and call SaveConfigData to write them back and persist them. NetWorkConfigure
 * and SerialPortConfigure only group the fields for each transport.
 */
using System.IO.Ports;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.LISLib;

namespace SELRODEX.Kaluza.UI.LIS
{
    public class LISConfigData
    {
        /// <summary>
        /// These defaults, and those in the two nested objects, apply only until LoadConfigData
        /// overwrites them.
        /// </summary>
        public bool UseNetWork = true;
        public LISTYPE LisType = LISTYPE.ASTM_TCP;

        /// <summary>
        /// LoadConfigData and SaveConfigData do not read or write this field, so it keeps this
        /// value unless code sets it.
        /// </summary>
        public int MaxLISSendAttempts = 3;
        public int CommandTimeoutSeconds = 15;

        /// <summary>
        /// Created once with the object and never replaced; Load and Save copy into and out of
        /// these same instances, so references held elsewhere stay current.
        /// </summary>
        public NetWorkConfigure NetWork = new NetWorkConfigure();
        public SerialPortConfigure SerialPort = new SerialPortConfigure();

        /* 单实例 */
        private static LISConfigData _Self = null;

        /// <summary>
        /// Private, so GetInstance is the only way to obtain the object.
        /// </summary>
        private LISConfigData() { }

        /// <summary>
        /// Creates the instance on the first call; every later call returns that same object, so
        /// all callers share one set of fields.
        /// </summary>
        public static LISConfigData GetInstance()
        {
            if (_Self == null)
            {
                _Self = new LISConfigData();
            }
            return _Self;
        }

        /// <summary>
        /// 载入配置文件
        /// </summary>
        public void LoadConfigData()
        {
            UseNetWork = Settings.Default.LIS_Config_UseNetWork;

            CommandTimeoutSeconds = Settings.Default.LIS_CommandTimeOut;

            NetWork.LISAddress = Settings.Default.LIS_Config_NetWorAddress;
            NetWork.LISPort = Settings.Default.LIS_Config_NetWorkPort;

            // The setting holds the enum as an int. The cast maps it back without a range check,
            // and SaveConfigData stores it again as (int)LisType.
            LisType = (LISTYPE)Settings.Default.LIS_Config_LISTYPE;

            SerialPort.ComPort = Settings.Default.LIS_Config_ComPort;
            SerialPort.BaudRate = Settings.Default.LIS_Config_BaudRate;
            SerialPort.RTSEnable = Settings.Default.LIS_Config_RTSEnable;
            SerialPort.StopBits = Settings.Default.LIS_Config_StopBits;
            SerialPort.Parity = Settings.Default.LIS_Config_Parity;
            SerialPort.DataBits = Settings.Default.LIS_Config_DataBits;
            SerialPort.UseCRC16 = Settings.Default.LIS_Config_UseCRC16;
        }

        /// <summary>
        /// 保存配置文件
        /// </summary>
        public void SaveConfigData()
        {
            // These assignments only change the in-memory settings object; nothing is persisted
            // until Save runs at the end.
            Settings.Default.LIS_Config_UseNetWork = UseNetWork;

            Settings.Default.LIS_CommandTimeOut = CommandTimeoutSeconds;

            Settings.Default.LIS_Config_NetWorAddress = NetWork.LISAddress;
            Settings.Default.LIS_Config_NetWorkPort = NetWork.LISPort;
             
            Settings.Default.LIS_Config_ComPort = SerialPort.ComPort;
            Settings.Default.LIS_Config_BaudRate = SerialPort.BaudRate;
            Settings.Default.LIS_Config_RTSEnable = SerialPort.RTSEnable;
            Settings.Default.LIS_Config_StopBits = SerialPort.StopBits;
            Settings.Default.LIS_Config_Parity = SerialPort.Parity;
            Settings.Default.LIS_Config_DataBits = SerialPort.DataBits;
            Settings.Default.LIS_Config_UseCRC16 = SerialPort.UseCRC16;
            Settings.Default.LIS_Config_LISTYPE = (int)LisType;

            // Persists the settings store; without this call the values assigned above are lost
            // when the application exits.
            Settings.Default.Save();
        }
    }

    /// <summary>
    /// LIS配置信息类 - TCP
    /// </summary>
    public class NetWorkConfigure
    {
        public string LISAddress = "127.0.0.1";
        public int LISPort = 8080;
    }

    /// <summary>
    /// LIS配置信息类 - SerialPort
    /// </summary>
    public class SerialPortConfigure
    {
        /// <summary>
        /// Serial defaults: COM1 at 9600 baud, 8 data bits, no parity, one stop bit, RTS off.
        /// </summary>
        public string ComPort = "COM1";
        public int BaudRate = 9600;
        public bool RTSEnable = false;
        public StopBits StopBits = StopBits.One;
        public Parity Parity = Parity.None;
        public int DataBits = 8;
        public bool UseCRC16 = false;               // 报文读取时 是否校验CRC16 
    }
}
