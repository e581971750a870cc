/*
 * Picks the ASTM transmitter for the link type, serial port or TCP. Any other LISTYPE value yields
 * null, so callers must check the result.
 */
namespace SELRODEX.LISLib.Communication
{
    class ASTMTransmiterFactory
    {
        internal static IASTMTransmiter CreateTransmiter(LISTYPE type)
        {
            IASTMTransmiter transmiter = null;

            switch (type)
            {
                case LISTYPE.ASTM_SERIALPORT:
                    transmiter = new ASTMSerialPort();
                    break;
                case LISTYPE.ASTM_TCP:
                    transmiter = new ASTMTCP();
                    break;
            }

            return transmiter;
        }
    }
}
