using System;
using SELRODEX.Kaluza.UI.AnalysisLicense.Internal;
using SELRODEX.License.Licensing.Nlcc;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Nlcc
{
    /// <summary>
    /// Load user's nlcc account information from settings.
    /// </summary>
    internal class NlccAccountSettings
    {
        /// <summary>
        /// Loads the nlcc account for current user.
        /// </summary>
        /// <returns>the account information for the current user loaded from settings.</returns>
        public static NlccAccount LoadCurrentUserAccount()
        {
            var account = new NlccAccount
            {
                RememberAccount = Properties.Settings.Default.License_NlccRememberAccount
            };
            //no remember account, return an empty login account.
            if (!account.RememberAccount)
            {
                return account;
            }
            try
            {
                var encryptedStr = Properties.Settings.Default.License_NlccAccount;
                if (!string.IsNullOrEmpty(encryptedStr))
                {                    
                    NlccAcountEncryption.DecryptAccount(encryptedStr, out string loadAccount,out string loadPassword);
                    account.AccountNameOrEmail = loadAccount;
                    account.Password = loadPassword;
                }
            }
            catch (Exception)
            {
                account.AccountNameOrEmail = string.Empty;
                account.Password = string.Empty;
                account.RememberAccount = false;
                //ignore invalid cfg.
            }
            return account;
        }

        /// <summary>
        /// Saves the nlcc account for the current login user.
        /// </summary>
        /// <param name="account">The account.</param>
        public static void SaveForCurrentUser(NlccAccount account)
        {
            if (account == null)
                return;
            try
            {
                Properties.Settings.Default.License_NlccRememberAccount = account.RememberAccount;
                // When the account is not remembered, the stored encrypted account is cleared.
                Properties.Settings.Default.License_NlccAccount =
                    account.RememberAccount
                        ? NlccAcountEncryption.EncryptAccount(account.AccountNameOrEmail, account.Password)
                        : string.Empty;
            }
            catch (Exception)
            {
                //ignore invalid cfg.
                Properties.Settings.Default.License_NlccRememberAccount = false;
            }
            
        }
    }
}
