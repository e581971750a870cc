/*
 * Converts between strings and bytes for message traffic and turns binary file data into Base64
 * text for ED values. The ASCII helpers use ASCIIEncoding, which replaces characters it cannot
 * encode with "?" instead of failing. The UTF-8 helpers and GetUTF8Encoding use code page 65001
 * with exception fallbacks, so invalid input throws instead of being replaced.
 */
using System;
using System.Linq;
using System.Text;

namespace SELRODEX.LISLib.Common
{
    public class MessageConvert
    {
        public static string ByteToStringASCII(byte[] data)
        {
            ASCIIEncoding ascii = new ASCIIEncoding();
            return ascii.GetString(data);
        }

        public static byte[] StringToByteASCII(string msg)
        {
            ASCIIEncoding ascii = new ASCIIEncoding();
            byte[] data = ascii.GetBytes(msg); //raw msg ascii type
            return data;
        }

        public static byte[] StringToByteUTF8(string value)
        {
            Encoding utf8 = Encoding.GetEncoding(65001, new EncoderExceptionFallback(), new DecoderExceptionFallback());
            return utf8.GetBytes(value);
        }

        public static string ByteToStringUTF8(byte[] data)
        {
            Encoding utf8 = Encoding.GetEncoding(65001, new EncoderExceptionFallback(), new DecoderExceptionFallback());
            return utf8.GetString(data);
        }

        public static Encoding GetUTF8Encoding()
        {
            return Encoding.GetEncoding(65001, new EncoderExceptionFallback(), new DecoderExceptionFallback());
        }

        public static Encoding GetASCIIEncoding()
        {
            return Encoding.GetEncoding("us-ascii", new EncoderExceptionFallback(), new DecoderExceptionFallback());
        }

        public static string FileToED(byte[] data, string type)
        {
            string base64Value = Convert.ToBase64String(data);
            StringBuilder valueBuilder = new StringBuilder();
            // The result has the form "^image^<type>^Base64^<data>", e.g. type "png" and bytes {1,
            // 2, 3} give "^image^png^Base64^AQID".
            valueBuilder.Append("^image^");
            valueBuilder.Append(type);
            valueBuilder.Append("^Base64^");
            valueBuilder.Append(base64Value);
            return valueBuilder.ToString();
        }

        public static string FileToEDWithOutPrefix(byte[] data)
        {
            // ASTM.Enqueue uses this for byte arrays, where no prefix is wanted.
            string base64Value = Convert.ToBase64String(data);
            return base64Value;
        }

    }
}
