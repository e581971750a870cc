/*
 * Sends queued HL7 message bytes as ASTM frames once the link has been granted. Init pulls the
 * next message from the transmit queue and packs it into numbered, checksummed frames, and a
 * background thread writes the head frame. Each ACK or EOT drops that frame and writes the next
 * one. When a message runs out of frames, its status and elapsed time are logged and the next
 * queued message is framed in the same session; only an empty queue moves the link to
 * TerminationState. A NAK resends the head frame, and a 15 s timer reports a timeout if no reply
 * comes.
 */
using SELRODEX.LISLib.Common;
using SELRODEX.LISLib.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SELRODEX.LISLib.Communication
{
    /// <summary>
    /// 传输整条message
    /// </summary>
    class TransferState : ASTMState
    {
        /// <summary>
        /// Reply timeout for a written frame, in milliseconds.
        /// </summary>
        private const int EOTInterval = 15000;

        /// <summary>
        /// Timeout 回调
        /// </summary>
        Timer _TransferTimer;
        /// <summary>
        /// 发送线程
        /// </summary>
        Thread _MessageThread;

        /// <summary>
        /// Start of the current message's transmission, reset whenever a message is framed and used
        /// for the elapsed time logged on completion.
        /// </summary>
        private DateTime _SendTime = DateTime.Now;

        /// <summary>
        /// 重试计数
        /// </summary>
        int _RetryCount;

        /// <summary>
        /// Frames awaiting acknowledgement, with the head being the one on the wire. Guarded by
        /// _FrameLock because the send thread reads the list while the receive thread removes from
        /// it.
        /// </summary>
        List<byte[]> _SendFrameQueue;
        object _FrameLock = new object();

        /// <summary>
        /// Message currently being framed, used for error logging and the status update.
        /// </summary>
        TxMessage _TxMessage;

        public TransferState(IASTMTransmiter transmitter)
            : base(transmitter)
        {
            _SendFrameQueue = new List<byte[]>();
        }

        /// <summary>
        /// 初始化, 拆包
        /// </summary>
        public override void Init()
        {

            //启动发送消息
            DivideMessageIntoFrames();
            Send();
        }

        /// <summary>
        /// 启动发送
        /// </summary>
        public override void Send()
        {
            StartSendThread();
        }

        private void StartSendThread()
        {
            _MessageThread = new Thread(SendMessage);
            _MessageThread.IsBackground = true;
            _MessageThread.Start();
        }

        public override void ACK()
        {
            ACKHandling();
        }

        /// <summary>
        /// Runs after the peer accepts the head frame. It clears the retry count and timer, removes
        /// the frame, and writes the next one if any remain.
        /// </summary>
        private void ACKHandling()
        {

            //重试次数置零
            _RetryCount = 0;
            //关闭timeout监控
            CancelTimerOutMonitor();

            //移除已发送的帧
            RemoveFirstFrameFromQueue();
            //继续发送
            int count = GetFrameQueueSize();
            if (count > 0)
            {
                Send();
                return;
            }
            // All frames of this message are through, so its record gets status 0 and the time
            // since _SendTime.
            LISLog.UpdateStatus(_TxMessage.ControlID, 0);
            int costtime = (int)DateTime.Now.Subtract(_SendTime).TotalMilliseconds;

            LISLog.UpdateElaspedTime(_TxMessage.ControlID, costtime);
            // Pulls another queued message into frames, so several messages can go out between one
            // ENQ and one EOT.
            bool bmore = DivideMessageIntoFrames();
            if (bmore)
            {
                Send();
                return;
            }



            // Nothing is left to send, so the link moves to TerminationState, which writes EOT.
            ChangeToNextState(new TerminationState(_Transmitter));
        }

        public override void SendCmd(byte data)
        {

        }

        public override void ENQ()
        {

        }

        public override void EOT()
        {
            // An EOT from the peer is handled exactly like an ACK.
            ACKHandling();
        }

        public override void NAK()
        {
            CancelTimerOutMonitor();
            //重试计数器加1
            _RetryCount++;
            // Example: NAKs 1 to 6 each resend the same head frame. The seventh exceeds 6, logs
            // the failure and reports error code 0 instead of resending.
            if (_RetryCount > 6)
            {
                if (_TxMessage != null)
                {
                    LISLog.LogError(_TxMessage.ControlID, LOGDescription.IOException,
                         LOGDescription.SendAbnormal_Detail, _TxMessage.Message.MsgText, LISLog.GetCurrentTime(), _TxMessage.SampleID);

                }
                _Transmitter.LISResponse(0);
                return;
            }
            //重试
            Send();
        }
        /// <summary>
        /// 发送线程
        /// </summary>
        private void SendMessage()
        {
            //按包发送
            byte[] sendbyte = GetFrameFromQueue();
            // An empty queue writes nothing.
            if ( sendbyte == null || sendbyte.Length < 1)
                return;
            try
            {
                // The frame stays at the head of the queue until an ACK removes it, which is what
                // lets a NAK resend it.
                _Transmitter.Send( sendbyte);
            }
            catch
            {

                if (_TxMessage != null)
                {
                    LISLog.LogError(_TxMessage.ControlID, LOGDescription.IOException,
                         LOGDescription.SendAbnormal_Detail, _TxMessage.Message.MsgText, LISLog.GetCurrentTime(), _TxMessage.SampleID);

                }
                _Transmitter.LISConnectionAbnormal();
            }

        }

        public override void StartTimeOutMonitor()
        {
            if (_TransferTimer == null)
            {
                // EOTInterval serves as both due time and period; TimeOut disposes the timer after
                // one tick.
                _TransferTimer = new Timer(TimeOut, null, EOTInterval, EOTInterval);
            }
        }

        private void CancelTimerOutMonitor()
        {
            if (_TransferTimer != null)
            {
                _TransferTimer.Dispose();
                _TransferTimer = null;
            }
        }

        /// <summary>
        /// 拆包
        /// </summary>
        private bool DivideMessageIntoFrames()
        {
            // Returns false when the transmit queue yields no message. Otherwise it cuts MsgBytes
            // into chunks of MaxFrameLength and marks the last, shorter one as the end. Example
            // with MaxFrameLength 240 and 500 bytes: the chunks are 0–239, 240–479 and 480–499,
            // numbered 1, 2 and 3, and only the third ends in ETX.
            int current = 0;
            int split = _Transmitter.MaxFrameLength;
            byte frameNumb = 1;
            bool isEnd = false;

            ////取TxMessage, 供记录日志
            _TxMessage = RxTxManager.GetInstance().DeTxQueue();
            if (_TxMessage == null)
            {
                return false;
            }
            //取得消息
            List<byte> messagebyte = _TxMessage.Message.MsgBytes;

            while (current < messagebyte.Count)
            {
                if (split >= (messagebyte.Count - current))
                {
                    split = messagebyte.Count - current;
                    isEnd = true;
                }
                List<byte> frame = messagebyte.GetRange(current, split);
                // Numbering restarts at 1 for each message and wraps to 0 once it passes
                // MaxFrameNumber.
                if (frameNumb > ASTMFrameControl.MaxFrameNumber)
                {
                    frameNumb = 0;
                }
                //packet a frame
                byte[] packedFrame = PackageFrame(frame, frameNumb++, isEnd);
                EnterFrameQueue(packedFrame);
                current += split;
            }
            _SendTime = DateTime.Now;
            return true;
        }

        /// <summary>
        /// 根据一块byte生成一个Frame
        /// </summary>
        /// <param name="framebytes"></param>
        private byte[] PackageFrame(List<byte> framebytes, byte iFrameNumber, bool isEndFrame)
        {
            // Frame layout: STX, the frame number as ASCII digits, the text, ETX for the last
            // frame or ETB otherwise, two checksum characters, then CR and LF. The checksum is
            // taken over everything added before it.
            List<byte> frame = new List<byte>();
            /*start (STX)*/
            frame.Add(ASTMFrameControl.STX);

            /*frame number*/
            frame.AddRange(MessageConvert.StringToByteASCII(iFrameNumber.ToString()));

            //text
            frame.AddRange(framebytes);

            /*End of Frame characters (ETX or ETB)*/
            if (isEndFrame)
            {
                frame.Add(ASTMFrameControl.ETX);
            }
            else
            {
                frame.Add(ASTMFrameControl.ETB);
            }

            /*Checksum*/
            byte[] ChecksumValue = GetCheckSumValue(frame);
            frame.AddRange(ChecksumValue);
            /*CR & LF: <CR><LF>*/
            frame.Add(ASTMFrameControl.CR);
            frame.Add(ASTMFrameControl.LF);

            //返回
            return frame.ToArray();
        }

        /// <summary>
        /// checksum 校验
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public byte[] GetCheckSumValue(List<byte> frame)
        {
            // Adds up every byte that is not STX and keeps the remainder modulo 256 as two
            // uppercase hex ASCII characters. Example: bytes summing to 419 give 419 % 256 = 163,
            // written as "A3".
            int iResult = 0;
            foreach (byte onebyte in frame)
            {
                if (onebyte != ASTMFrameControl.STX)
                    iResult += onebyte;
            }

            iResult = iResult % 256;

            string asic = iResult.ToString("X2");
            return MessageConvert.StringToByteASCII(asic);
        }

        private void TimeOut(object state)
        {
            if (_TxMessage != null)
            {
                LISLog.LogError(_TxMessage.ControlID, LOGDescription.LISTIMEOUT,
                    LOGDescription.LISTIMEOUT_Detail, _TxMessage.Message.MsgText, LISLog.GetCurrentTime(), _TxMessage.SampleID);
            }
            // The head frame is not resent and the state does not change here; the timeout is only
            // reported.
            _Transmitter.LISResponse(ErrorCode.LIS_RESPONSE_TIMEOUT);
            CancelTimerOutMonitor();
        }

        private void EnterFrameQueue(byte[] frame)
        {
            lock (_FrameLock)
            {
                _SendFrameQueue.Add(frame);
            }
        }

        private byte[] GetFrameFromQueue()
        {
            lock (_FrameLock)
            {
                if (_SendFrameQueue.Count == 0)
                {
                    return null;
                }

                // Returns the head frame without removing it; removal waits for an ACK.
                return _SendFrameQueue.First();
            }
        }

        private void RemoveFirstFrameFromQueue()
        {
            lock (_FrameLock)
            {
                _SendFrameQueue.RemoveAt(0);
            }
        }

        private int GetFrameQueueSize()
        {
            lock (_FrameLock)
            {
                return _SendFrameQueue.Count;
            }
        }
    }
}
