/*
 * Edits the LIS connection settings held in the shared LISConfigData singleton. It loads the
 * stored data, fills the network text boxes and the serial-port lists, and checks one of the three
 * radio buttons to match LisType. The radio handlers switch the mode flags and change LisType in
 * the config right away. Save validates either the network or the serial section, chosen by
 * UseNetWork, then the timeout, and then writes the config. Helper pairs convert StopBits and
 * Parity to and from the strings used in the combo lists.
 */
using System;
using System.Collections.Generic;
using DevComponents.WpfRibbon;
using System.IO.Ports;
using SELRODEX.LISLib;
using System.ComponentModel;

namespace SELRODEX.Kaluza.UI.LIS
{
    /// <summary>
    /// Interaction logic for LISOptionWindow.xaml
    /// </summary>
    public partial class LISOptionWindow : AdvWindow, INotifyPropertyChanged
    {
        #region Data Member

        /// <summary>
        /// This is the shared instance, so radio-button clicks change UseNetWork and LisType in it
        /// at once, before Save is pressed. Only SaveConfigData writes it out.
        /// </summary>
        private LISConfigData _configData = LISConfigData.GetInstance();
        private List<string> _portNameList = new List<string>();
        private string _currentPortName;
        private List<int> _baudRateList;        
        private int _currentBaudRate;
        private List<string> _stopBitsList;        
        private string _currentStopBit;
        private List<string> _parityList;        
        private string _currentParity;
        private List<int> _dataBitsList;        
        private int _currentDataBit;       
        
        /// <summary>
        /// Only the HL7 flag lives in the window. TCP mode is stored in the config itself.
        /// </summary>
        private bool _IsHL7 = false;
        #endregion

        #region Interface

        public LISConfigData ConfigData
        {
            get { return _configData; }
        }

        public List<string> PortNameList
        {
            get { return _portNameList; }
            set
            {
                _portNameList = value;
                OnPropertyChanged("PortNameList");
            }
        }

        public string CurrentPortName
        {
            get { return _currentPortName; }
            set
            {
                _currentPortName = value;
                OnPropertyChanged( "CurrentPortName");
            }
        }

        public List<int> BaudRateList
        {
            get { return _baudRateList; }
            set
            {
                _baudRateList = value;
                OnPropertyChanged( "BaudRateList");
            }
        }

        public int CurrentBaudRate
        {
            get { return _currentBaudRate; }
            set
            {
                _currentBaudRate = value;
                OnPropertyChanged( "CurrentBaudRate");
            }
        }

        public List<string> StopBitsList
        {
            get { return _stopBitsList; }
            set
            {
                _stopBitsList = value;
                OnPropertyChanged( "StopBitsList");
            }
        }

        public string CurrentStopBit
        {
            get { return _currentStopBit; }
            set
            {
                _currentStopBit = value;
                OnPropertyChanged( "CurrentStopBit");
            }
        }

        public List<string> ParityList
        {
            get { return _parityList; }
            set
            {
                _parityList = value;
                OnPropertyChanged( "ParityList");
            }
        }

        public string CurrentParity
        {
            get { return _currentParity; }
            set
            {
                _currentParity = value;
                OnPropertyChanged( "CurrentParity");
            }
        }

        public List<int> DataBitsList
        {
            get { return _dataBitsList; }
            set
            {
                _dataBitsList = value;
                OnPropertyChanged( "DataBitsList");
            }
        }

        public int CurrentDataBit
        {
            get { return _currentDataBit; }
            set
            {
                _currentDataBit = value;
                OnPropertyChanged("CurrentDataBit");
            }
        }

        /// <summary>
        /// There is no backing field: reading and writing go straight to ConfigData.UseNetWork, so
        /// setting this property changes the config.
        /// </summary>
        public bool IsTCPMode
        {
            get
            {
                return ConfigData.UseNetWork;
            }
            set
            {
                ConfigData.UseNetWork = value;
              
                OnPropertyChanged("IsTCPMode");
            }
        }
        public bool IsHL7
        {
            get
            {
                return _IsHL7;
            }
            set
            {
                _IsHL7 = value;
                OnPropertyChanged("IsHL7");
            }
        }
        /// <summary>
        /// Plain auto-properties raise no PropertyChanged event, so LoadSerialPortConfigure raises
        /// it after assigning them, and the check boxes show the stored values.
        /// </summary>
        public bool CRCChecked{ get; set;}

        /// <summary>
        /// Two-way binding from the check box writes this value, and SaveSerial copies it into
        /// SerialPort.RTSEnable.
        /// </summary>
        public bool RTSChecked { get; set; }
        #endregion

        #region Constructor
        public LISOptionWindow()
        {
            // InitializeComponent must run first, because LoadData uses the named controls it
            // creates.
            InitializeComponent();
            LoadData();
            
        }

        #endregion    

        #region Private Methods

        private void LoadData()
        {
            // The window is its own binding source for the lists, the current values and the mode
            // flags.
            DataContext = this;

            // Reloads the singleton from storage, so any earlier unsaved changes in it are
            // replaced before the controls are filled.
            _configData.LoadConfigData();

            LoadNetWorkConfigure();
            LoadSerialPortConfigure();
            // All three radio buttons are cleared, then one is checked by LisType. A LisType
            // outside these three cases leaves none checked and keeps IsHL7 and IsTCPMode as they
            // were.
            _HL7NetWorkRadioBtn.IsChecked = false;

            _ASTMSerialPortRadioBtn.IsChecked = false;
            _ASTMTCPIPRadioBtn.IsChecked = false;
            switch (_configData.LisType)
            {
                case LISTYPE.HL7:
                    _HL7NetWorkRadioBtn.IsChecked = true;
                    IsHL7 = true;
                    // The IsTCPMode setter writes UseNetWork = true back into the config, so the
                    // flag matches the HL7 type.
                    IsTCPMode = true;
                    break;
                case LISTYPE.ASTM_TCP:
                    _ASTMTCPIPRadioBtn.IsChecked = true;
                    IsHL7 = false;
                    IsTCPMode = true;                    
                    break;
                case LISTYPE.ASTM_SERIALPORT:
                    _ASTMSerialPortRadioBtn.IsChecked = true;
                    IsHL7 = false;
                    IsTCPMode = false;                    
                    break;
            }
            
           
        }
        // 加载网络配置信息
        private void LoadNetWorkConfigure()
        {
            // The port and timeout are shown as text and are parsed again only on save.
            _IPAdressTextBox.Text = _configData.NetWork.LISAddress;
            _ServerPortTextBox.Text = _configData.NetWork.LISPort.ToString();

            _TimeOutTextBox.Text = _configData.CommandTimeoutSeconds.ToString();

        }

        // 电脑中的端口
        private void LoadSerialPortConfigure()
        {
            FetchAvailPortComPort();
            SetupBaudRates();
            SetupDataBits();
            SetupStopBits();
            SetupParity();
            // CRC
            this.CRCChecked = _configData.SerialPort.UseCRC16;
            OnPropertyChanged("CRCChecked");

            this.RTSChecked = _configData.SerialPort.RTSEnable;
            OnPropertyChanged("RTSChecked");
        }

        #region Serial Port
        private void FetchAvailPortComPort()
        {
            // PropertyChanged is raised when the empty list is assigned. The following AddRange
            // raises nothing.
            PortNameList = new List<string>();
            string[] ports = SerialPort.GetPortNames();
            PortNameList.AddRange(ports);
            // With no ports present, CurrentPortName stays as it was. If the saved port is
            // missing, the first one is used: a saved "COM3" with only COM1 and COM4 present gives
            // COM1.
            if (PortNameList.Count > 0)
                CurrentPortName = IsAvailiblePort(_configData.SerialPort.ComPort) ? _configData.SerialPort.ComPort : PortNameList[0];
            
        }
        private bool IsAvailiblePort(string portName)
        {
            foreach(string port in PortNameList)
            {
                // The comparison is exact and case-sensitive.
                if (port == portName)
                    return true;
            }
            return false;
        }
        private void SetupBaudRates()
        {
            BaudRateList = new List<int>();
            BaudRateList.Add(4800);          
            BaudRateList.Add(9600);
            BaudRateList.Add(19200); 
            BaudRateList.Add(38400);            
            BaudRateList.Add(57600);

            // The stored rate is taken as it is, whether or not it is one of the five listed.
            CurrentBaudRate = _configData.SerialPort.BaudRate;
        }

        private void SetupDataBits()
        {
            DataBitsList = new List<int>();
            // Only 8 data bits are offered.
            DataBitsList.Add(8);
            CurrentDataBit = _configData.SerialPort.DataBits;
        }

        private void SetupStopBits()
        {
            StopBitsList = new List<string>();
            // Only "One" is offered. The string must match a case in ParseStopBit to convert back.
            StopBitsList.Add("One");
            CurrentStopBit = ParseStopBitToString( _configData.SerialPort.StopBits);
        }

        private void SetupParity()
        {
            ParityList = new List<string>();
            // These names must match the cases in ParseParity exactly. "Mark" and "Space" convert
            // both ways but are not offered.
            ParityList.Add("Even");
            ParityList.Add("Odd");
            ParityList.Add("None");
            CurrentParity = ParseParityToString(_configData.SerialPort.Parity);
        }        
       
        #endregion

        #endregion

        #region  Event Method TCP

        private void _NetWorkRadioBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            IsHL7 = true;
            IsTCPMode = true;
            // IsTCPMode has already set UseNetWork, so this writes the same value again. The
            // LisType change applies immediately, not on save.
            _configData.UseNetWork = true;
            _configData.LisType = SELRODEX.LISLib.LISTYPE.HL7;
        }

        private void _SerialPortRadioBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            IsHL7 = false;
            IsTCPMode = false;
            _configData.UseNetWork = false;
            _configData.LisType = SELRODEX.LISLib.LISTYPE.ASTM_SERIALPORT;
        }
        private bool SaveNetWork()
        {
           // The IP is checked before the port. On failure the hint is shown, the method returns
           // false and nothing further is saved.
           bool ret = IsValidIPAddress(_IPAdressTextBox.Text);
           if (ret)
               _configData.NetWork.LISAddress = _IPAdressTextBox.Text;
           else
           {
               ShowFailedHintMessage(true, Properties.Resources.LIS_Option_Invalid_IP);
               return false;
           }
            try
            {
                // Any text that parses as an Int32 is accepted, with no range check. The address
                // has already been written by the time a bad port returns false.
                _configData.NetWork.LISPort = Convert.ToInt32(_ServerPortTextBox.Text);
            }
            catch(Exception )
            {
                
                ShowFailedHintMessage(true, Properties.Resources.LIS_Option_Invalid_Port);
                return false;
            }
            // Success hides the hint that an earlier failed save may have shown.
            ShowFailedHintMessage(false, "");
            return true;
        }
        private bool IsValidIPAddress(string ip)
        {
            string validateip = ip.Trim();
            string[] IPpart = validateip.Split(new char[] { '.' });
            if (IPpart.Length != 4)
                return false;

            try
            {              
                for (int i = 0; i < IPpart.Length; i++)
                {
                    string part = IPpart[i];
                    int octet = Convert.ToInt32(part);
                    if (!(octet >= 0 && octet <= 255))
                        return false;

                }
            }
            catch(Exception )
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Event Method Serial Port
        // 串口配置
        private bool SaveSerial()
        {
            // The bound current values are copied without checks, so this method always returns
            // true. Strings that the parsers do not know fall back to None.
            _configData.SerialPort.ComPort = CurrentPortName;
            _configData.SerialPort.BaudRate = CurrentBaudRate;
            _configData.SerialPort.DataBits = CurrentDataBit;
            _configData.SerialPort.StopBits = ParseStopBit(CurrentStopBit);
            _configData.SerialPort.Parity = ParseParity(CurrentParity);
            _configData.SerialPort.RTSEnable = RTSChecked;
            _configData.SerialPort.UseCRC16 = CRCChecked;
            return true;
        }
        #endregion

        #region Common

        /// <summary>
        /// 控件点击时间处理函数，将各种配置保存到物理文件
        /// </summary>
        private void SaveButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool ret = false;           
            // Only the active mode's section is saved. Edits in the other section are not copied
            // into the config.
            if( _configData.UseNetWork)
            {
                ret = SaveNetWork();
            }
            else
            {
                ret = SaveSerial();                
            }
            if (ret)
            {

                // SaveConfigData runs whether or not the timeout passed. An invalid timeout leaves
                // the earlier CommandTimeoutSeconds in the saved data and shows the hint.
                SaveCommon();
                _configData.SaveConfigData();
            }
        }               

        private StopBits ParseStopBit(string sValue)
        {
            // A string matching no case gives StopBits.None.
            StopBits stopBit = StopBits.None;
            switch (sValue)
            {
                case "None": stopBit = StopBits.None;
                    break;
                case "One":stopBit = StopBits.One;
                    break;
                case "Two": stopBit = StopBits.Two;
                    break;
                case "OnePointFive": stopBit = StopBits.OnePointFive;
                    break;
            }
            return stopBit;
        }
        private string ParseStopBitToString(StopBits sbVale)
        {
            // An enum value with no case gives an empty string.
            string result = string.Empty;
            switch (sbVale)
            {
                case StopBits.None: result = "None";
                    break;
                case StopBits.One : result = "One";
                    break;
                case StopBits.Two: result = "Two";
                    break;
                case StopBits.OnePointFive: result = "OnePointFive";
                    break;
            }
            return result;
        }

        private Parity ParseParity(string sValue)
        {
            // A string matching no case gives Parity.None.
            Parity parity = Parity.None;
            switch (sValue)
            {
                case "Even": parity = Parity.Even;
                    break;
                case "Mark":
                    parity = Parity.Mark;
                    break;
                case "None":
                    parity = Parity.None;
                    break;
                case "Odd":
                    parity = Parity.Odd;
                    break;
                case "Space":
                    parity = Parity.Space;
                    break;                
            }
            return parity;
        }
        private string ParseParityToString(Parity parValue)
        {
            string result = string.Empty;
            switch (parValue)
            {
                case Parity.Even:
                    result = "Even";
                    break;
                case Parity.Mark:
                    result = "Mark";
                    break;
                case Parity.None:
                    result = "None";
                    break;
                case Parity.Odd:
                    result = "Odd";
                    break;
                case Parity.Space:
                    result = "Space";
                    break;
            }
            return result;
        }
        private void ShowFailedHintMessage(bool show, string message = "")
        {
            // The message is set even when hiding, and an empty message clears the label.
            _HintMessageLabel.Content = message;
            _HintMessageLabel.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void SaveCommon()
        {
            if(IsValidTimeOut(_TimeOutTextBox.Text))
            {
                // The text already passed IsValidTimeOut, so this conversion succeeds.
                int value = Convert.ToInt32(_TimeOutTextBox.Text);
                _configData.CommandTimeoutSeconds = value;
                ShowFailedHintMessage(false, "");
            }
            else
            {                
                ShowFailedHintMessage(true, Properties.Resources.LIS_Option_Invalid_Timeout);
            }
        }
        private bool IsValidTimeOut(string value)
        {
            try
            {
                int valueInt = Convert.ToInt32(value);
                // The timeout must be at least 10 seconds, with no upper limit: "9" fails, "10"
                // passes, and "abc" fails through the catch.
                if (valueInt < 10)
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The names passed in must match the property names exactly for the bindings to refresh.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region ASTM TCP/IP
        private void _ASTMTCPIPRadioBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {            
            // The ASTM TCP/IP choice keeps TCP mode but clears the HL7 flag, and it sets LisType
            // to ASTM_TCP at once.
            this.IsHL7 = false;
            IsTCPMode = true;
            _configData.UseNetWork = true;            
            _configData.LisType = SELRODEX.LISLib.LISTYPE.ASTM_TCP;
        }
        #endregion
    }
}
