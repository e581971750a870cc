/*
 * Helpers for building a login request. One packs the username and password into a single string
 * and encrypts it with a key made from a Guid. The other finds the local host's first IPv4
 * address.
 */
using System;
using System.Net;
using System.Net.Sockets;

using SELRODEX.Web.Common.Security;

namespace SELRODEX.License.NlccClient.ApiClient.Models.Helpers
{
    internal class AccountUtils
    {
        public static string CreateEncryptedCredential(string username, string password, Guid key)
        {
            // The username and password are joined by the '\x4' character into one string before
            // encrypting.
            string credential = string.Format("{0}{1}{2}", username, '\x4', password);
            using (EncryptionDynamicKey cipher = new EncryptionDynamicKey(key))
            {
                return cipher.Encrypt(credential);
            }
        }

        public static string GetLocalIPAddress()
        {
            // Resolves the host's own name through DNS, which can throw if resolution fails.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            // Empty when the host has no IPv4 address.
            return string.Empty;
        }

    }
}
