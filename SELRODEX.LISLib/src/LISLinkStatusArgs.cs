/*
 * Carries a link status for connection-status events. It starts as Unknown until the constructor
 * sets it.
 */
namespace SELRODEX.LISLib
{
    public class LISLinkStatusArgs
    {
         public LISLinkStatus LinkStatus = LISLinkStatus.Unknown;

         public LISLinkStatusArgs(LISLinkStatus status)
         {
             LinkStatus = status;
         }
    }
}
