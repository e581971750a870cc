using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Encryption
{
    /// <summary>
    /// Request and response codes of the administrator password reset: two groups of four
    /// letters or digits joined by a hyphen, nine characters, which fit the reset window's response
    /// box (ten at most). The request code comes from a GUID, and the response code from the
    /// request code.
    /// </summary>
    public static class KeyCodeEncoder
    {
        public const string KeyHyphen = "-";

        private const int GroupLength = 4;

        private const int GroupCount = 2;

        // No I, O, 0 or 1, which are easily read one for another.
        private const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        public static int MaxKeyLength
        {
            get { return GroupLength * GroupCount + GroupCount - 1; }
        }

        public static string GetNewCode(Guid guid)
        {
            return ToKeyCode(guid.ToByteArray());
        }

        /// <summary>
        /// Returns the response to a request code, or an empty string when the request code is not
        /// the one that this GUID gave.
        /// </summary>
        public static string Encode(Guid guid, string requestCode)
        {
            string request = RemoveHyphens(requestCode ?? string.Empty).ToUpperInvariant();
            if (request != RemoveHyphens(GetNewCode(guid)))
            {
                return string.Empty;
            }

            return ToKeyCode(Encoding.ASCII.GetBytes(request));
        }

        public static bool ContainsIllegalChar(string text)
        {
            return text.Any(c => !IsLegalChar(c));
        }

        public static string RemoveIllegalChar(string text)
        {
            return new string(text.Where(IsLegalChar).ToArray());
        }

        public static string RemoveHyphens(string text)
        {
            return text.Replace(KeyHyphen, string.Empty);
        }

        /// <summary>
        /// A hyphen follows every full group, so the caret can move past it as soon as the group
        /// is typed; callers cut the text to MaxKeyLength.
        /// </summary>
        public static string AddHyphens(string keyCodeWithoutHyphen)
        {
            var result = new StringBuilder();
            for (int i = 0; i < keyCodeWithoutHyphen.Length; i++)
            {
                result.Append(keyCodeWithoutHyphen[i]);
                if ((i + 1) % GroupLength == 0)
                {
                    result.Append(KeyHyphen);
                }
            }

            return result.ToString();
        }

        private static bool IsLegalChar(char c)
        {
            return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == KeyHyphen[0];
        }

        private static string ToKeyCode(byte[] data)
        {
            byte[] hash;
            using (var sha256 = SHA256.Create())
            {
                hash = sha256.ComputeHash(data);
            }

            var code = new string(hash.Take(GroupLength * GroupCount).Select(b => Alphabet[b % Alphabet.Length]).ToArray());
            return AddHyphens(code).Substring(0, MaxKeyLength);
        }
    }
}
