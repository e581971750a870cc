/*
 * Data contract with a single flag, serialized under the contract name ControlCapabilities;
 * ToString prints the flag's value.
 */
using System.Runtime.Serialization;

namespace SELRODEX.License.NlccClient.ApiClient.Models
{
    [DataContract(Name = "ControlCapabilities")]
    internal class Capabilities
    {
        [DataMember(Name = "UseAccounts")]
        public bool UseAccounts { get; set; }

        public override string ToString()
        {
            return string.Format("UseAccounts: {0}", this.UseAccounts);
        }
    }
}
