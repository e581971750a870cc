namespace DravoTia
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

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
            // The native string is read as null-terminated UTF-8 bytes.
            IntPtr ptr = NOString_c_str(ref mHandler);
            if (ptr == IntPtr.Zero)
                return null;
            int len = 0;
            while (Marshal.ReadByte(ptr, len) != 0)
                len++;
            byte[] bytes = new byte[len];
            Marshal.Copy(ptr, bytes, 0, len);
            return Encoding.UTF8.GetString(bytes);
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
