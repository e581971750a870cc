/*
 * Owns a native options object, created in the constructor and released in the finalizer through
 * the same handler, and passes each key and value to it as UTF-8 bytes.
 */
namespace DravoTia
{
    public class NOOptions: DLLAPI
    {
        public NOVoidHandler mHandler;
        public NOOptions() {
            mHandler = DLLAPI.NOOptions_new();
        }

        ~NOOptions()
        {
            DLLAPI.NOOptions_delete(ref mHandler);
        }

        public void setOption(string pSource, string pDestination)
        {            
            DLLAPI.NOOptions_setOption(ref mHandler, System.Text.Encoding.UTF8.GetBytes(pSource), System.Text.Encoding.UTF8.GetBytes(pDestination));
        }
    }
}
