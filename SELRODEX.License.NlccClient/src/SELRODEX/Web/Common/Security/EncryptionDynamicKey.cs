/*
 * Encrypts strings symmetrically with Rijndael, using a key taken from a Guid's 16 bytes, which
 * gives a 128-bit key. Strings are encoded as UTF-16 before encrypting and the result is returned
 * as Base64; Decrypt reverses these steps. The encryptor and decryptor are created once in the
 * constructor and reused for every call, and Dispose releases the algorithm object.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SELRODEX.Web.Common.Security
{
    public class EncryptionDynamicKey : IDisposable
    {
        private readonly ICryptoTransform _Encryptor;
        private readonly ICryptoTransform _Decryptor;
        private readonly RijndaelManaged _Rijndael = new RijndaelManaged();
        private readonly UnicodeEncoding _Encoding = new UnicodeEncoding();

        /// <summary>
        /// A static IV shared by every instance.
        /// </summary>
        static readonly byte[] _IV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public EncryptionDynamicKey(Guid keyGuid)
        {
            byte[] key = keyGuid.ToByteArray();
            _Rijndael.Key = key;
            _Rijndael.IV = _IV;
            _Encryptor = _Rijndael.CreateEncryptor(key, _IV);
            _Decryptor = _Rijndael.CreateDecryptor(key, _IV);
        }

        public string Encrypt(string s)
        {
            // Null or empty input is returned unchanged, not encrypted.
            if (string.IsNullOrEmpty(s)) return s;

            using (MemoryStream mStream = new MemoryStream())
            {
                using (CryptoStream cStream = new CryptoStream(mStream, _Encryptor, CryptoStreamMode.Write))
                {
                    byte[] toEncrypt = _Encoding.GetBytes(s);
                    cStream.Write(toEncrypt, 0, toEncrypt.Length);
                    // FlushFinalBlock writes the padded last block; the stream is read only after
                    // it, so the output is complete.
                    cStream.FlushFinalBlock();

                    byte[] bytResult = mStream.ToArray();
                    return Convert.ToBase64String(bytResult);
                }
            }
        }

        public string Decrypt(String s)
        {
            byte[] fromEncrypt = Convert.FromBase64String(s);
            // The buffer is sized to the ciphertext, which is at least as long as the plaintext.
            // Unused tail bytes stay zero and are removed as '\0' characters below.
            byte[] arrayByteValues = new byte[fromEncrypt.Length];

            using (MemoryStream mStream = new MemoryStream(fromEncrypt))
            {
                using (CryptoStream cStream = new CryptoStream(mStream, _Decryptor, CryptoStreamMode.Read))
                {
                    cStream.Read(arrayByteValues, 0, arrayByteValues.Length);

                    string decryptedText = _Encoding.GetString(arrayByteValues);
                    return decryptedText.Trim('\0');
                }
            }
        }

        public void Dispose()
        {
            _Rijndael.Dispose();
        }

    }

}
