using SELRODEX.License.Licensing;
using SELRODEX.Kaluza.UI.AnalysisLicense.Nlcc;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Internal
{
    /// <summary>
    /// Supply some extension functions for FeatureKeyCfg.
    /// </summary>
    internal static class FeatureKeyCfgExtensions
    {
        /// <summary>
        /// Sets the nlcc account in keyconfig.
        /// </summary>
        /// <param name="cfg">The configuration to be set.</param>
        /// <param name="account">The account information to be applied to cfg.</param>
        public static void SetNlccAccount(this FeatureKeyCfg cfg, NlccAccount account)
        {
            // Copies every account field, including ForceLogin, into the configuration.
            cfg.NlccAccountNameOrEmail = account.AccountNameOrEmail;
            cfg.NlccAccountPassword = account.Password;
            cfg.NlccRememberAccount = account.RememberAccount;
            cfg.NlccAccountForceLogin = account.ForceLogin;
        }

        /// <summary>
        /// Saves the nlcc account for current user.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        public static void SaveNlccAccountForCurrentUser(this FeatureKeyCfg cfg)
        {
            // The account read back always has ForceLogin false, so a forced login is never
            // persisted.
            var account = cfg.GetNlccAccount();
            NlccAccountSettings.SaveForCurrentUser(account);
        }

        /// <summary>
        /// Gets the nlcc account from current configuration.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        /// <returns>param account</returns>
        public static NlccAccount GetNlccAccount(this FeatureKeyCfg cfg)
        {
            // ForceLogin is reset to false on every read, even when the configuration holds true,
            // so a round trip through this method drops it.
            var account = new NlccAccount
            {
                AccountNameOrEmail=cfg.NlccAccountNameOrEmail,
                Password=cfg.NlccAccountPassword,
                RememberAccount=cfg.NlccRememberAccount,
                ForceLogin = false//if user click key info test with force login, the left side will still show as force login=false.
            };
            return account;
        }
    }
    
}
