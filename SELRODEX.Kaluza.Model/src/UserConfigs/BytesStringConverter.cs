/*
 * Converts byte arrays to Base64 text and back with Convert, so binary setting values can be
 * stored as strings.
 */
using System;

namespace SELRODEX.Kaluza.Model.UserConfigs
{
    /// <summary>
    /// Stores binary setting values as text.
    /// </summary>
    public static class BytesStringConverter
    {
        public static string ToBase64String(byte[] value)
        {
            return Convert.ToBase64String(value);
        }

        public static byte[] FromBase64String(string value)
        {
            return Convert.FromBase64String(value);
        }
    }
}
