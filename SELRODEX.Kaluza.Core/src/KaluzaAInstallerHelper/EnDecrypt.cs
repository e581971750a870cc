/*
 * Converts strings to and from uppercase hex of their DES encryption, using the first eight
 * characters of id as both key and IV. Both methods return their input unchanged if anything
 * inside the try fails.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace SELRODEX.Kaluza.Core.KaluzaAInstallerHelper
{
    class EnDecrypt
    {
        /// <summary>
        /// id needs at least eight characters, or Substring throws before the try is reached.
        /// Example: encrypting "1" gives one byte plus seven padding bytes, a single 8-byte block,
        /// and so 16 hex characters.
        /// </summary>
        public static string Encrypt(string pToEncrypt, string id)
        {
            byte[] rgbKey = Encoding.ASCII.GetBytes(id.Substring(0, 8));
            byte[] rgbIV = Encoding.ASCII.GetBytes(id.Substring(0, 8));
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            try
            {
                byte[] inputByteArray = Encoding.ASCII.GetBytes(pToEncrypt);
                dCSP.Key = rgbKey;
                dCSP.IV = rgbIV;
                using (var ms = new MemoryStream())
                using (var cs = new CryptoStream(ms, dCSP.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    cs.FlushFinalBlock();

                    StringBuilder ret = new StringBuilder();

                    foreach (byte b in ms.ToArray())
                    {
                        // Two uppercase hex digits per byte; 10 becomes 0A.
                        ret.AppendFormat("{0:X2}", b);
                    }

                    return ret.ToString();
                }
            }
            catch
            {
                return pToEncrypt;
            }
        }

        /// <summary>
        /// Reverses Encrypt: each pair of hex digits becomes a byte, a trailing odd character is
        /// ignored, and the decrypted bytes are read with Encoding.Default. Bad hex, a wrong key or
        /// bad padding all end in the catch.
        /// </summary>
        public static string Decrypt(string pToDecrypt, string id)
        {
            byte[] rgbKey = Encoding.ASCII.GetBytes(id.Substring(0, 8));
            byte[] rgbIV = Encoding.ASCII.GetBytes(id.Substring(0, 8));
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            try
            {
                byte[] inputByteArray = new byte[pToDecrypt.Length / 2];
                for (int x = 0; x < pToDecrypt.Length / 2; x++)
                {
                    int i = (Convert.ToInt32(pToDecrypt.Substring(x * 2, 2), 16));
                    inputByteArray[x] = (byte)i;
                }

                dCSP.Key = rgbKey;
                dCSP.IV = rgbIV;
                using (var ms = new MemoryStream())
                using (var cs = new CryptoStream(ms, dCSP.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    cs.FlushFinalBlock();

                    return Encoding.Default.GetString(ms.ToArray());
                }
            }
            catch
            {
                return pToDecrypt;
            }
        }
    }
}
