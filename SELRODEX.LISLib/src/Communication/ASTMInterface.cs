/*
 * Declares the link states and two internal contracts: IASTMState has methods named after protocol
 * control characters plus command, init and timeout calls, while IASTMTransmiter sends bytes or
 * frames, starts and stops, reports outcomes, and swaps its current state object through SetState.
 */
namespace SELRODEX.LISLib.Communication
{
    public enum State : int
    {
        Neutral,
        Establishment,
        Transfer,
        Termination,
    }

    internal interface IASTMState
    {
        void ACK();
        void EOT();
        void NAK();
        void ENQ();
        void SendCmd(byte data);
        void Init();
        void StartTimeOutMonitor();
    }

    internal interface IASTMTransmiter
    {
        void Init(Configuration config,
                  ResultEventHandler resultHandler,
                  ConnectStatusEventHandler connectHandler);

        void Send(byte data, bool watiresponse = true);
        void Send(byte[] frame);

        bool Start();
        void Stop();

        void LISConnectionAbnormal();
        void LISResponse(int ErrorCode);
        void SetState(IASTMState state);

        int MaxFrameLength { get; }
    }
}
