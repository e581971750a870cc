/*
 * Closing state of an ASTM transfer. Init writes EOT on a background thread and reports SUCCESS to
 * the result handler once the write succeeds. After the transmitter arms the timeout monitor for
 * that write, the timer's first tick switches the link back to a new NeutralState, ready for the
 * next message. An ACK received in this state is ignored.
 */
using SELRODEX.LISLib.Common;
using SELRODEX.LISLib.Log;
using System;
using System.Threading;

namespace SELRODEX.LISLib.Communication
{
    class TerminationState : ASTMState
    {
        private byte _data;

        private Timer _TerminalTimer;

        public TerminationState(IASTMTransmiter transmitter)
            : base(transmitter)
        {

        }

        public override void ACK()
        {
        }
        public override void SendCmd(byte data)
        {
            // The byte is kept in a field so the background thread can read it.
            _data = data;
            Thread commandThread = new Thread(SendCommand);
            commandThread.IsBackground = true;
            commandThread.Start();
        }


        public override void Init()
        {
            SendCmd(ASTMFrameControl.EOT);
        }

        private void SendCommand()
        {
            try
            {
                _Transmitter.Send(_data, false);
            }
            catch (Exception)
            {

                TxMessage txMessage = RxTxManager.GetInstance().DeTxQueue();
                if (txMessage != null)
                {
                    LISLog.LogError(txMessage.ControlID, LOGDescription.IOException,
                     LOGDescription.SendAbnormal_Detail, txMessage.Message.MsgText, LISLog.GetCurrentTime(), txMessage.SampleID);
                }
                // A failed write reports the link abnormal and skips SUCCESS. Success is reported
                // straight after the write, without waiting for any reply.
                _Transmitter.LISConnectionAbnormal();
                return;
            }
            _Transmitter.LISResponse(ErrorCode.SUCCESS);
        }

        /// <summary>
        /// The transmitter starts this once EOT has been written, so TimeOut fires and the state
        /// returns to Neutral by this path.
        /// </summary>
        public override void StartTimeOutMonitor()
        {
            if (_TerminalTimer == null)
            {
                _TerminalTimer = new Timer(TimeOut, null, StatesTimeOut, StatesTimeOut);
            }
        }

        private void TimeOut(object state)
        {
            //状态切换回Neutral, 准备传送下一个消息
            ChangeToNextState(new NeutralState(_Transmitter));
            // Disposed after the switch so the periodic timer cannot create a second NeutralState
            // on a later tick.
            if (_TerminalTimer != null)
            {
                _TerminalTimer.Dispose();
                _TerminalTimer = null;
            }
        }
    }
}
