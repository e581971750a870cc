/*
 * Login payload. The short constructor uses the per-process client id. The full constructor fills
 * in the machine name and local IPv4 address, formats the client id as 32 hex digits without
 * dashes, and encrypts the credentials with that same Guid as the key, so the key and the sent
 * ClientId come from one value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SELRODEX.License.NlccClient.ApiClient.Models
{
    internal class LoginRequest
    {
        /// <summary>
        /// The argument order differs from the full constructor: forceLogin comes before featureIds
        /// here.
        /// </summary>
        public LoginRequest(string userName, string password, bool forceLogin, IEnumerable<int> featureIds)
            : this(userName, password, GlobalDefaults.InstanceGuid, featureIds, forceLogin)
        { }

        public LoginRequest(string userName, string password, Guid clientId, IEnumerable<int> featureIds, bool forceLogin)
        {
            this.ComputerName = System.Environment.MachineName;
            // Empty when no IPv4 address is found.
            this.Ip = Helpers.AccountUtils.GetLocalIPAddress();
            this.ClientId = clientId.ToString("N");
            this.Credential = Helpers.AccountUtils.CreateEncryptedCredential(userName, password, clientId);
            this.FeatureIds = featureIds;
            this.ForceLogin = forceLogin;
        }

        [DataMember(Name = "ClientId")]
        public string ClientId { get; private set; }

        [DataMember(Name = "Credential")]
        public string Credential { get; private set; }

        [DataMember(Name = "FeatureIds")]
        public IEnumerable<int> FeatureIds { get; private set; }

        [DataMember(Name = "ForceLogin")]
        public bool ForceLogin { get; private set; }

        [DataMember(Name = "ComputerName")]
        public string ComputerName { get; private set; }

        [DataMember(Name = "Ip")]
        public string Ip { get; private set; }
    }
}
