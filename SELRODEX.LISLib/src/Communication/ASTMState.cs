/*
 * Base ASTM state in which every control-byte handler does nothing. Concrete states override only
 * the events they react to and use the stored transmitter to send and to switch states.
 */
using SELRODEX.LISLib.Common;
using SELRODEX.LISLib.Log;


namespace SELRODEX.LISLib.Communication
{
     class ASTMState: IASTMState
    {
        public const int StatesTimeOut = 15000;

        protected IASTMTransmiter _Transmitter;
        
        public ASTMState(IASTMTransmiter transmitter)
        {
            this._Transmitter = transmitter;
        }

        public virtual void ACK() { }

        public virtual void EOT() { }

        public virtual void NAK() { }

        public virtual void ENQ() { }
        
        public virtual void SendCmd(byte data) { }

        public virtual void Send() { }
        
        public virtual void  Init() { }
        
        /// <summary>
        /// The transmitter is pointed at the new state before Init runs, so any reply read while
        /// Init sends is dispatched to the new state rather than the old one.
        /// </summary>
        public void ChangeToNextState(IASTMState state)
        {
            this._Transmitter.SetState(state);
            state.Init();
        }

        public virtual void StartTimeOutMonitor() { }
        
    }

}
