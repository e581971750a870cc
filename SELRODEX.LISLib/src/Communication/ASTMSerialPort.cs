/*
 * Drives an ASTM link over a serial port. Init builds the SerialPort from the configuration, wires
 * its receive and error events and puts a NeutralState in place; Start then opens the port and
 * asks the current state to send ENQ. Incoming single control characters go to whichever
 * IASTMState is current, and states swap themselves in through SetState. Every write goes through
 * Send, which then arms the current state's timeout monitor, so a state's timer starts only after
 * its own bytes leave. Link failures surface as an Inactive connect-status event, and protocol
 * outcomes as a result event.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using SELRODEX.LISLib.Common;
using SELRODEX.LISLib.Log;

namespace SELRODEX.LISLib.Communication
{
    class ASTMSerialPort : IASTMTransmiter
    {
        Configuration _currentSerialSettings;
        /// <summary>
        /// Current protocol state, replaced through SetState and consulted on every receive and
        /// every write, so it decides how each control character is handled.
        /// </summary>
        IASTMState _state;
        SerialPort _serialPort;

        private List<string> _sendDataBuffer;

        /// <summary>
        /// 初始化
        /// </summary>
        public ASTMSerialPort()
        {
            _sendDataBuffer = new List<string>();
        }

        /// <summary>
        /// 启动
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            // Init must have run first, because it creates both the port and the starting state
            // that Estibalished uses.
            bool isSuccess = Estibalished();

            return isSuccess;
        }


        /// <summary>
        /// 初始化配置
        /// </summary>
        /// <param name="config"></param>
        public void Init(Configuration config, ResultEventHandler resultHandler, ConnectStatusEventHandler connectHandler)
        {
            // Handlers are added rather than replaced, so calling Init a second time registers
            // them again.
            _LISResponse += resultHandler;
            _ConnectChanged += connectHandler;

            _currentSerialSettings = config;
            // A port that is already open is closed before it is replaced, so re-initialising does
            // not keep the old handle on the COM port.
            if (_serialPort != null && _serialPort.IsOpen)
            {
                _serialPort.Close();
            }
            _serialPort = new SerialPort(_currentSerialSettings.ComPort,
                        _currentSerialSettings.BaudRate,
                        _currentSerialSettings.Parity,
                        _currentSerialSettings.DataBits,
                        _currentSerialSettings.StopBits);
            // SerialPort raises DataReceived on a worker thread, so every state callback reached
            // through Receive runs off the caller's thread.
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(_SerialPort_DataReceived);
            _serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(_SerialPort_ErrorReceived);

            //初始化状态到neutral
            _state = new NeutralState(this);
            _state.Init();

        }

        /// <summary>
        /// 建立连接
        /// </summary>
        /// <returns></returns>
        public bool Estibalished()
        {
            try
            {
                _serialPort.Open();
            }
            catch (Exception)
            {
                // When the port cannot be opened, DeTxQueue supplies a pending message only so
                // that the failure can be logged against its control and sample IDs.
                TxMessage txMessage = RxTxManager.GetInstance().DeTxQueue();
                if (txMessage != null)
                {
                    LISLog.LogError(txMessage.ControlID, LOGDescription.IOException,
                    LOGDescription.ASTM_ConnectedAbnormal_Detail_RS232, txMessage.Message.MsgText, LISLog.GetCurrentTime(), txMessage.SampleID);
                }
                LISConnectionAbnormal();
                return false;
            }
            //发送ENQ
            _state.SendCmd(ASTMFrameControl.ENQ);
            return true;
        }

        /// <summary>
        /// Acts only on a chunk that is exactly one ACK, ENQ, EOT or NAK character, calling the
        /// method of the same name on the current state. Anything else, including several
        /// characters read in one go, is ignored.
        /// </summary>
        private void Receive(string sReceive)
        {
            if (sReceive == Encoding.ASCII.GetString(new byte[1] { ASTMFrameControl.ACK }))
            {
                _state.ACK();
                return;
            }
            if (sReceive == Encoding.ASCII.GetString(new byte[1] { ASTMFrameControl.ENQ }))
            {
                _state.ENQ();
                return;
            }
            if (sReceive == Encoding.ASCII.GetString(new byte[1] { ASTMFrameControl.EOT }))
            {
                _state.EOT();
                return;
            }
            if (sReceive == Encoding.ASCII.GetString(new byte[1] { ASTMFrameControl.NAK }))
            {
                _state.NAK();
                return;
            }
        }

        /// <summary>
        /// 定义串口连接状态变化事件
        /// </summary>
        event ConnectStatusEventHandler _ConnectChanged;
        /// <summary>
        /// 处理返回结果
        /// </summary>
        event ResultEventHandler _LISResponse;

        #region ISerialSettings
        internal SerialPort Port
        {
            get { return _serialPort; }

        }
        #endregion ISerialSettings

        /// <summary>
        /// Chunk size that TransferState uses when it splits a message into frames on this link.
        /// </summary>
        public int MaxFrameLength
        {
            get { return ASTMFrameControl.SerialPortMaxFrameLength; }
        }

        public void LISResponse(int ErrorCode)
        {
            // Looks up the hint text for the code in ERRTable and raises the result event
            // synchronously on the calling thread. The event is invoked without a null check, so
            // Init must have registered a handler.
            ResultEventArgs arg = new ResultEventArgs();
            arg.ErrorCode = ErrorCode;
            arg.HintMessage = ERRORDescription.ERRTable[ErrorCode];
            _LISResponse(arg);
        }

        public void LISConnectionAbnormal()
        {
            _ConnectChanged(this, new LISLinkStatusArgs(LISLinkStatus.Inactive));
        }

        public void Send(byte data, bool waitresponse = true)
        {
            // Every single-byte write, whether ENQ or EOT, arms the current state's timeout
            // monitor as soon as the byte is written.
            _serialPort.Write(new byte[1] { data }, 0, 1);
            _state.StartTimeOutMonitor();
        }

        public void Send(byte[] framebytes)
        {

            // A null frame writes nothing and arms no timer.
            if (framebytes != null)
            {
                _serialPort.Write(framebytes, 0, framebytes.Length);
                _state.StartTimeOutMonitor();
            }
        }

        private void _SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // ReadExisting returns whatever has arrived so far, which may be more than one
                // byte. Any exception from reading or dispatching is reported as a lost link.
                string sReceive = _serialPort.ReadExisting();

                Receive(sReceive);
            }
            catch (Exception)
            {
                LISConnectionAbnormal();
            }

        }

        /// <summary>
        /// 切换状态
        /// </summary>
        /// <param name="state"></param>
        public void SetState(IASTMState state)
        {
            // Only swaps the reference; it does not call Init on the new state.
            _state = state;
        }

        private void _SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // Any serial line error, such as framing, parity or overrun, is treated as a lost
            // link.
            LISConnectionAbnormal();
        }

        public void Stop()
        {
            try
            {
                // A failure while closing is reported as a lost link instead of being thrown.
                _serialPort.Close();
            }
            catch (Exception)
            {
                LISConnectionAbnormal();
            }
        }
    }
}
