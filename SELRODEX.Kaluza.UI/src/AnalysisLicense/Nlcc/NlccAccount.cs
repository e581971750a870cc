using SELRODEX.Kaluza.UI.AnalysisLicense.Internal;
using SELRODEX.License.Licensing;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Nlcc
{
    /// <summary>
    /// Represents an NlccAccount.
    /// </summary>
    internal class NlccAccount
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NlccAccount"/> class.
        /// </summary>
        public NlccAccount()
        {
            // Name and password start empty rather than null.
            AccountNameOrEmail = string.Empty;
            Password = string.Empty;
        }


        /// <summary>Account name or e-mail</summary>
        public string AccountNameOrEmail { get; set; }

        /// <summary>Account password</summary>
        public string Password { get; set; }

        /// <summary>Flag indecates whether remember the account next time.</summary>
        public bool RememberAccount { get; set; }

        /// <summary>Force login or not if active session was existed</summary>
        public bool ForceLogin { get; set; }
    }
}
