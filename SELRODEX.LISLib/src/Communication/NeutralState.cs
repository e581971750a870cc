/*
 * Idle state of the ASTM link, which establishes the right to send by writing ENQ on a background
 * thread and waiting. An ACK moves the link to TransferState. An ENQ from the peer or a NAK counts
 * as a failed attempt: the state sleeps and sends ENQ again, and after the fourth failure it
 * reports the connection abnormal. A timer armed by the transmitter after each write reports a
 * response timeout if no reply cancels it first.
 */
using SELRODEX.LISLib.Common;
using SELRODEX.LISLib.Log;
using System;
using System.IO.Ports;
using System.Threading;

namespace SELRODEX.LISLib.Communication
{
    class NeutralState : ASTMState
    {
        /// <summary>
        /// Wait before re-sending ENQ: 1 s after a peer ENQ and 10 s after a NAK.
        /// </summary>
        private const int ENQReconnectInterval = 1000;
        private const int NAKReconnectInterval = 10000;
        private byte _data;
        private Thread _CommandThread;

        /// <summary>
        /// Shared by NAK and ENQ; reset to 0 on ACK or after giving up.
        /// </summary>
        private int _retryConnectCounter;

        private Timer _NeturalTimer;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="transmitter"></param>
        public NeutralState(IASTMTransmiter transmitter)
            : base(transmitter)
        {
        }

        /// <summary>
        /// 发送命令
        /// </summary>
        /// <param name="data"></param>
        public override void SendCmd(byte data)
        {
            _data = data;
            // The write runs on its own background thread so callers, including the serial receive
            // handler, are not blocked. The byte is kept in _data so the thread can read it.
            _CommandThread = new Thread(SendCommand);
            _CommandThread.IsBackground = true;
            _CommandThread.Start();
        }
        private void SendCommand()
        {
            try
            {
                _Transmitter.Send(_data, true);
            }
            catch (Exception)
            {
                // If ENQ cannot be written, a pending message is fetched only to log the send
                // failure against it, and then the link is reported abnormal.
                TxMessage txMessage = RxTxManager.GetInstance().DeTxQueue();
                if (txMessage != null)
                {
                    LISLog.LogError(txMessage.ControlID, LOGDescription.IOException,
                     LOGDescription.SendAbnormal_Detail, txMessage.Message.MsgText, LISLog.GetCurrentTime(), txMessage.SampleID);
                }
                _Transmitter.LISConnectionAbnormal();
            }
        }

        /// <summary>
        /// 处理ACK，切换状态
        /// </summary>
        public override void ACK()
        {
            // The timer is cancelled before switching, so the Neutral timeout cannot fire after
            // TransferState owns the link.
            CancelTimer();
            ChangeToNextState(new TransferState(_Transmitter));
            _retryConnectCounter = 0;
        }

        /// <summary>
        /// 处理NAK， 重试或通讯错误
        /// </summary>
        public override void NAK()
        {

            CancelTimer();
            _retryConnectCounter++;
            // Example: the counter goes 1, 2, 3 with a retry each time. The fourth NAK or ENQ
            // makes it 4, which reports the link abnormal and resets it to 0 without a retry.
            if (_retryConnectCounter > 3)
            {
                _Transmitter.LISConnectionAbnormal();
                _retryConnectCounter = 0;
                return;
            }
            // The sleep blocks the thread that delivered the NAK, normally the serial receive
            // thread, so further input waits until it ends.
            Thread.Sleep(NAKReconnectInterval);
            SendCmd(ASTMFrameControl.ENQ);
        }

        /// <summary>
        /// 处理ENQ，重试或通讯错误
        /// </summary>
        public override void ENQ()
        {
            CancelTimer();
            _retryConnectCounter++;
            if (_retryConnectCounter > 3)
            {
                _Transmitter.LISConnectionAbnormal();
                _retryConnectCounter = 0;
                return;
            }

            Thread.Sleep(ENQReconnectInterval);

            SendCmd(ASTMFrameControl.ENQ);
        }

        public override void EOT()
        {

        }

        public override void Init()
        {

        }

        private void TimeOut(object state)
        {
            // Logs a timeout against a pending message from the transmit queue and reports
            // LIS_RESPONSE_TIMEOUT; the state stays Neutral.
            TxMessage txMessage = RxTxManager.GetInstance().DeTxQueue();
            if (txMessage != null)
            {
                LISLog.LogError(txMessage.ControlID, LOGDescription.LISTIMEOUT,
                    LOGDescription.LISTIMEOUT_Detail, txMessage.Message.MsgText, LISLog.GetCurrentTime(), txMessage.SampleID);
            }
            _Transmitter.LISResponse(ErrorCode.LIS_RESPONSE_TIMEOUT);
            CancelTimer();
        }

        public override void StartTimeOutMonitor()
        {
            // Only one timer exists at a time, so a write while one is running does not restart
            // the countdown. StatesTimeOut serves as both due time and period, but TimeOut
            // disposes the timer on its first tick.
            if (_NeturalTimer == null)
            {
                _NeturalTimer = new System.Threading.Timer(TimeOut, null, StatesTimeOut, StatesTimeOut);
            }
        }

        private void CancelTimer()
        {
            if (_NeturalTimer != null)
            {
                _NeturalTimer.Dispose();
                _NeturalTimer = null;
            }

        }
    }
}
