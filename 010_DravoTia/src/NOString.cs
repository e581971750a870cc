namespace DravoTia
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>String handle wrapper as input/output for some API calls.</summary>
    public class NOString : DLLAPI
    {
        /// <summary>String handle.</summary>
        public NOVoidHandler mHandler;

        /// <summary>Return the handle to the string object..</summary>
        public NOVoidHandler getHandler()
        {
            return mHandler;
        }

        /// <summary>Return the contents of the string object as a string.</summary>
        public String getUTF8String()
        {
            // The native string is read as ANSI, so non-ASCII UTF-8 content may be decoded
            // differently from what the method name suggests.
            return Marshal.PtrToStringAnsi(NOString_c_str(ref mHandler));
        }

        /// <summary>Return the length of the contents of the string object.</summary>
        public uint size()
        {
            // Returns the length reported by the native string object, which may count bytes
            // rather than characters.
            return NOString_size(ref mHandler);
        }
    }
}
