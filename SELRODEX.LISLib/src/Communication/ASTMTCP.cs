/*
 * Runs the ASTM link as a TCP client. Init stores the configuration and handlers and starts in
 * NeutralState; Start then connects on a background thread and hands an ENQ to the current state.
 * Each Send writes bytes, lets the state start its timeout, and then blocks reading until a
 * control byte arrives, which ReceiveHandler routes to the current state. States replace
 * themselves through SetState and report through LISResponse and LISConnectionAbnormal, which
 * raise the events passed to Init.
 */
using System;
using SELRODEX.LISLib.Common;
using System.Net.Sockets;
using System.Threading;
using SELRODEX.LISLib.Log;

namespace SELRODEX.LISLib.Communication
{
    class ASTMTCP : IASTMTransmiter
    {
        #region 属性

        private TcpClient _Tcp = new System.Net.Sockets.TcpClient();
        public TcpClient Tcp
        {
            set { _Tcp = value; }
            get { return _Tcp; }
        }

        #endregion

        #region 事件
        //与上位通讯连接是否正常，
        private event ConnectStatusEventHandler _ConnectChanged;
        //联机结果回调事件
        private event ResultEventHandler _LISResponse;
        #endregion

        private const int _ReadTimeOut = 500;

        private IASTMState _state;

        private Configuration _currentConfiguration;

        #region 外部调用方法

        /// <summary>
        /// Must run before Start, because Connect reads _currentConfiguration and calls _state,
        /// both null until here. Handlers are added with +=, so a second Init subscribes them
        /// twice.
        /// </summary>
        public void Init(Configuration config, ResultEventHandler resultHandler, ConnectStatusEventHandler connectHandler)
        {
            this._LISResponse += resultHandler;
            this._ConnectChanged += connectHandler;
            this._currentConfiguration = config;

            _state = new NeutralState(this);
            _state.Init();
        }

        /// <summary>
        /// 启动指定端口检测
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            if (null == _Tcp)
            {
                _Tcp = new TcpClient();

            }
            // Connecting runs on a background thread so Start returns at once; the true result
            // says nothing about whether the connection succeeded.
            Thread thread = new Thread(new ThreadStart(Connect));
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        //连接Astm 中心
        public void Connect()
        {
            try
            {
                if (null == _Tcp)
                    return;

               _Tcp.Connect(_currentConfiguration.LISAddress, _currentConfiguration.LISPort);

                if (_Tcp.Connected)
                {
                    //发送 ENQ
                    _state.SendCmd(ASTMFrameControl.ENQ);
                }
            }
            catch (System.Exception ex)
            {
                ///LIS连接异常
                TxMessage txMessage = RxTxManager.GetInstance().DeTxQueue();

                // On a connect failure only the first queued request is dequeued and logged, and
                // the others stay queued. The Inactive status event then reports the lost link.
                if (null != txMessage)
                    LISLog.LogError(txMessage.ControlID, LOGDescription.IOException, LOGDescription.ASTM_ConnectedAbnormal_Detail_TCP, txMessage.Message.MsgText, LISLog.GetCurrentTime(),txMessage.SampleID);

                OnLISServerAbnormal(); 
            } 
        }

        /// <summary>
        /// 当上位机连接异常时触发
        /// </summary>
        private void OnLISServerAbnormal()
        { 
            _ConnectChanged(this, new LISLinkStatusArgs(LISLinkStatus.Inactive));
        }

        /// <summary>
        /// 停止程序
        /// </summary>
        /// <returns></returns>
        public void Stop()
        {
            // Closes the stream and the client and drops the reference. Connect then returns early
            // on its null check, and the next Start creates a fresh client.
            if (null != _Tcp)
            { 
                 if(_Tcp.Connected)
                {
                    NetworkStream stream = _Tcp.GetStream();
                    if (null != stream)
                    {
                        stream.Close();
                    }
                }
                _Tcp.Close();
                _Tcp = null;
            }
        }

        public void Send(byte data, bool waitresponse = true)
        {
            // Writes one control byte. With waitresponse false, the call returns right after the
            // state's timeout monitor starts, without reading a reply.
            NetworkStream stream = _Tcp.GetStream();
            stream.Write(new byte[] { data }, 0, 1);
            stream.Flush(); 

            //启动超时
            _state.StartTimeOutMonitor();

            if (waitresponse)
            {
                //阻塞远程接收
                this.Receive(stream);
            }
        }

        public void Send(byte[] frame)
        {
            if (null == _Tcp)
                return;

            NetworkStream stream = _Tcp.GetStream();

            if (null != frame)
                stream.Write(frame, 0, frame.Length);

            //启动超时
            _state.StartTimeOutMonitor();

            //阻塞远程接收
            this.Receive(stream);
        }


        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="stream"></param>
        private void Receive(NetworkStream stream)
        { 
            byte[] buffer = new byte[1];

            bool goon = true;
           
            while (goon)
            {
                int numberOfBytesRead = 0;
                int numberOfBytesToRead = 1;

                try
                { 
                    numberOfBytesRead = stream.Read(buffer, 0, numberOfBytesToRead);

                    // A short read means the peer closed the connection (Read returned 0), which
                    // ends the wait. An exception also ends it, and the state is not notified in
                    // either case.
                    if (numberOfBytesRead < numberOfBytesToRead)
                    {
                        break;
                    } 
                }
                catch
                {
                    break;
                }
                goon = this.ReceiveHandler(buffer[0]);
               
            }
        }

        private bool ReceiveHandler(byte data)
        {
            bool goon = false;

            // Only ACK, ENQ, EOT and NAK stop the read loop; every other byte is discarded. For
            // example, two data bytes followed by ACK are read as two ignored bytes, then
            // _state.ACK() runs and Receive returns.
            switch (data)
            {
                case ASTMFrameControl.ACK: //ACK
                    //ACK ---changeto sendstate
                    _state.ACK();
                    goon = false;
                    break;
                case ASTMFrameControl.ENQ: //ENQ
                    _state.ENQ();
                    goon = false;
                    break;
                case ASTMFrameControl.EOT://EOT
                    _state.EOT();
                    goon = false;
                    break;
                case ASTMFrameControl.NAK:  //NAK
                    _state.NAK();
                    goon = false;
                    break;
                default: //received over                     
                    goon = true;
                    break;
            }

            return goon;

        }
        #endregion

        public int MaxFrameLength
        {
            get { return ASTMFrameControl.TCPMaxFrameLength; }
        }

        public void LISConnectionAbnormal()
        { 
            _ConnectChanged(this, new LISLinkStatusArgs(LISLinkStatus.Inactive));
        }

        public void LISResponse(int ErrorCode)
        {
            ResultEventArgs arg = new ResultEventArgs();
            arg.ErrorCode = ErrorCode;
            // ErrorCode is used directly as the table index, so ErrorCode.LIS_REJECT (1) selects
            // the reject text. The handler passed to Init must be set, or invoking the event
            // throws.
            arg.HintMessage = ERRORDescription.ERRTable[ErrorCode];
 
            _LISResponse(arg);
        }

        public void SetState(IASTMState state)
        {
            // Only swaps the reference; ASTMState.ChangeToNextState calls this and then the new
            // state's Init.
            this._state = state;
        }
    }
}
