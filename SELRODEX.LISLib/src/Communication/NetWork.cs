/*
 * Carries HL7 messages to the LIS over a TCP client connection. Start connects on a background
 * thread, and once connected a send thread takes one request from the shared RxTxManager transmit
 * queue every five seconds. It wraps the request in block bytes, writes it and records it as
 * awaiting confirmation. A receive thread reads only while confirmations are pending, collects
 * bytes in _Cache, cuts out each complete framed message and queues its body. Stop nulls the
 * client, which ends both thread loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using SELRODEX.LISLib.Log;
using SELRODEX.LISLib.Common;


namespace SELRODEX.LISLib.Communication
{
    class NetWork
    {
        #region TCP属性

        private TcpClient _Tcp;

        public TcpClient Tcp
        {
            set { _Tcp = value; }
            get { return _Tcp; }
        }

        private string _IPAddress;

        public string IPAddress
        {
            set { _IPAddress = value; }
            get { return _IPAddress; }
        }

        private int _Port;

        public int Port
        {
            set { _Port = value; }
            get { return _Port; }
        }

        //是否已经连接？
        public bool Connected
        {
            get { return (_Tcp != null && _Tcp.Connected); }
        }

        //包发送超时
        public int TimeOut
        {
            // Used as the NetworkStream read timeout, in milliseconds, for each receive.
            get;
            set;
        }
        #endregion

        //连接状态
        private event ConnectStatusEventHandler _ConnectChanged;

        //数据缓存区
        private List<byte> _Cache = new List<byte>();
        private object _CacheLock = new object();

        public void SetUp(string IPAddress, int Port, ConnectStatusEventHandler connectchanged)
        {
            this._IPAddress = IPAddress;
            this._Port = Port;
            this._ConnectChanged = connectchanged;
        }

        /// <summary>
        /// 启动网络
        /// </summary>
        /// <returns></returns>
        public void Start()
        {
            if (null == _Tcp)
            {
                _Tcp = new TcpClient();
                
            }
            Thread thread = new Thread(new ThreadStart(Connect));
            thread.IsBackground = true;
            thread.Start(); 
        }

        /// <summary>
        /// 停止网络
        /// </summary>
        /// <returns></returns>
        public bool Stop()
        {
            // Clearing _Tcp ends SendThread and ReceiveThread, whose loops stop when the field is
            // null. The method always returns true.
            if (null != _Tcp)
            {
                if (_Tcp.Connected)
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

            return true;
        }

        //连接
        public void Connect()
        {
            try
            {
                if (null == _Tcp)
                    return;

                // Blocking connect on the Start thread; the send and receive threads are created
                // only after it succeeds.
                _Tcp.Connect(_IPAddress, _Port);

                if (_Tcp.Connected)
                {
                    //创建发送线程
                    Thread SendThread = new Thread(new ThreadStart(this.SendThread));
                    SendThread.IsBackground = true;
                    SendThread.Start();

                    //创建接收线程
                    Thread ReceiveThread = new Thread(new ThreadStart(this.ReceiveThread));
                    ReceiveThread.IsBackground = true;
                    ReceiveThread.Start();
                }
            }
            catch (System.Exception ex)
            {
                ///LIS连接异常
                while (true)
                {
                    // On a connect failure every queued request is dequeued and logged as a
                    // connection error, so none of them is sent later. The link is then stopped
                    // and reported inactive.
                    TxMessage txMessage = RxTxManager.GetInstance().DeTxQueue();

                    if (null == txMessage)
                        break;

                    LISLog.LogError(txMessage.ControlID, LOGDescription.IOException, LOGDescription.HL7_ConnectedAbnormal_Detail, txMessage.Message.MsgText, LISLog.GetCurrentTime(),txMessage.SampleID); 
                }
                
                OnLISServerAbnormal();

            }

        }

        //发送线程
        public void SendThread()
        {
            TcpClient tcp;
            // The field is copied to a local on each pass, so a concurrent Stop that sets _Tcp to
            // null cannot make the Connected check run on null.
            while (null != (tcp = _Tcp))
            {
                if (!tcp.Connected)
                    break;

                SendMessage();
                Thread.Sleep(5000);
            }
        }

        //接收线程
        public void ReceiveThread()
        {
            TcpClient tcp;
            while (null != (tcp = _Tcp))
            {
                if (!tcp.Connected)
                    break;

                // Reads only while some sent request awaits confirmation; with none pending, the
                // loop checks again without reading or sleeping.
                if(!RxTxManager.GetInstance().IsValidateItemListEmpty())
                {
                    ReceiveMessage();
                    Thread.Sleep(5000);
                } 
            }
        }

        /// <summary>
        /// 发送消息--Normal--Only MSH,OBR check
        /// </summary>
        /// <returns></returns>
        public void SendMessage()
        {
            //重发队列
            TxMessage txMessage = RxTxManager.GetInstance().DeTxQueue();

            if (null == txMessage) 
                return;

            byte[] data = txMessage.Message.MsgBytes.ToArray();

            byte[] sendData = PackageSendMessage(data);
            NetworkStream stream;
            try
            {
                stream = _Tcp.GetStream();
                stream.Write(sendData, 0, sendData.Length);
                stream.Flush();
            }
            catch (System.Exception ex)
            {
                // A write failure is logged with the exception text, and the link is stopped and
                // reported inactive.
                LISLog.LogError(txMessage.ControlID, LOGDescription.IOException, ex.Message,txMessage.Message.MsgText, LISLog.GetCurrentTime(),txMessage.SampleID);

                OnLISServerAbnormal();
 
            }

            //入队
            ValidateItem item = new ValidateItem();
            // The request is recorded in the pending list with its send time, where
            // RemoveValidateItemList can later find it by ControlID, and the validator monitor is
            // started.
            item.ControlID = txMessage.ControlID;
            item.SampleID = txMessage.SampleID;
            item.Time = DateTime.Now;
            item.Message = txMessage.Message;
             
            RxTxManager.GetInstance().EnterValidateItemList(item);
            HL7Message.Validator.GetInstance().StartMonitor();      
        }

        /// <summary>
        /// 包装消息体
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private byte[] PackageSendMessage(byte[] data)
        {
            // Framing adds three bytes. For a 10-byte body the result is 13 bytes: SB at 0, the
            // body at 1 to 10, EB at 11 and CR at 12.
            int len = data.Length;
            byte[] sendData = new byte[len + 3];

            sendData[0] = HL7MessageDelimiter.SB;

            data.CopyTo(sendData, 1);

            sendData[len + 1] = HL7MessageDelimiter.EB;
            sendData[len + 2] = HL7MessageDelimiter.CR;

            return sendData;
        }

        public void ReceiveMessage()
        {

            try
            {
                if (!_Tcp.Connected)
                    return; 

                NetworkStream stream = _Tcp.GetStream();

                int dataLength = 1024;
                int offset = 0;
                byte[] data = new byte[dataLength];
                // A read that waits longer than TimeOut throws. Up to 1024 bytes per call are
                // appended to the cache, and any complete messages are extracted right away.
                stream.ReadTimeout = TimeOut;
                int numberOfBytesRead = stream.Read(data, offset, dataLength);
                this.CacheBytes(data, numberOfBytesRead);

                this.PackageReceiveMessage();
            }
            catch (System.Exception ex)
            {
                // NetworkStream wraps a socket timeout in an IOException whose inner exception is
                // a SocketException with TimedOut; that case just returns so the thread can try
                // again. Any other error is logged and stops the link without raising the status
                // event.
                SocketException socketex = ex.InnerException as SocketException;

                if (null != socketex && socketex.SocketErrorCode == SocketError.TimedOut)
                {
                    //超时
                    return;
                }

                LISLog.LogError("", LOGDescription.IOException, LOGDescription.ReceiveAbnormal_Detail,"",LISLog.GetCurrentTime(),"");
                this.Stop();
            }
           
        }

        #region 异常处理

        /// <summary>
        /// 当上位机连接异常时触发
        /// </summary>
        private void OnLISServerAbnormal() 
        { 
            Stop(); 

            _ConnectChanged(this, new LISLinkStatusArgs(LISLinkStatus.Inactive));
            
        }
        #endregion

        //解析接收的电文
        private void PackageReceiveMessage()
        {
            int startOfFrame = 0;
            int endOfFrame = 0;

            // count is the cache size before extraction, and readIndex is compared with it. Each
            // FindSB and FindEB call searches the shrinking cache from its start.
            int count = _Cache.Count;
            int readIndex = 0;

            do
            {

                //在接收到的数据中定位一个电文起始位置
                startOfFrame = this.FindSB();

                // When there is no start byte or no end sequence yet, the cache is left as it is,
                // so a message split across reads is completed after the next read.
                if (-1 == startOfFrame)
                {
                    //定位失败
                    break;
                }


                //定位电文结尾
                endOfFrame = this.FindEB();

                if (-1 == endOfFrame)
                {
                    break;
                }

                //有了电文起始字符和电文结尾字符所以提取
                List<byte> data = this.TakenFromCache(startOfFrame, endOfFrame + 1);

                //入队
                RxTxManager.GetInstance().EnterRxQueue(data);

                readIndex = endOfFrame + 1;

            } while (readIndex < count);
        }


        #region 数据缓存

        private void CacheBytes(byte[] data, int numberofbytes)
        {
            // Only the bytes actually read are copied, since Read may fill less than the 1024-byte
            // buffer.
            for (int i = 0; i < numberofbytes; i++)
            {
                _Cache.Add(data[i]);
            }
        }
        private List<byte> ReadCache()
        {
            List<byte> bytes = new List<byte>();

            lock (_CacheLock)
            {
                bytes.AddRange(this._Cache);
            }

            return bytes;
        }

        private void RemoveBytesFromCache(int index, int count)
        {
            lock (_CacheLock)
            {
                _Cache.RemoveRange(index, count);
            }
        }

        /// <summary>
        /// 发现起始位置
        /// </summary>
        /// <returns></returns>
        private int FindSB()
        {

            return _Cache.IndexOf(HL7MessageDelimiter.SB);
        }

        /// <summary>
        /// 查找结束位置
        /// </summary>
        /// <returns></returns>
        private int FindEB()
        {
            // Returns the index of the CR that directly follows the first EB; for example, EB at 7
            // and CR at 8 gives 8. If the first CR after that EB is further away, or either byte
            // is missing, the result is -1.
            int indexOfEB = _Cache.IndexOf(HL7MessageDelimiter.EB);

            if (-1 == indexOfEB)
                return -1;

            int indexOfCR = _Cache.IndexOf(HL7MessageDelimiter.CR, indexOfEB);

            if (-1 == indexOfCR)
                return -1;


            if (indexOfCR - indexOfEB > 1)
                return -1;


            return indexOfCR;
        }

        /// <summary>
        /// 根据开始和长度从_Cache中截取一批数据
        /// </summary>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        private List<byte> TakenFromCache(int start, int count)
        {
            List<byte> frame = new List<byte>();
            // count is the end index plus one. For the cache SB, a, b, EB, CR with start 0 and
            // count 5, i runs from 1 to 2 and yields a, b, so the SB, EB and CR are left out.
            // RemoveRange(0, count) then removes everything through the CR, including any bytes
            // before the SB.
            for (int i = start + 1; i < count - 2; i++)
            {
                frame.Add(_Cache[i]);
            }

            _Cache.RemoveRange(0, count);

            return frame;
        } 
        #endregion  
    }
}
