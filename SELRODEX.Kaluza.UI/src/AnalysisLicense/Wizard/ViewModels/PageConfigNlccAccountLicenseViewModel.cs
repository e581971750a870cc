/*
 * Backs the wizard page that connects an account to a server, writing the URL, account name or
 * email, password and remember flag straight into the license key held by the page's configuration
 * context. Next, once enabled, applies the key with the password and retries once with a token if
 * asked. On success it moves to the finish page, and Back returns to the license option page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    /// <summary>
    /// View model for PageConfigNlccAccountLicense 
    /// </summary>
    internal class PageConfigNlccAccountLicenseViewModel : PageViewModelBase
    {
        #region Implementation of PageViewModelBase 

        protected override string CurrentPageDescription
        {
            get { return Resources.License_PageDescription_InputNlccAccountAndSrv; }
        }

        /// <summary>
        /// Only Back and Next are set visible here, and the other buttons keep the visibility from
        /// the base class's empty configuration.
        /// </summary>
        protected override void SetWizardControlButtonVisibilites(Dictionary<WizardButtonId, Visibility> btnVisibilities)
        {
            //NOTE: page player style will be:  Back, [Next], Cancel, [Finish], [Change], [Help]
            btnVisibilities[WizardButtonId.ButtonBack] = Visibility.Visible;
            btnVisibilities[WizardButtonId.ButtonNext] = Visibility.Visible;
        }

        /// <summary>
        /// IsNullOrEmpty is enough for Password because its setter trims, so a password of spaces
        /// alone is stored empty and keeps Next disabled.
        /// </summary>
        protected override bool ButtonNextCanExecute()
        {
            //NOTE: constrain the the 'NEXT' btn will be enabled only when the "Server URL", "Email or User Name" and "Password" textboxes have input.
            bool canActive = !string.IsNullOrWhiteSpace(NlccServerUrl)
                             && !string.IsNullOrWhiteSpace(UsernameOrEmail)
                             && !string.IsNullOrEmpty(Password);
            return canActive;
        }

        protected override void OnButtonNextClicked()
        {
            //First we try process NLCC activation/validation with password. In some special cases the password validate failed,
            //  then the activation/validation is retried with the account token instead of the password.
            bool applied;
            bool? useToken;
            // The first attempt passes false to use the password. If it fails, a useToken of true
            // triggers one retry with the token, while null or false leaves the user on this page.
            applied = MyPage.ConfigurationContext.ApplyNlccAccountKey(false, OwnerWindow, out useToken);
            if (applied)
            {
                Switch2FinishPage();
                return;
            }

            if (useToken.HasValue && useToken.Value == true)
            {
                applied = MyPage.ConfigurationContext.ApplyNlccAccountKey(true, OwnerWindow, out useToken);
                if (applied)
                {
                    Switch2FinishPage();
                    return;
                }
            }
        }

        private void Switch2FinishPage()
        {
            // Called from both success paths of Next. It first records success on the context,
            // then builds the finish page text from the server and account values now stored in
            // the license key.
            MyPage.ConfigurationContext.Configure2NewKeySuccessfully(true);

            var vmData = new FinishePageDataContext
            {
                PageDescription = Resources.License_PageDescription_NlccAccoutConnectedToSrv,
                ResultDescription = string.Format(CultureInfo.CurrentCulture, Resources.License_Common_NlccServerAndAccount_2Args, NlccServerUrl, UsernameOrEmail),
            };

            MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageFinish, vmData);
        }

        protected override void OnButtonBackClicked()
        {
            MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageSelectLicenseOption, null);
        }

        #endregion

        /// <summary>
        /// Reads and writes go straight to ConfiguratingAppLicenseKey on the context, so the view
        /// model keeps no copy and needs MyPage set by EnterPage first.
        /// </summary>
        public string NlccServerUrl
        {
            get { return MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NlccServerUrl; }
            set
            {
                // Null becomes empty and the value is trimmed. Because the compare ignores case,
                // stored "Srv" and input " srv " compare equal after trimming, so nothing is
                // stored and PropertyChanged is not raised.
                string server = (value ?? string.Empty).Trim();
                if (string.Compare(server, MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NlccServerUrl, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NlccServerUrl = server;
                    RaisePropertyChanged("NlccServerUrl");
                }
            }
        }

        public string UsernameOrEmail
        {
            get { return MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NlccAccountNameOrEmail; }
            set
            {
                // The same trim and case-insensitive rule as NlccServerUrl applies, so an account
                // name that differs only in letter case is not stored.
                string server = (value ?? string.Empty).Trim();
                if (string.Compare(server, MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NlccAccountNameOrEmail, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NlccAccountNameOrEmail = server;
                    RaisePropertyChanged("UsernameOrEmail");
                }
            }
        }

        public string Password
        {
            get { return MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NlccAccountPassword; }
            set
            {
                string psw = (value ?? string.Empty).Trim();
                // Unlike the other fields, this compare is ordinal, so a change in letter case
                // alone is stored and raised. Surrounding spaces are still trimmed away.
                if (string.Compare(psw, MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NlccAccountPassword, StringComparison.Ordinal) != 0)
                {
                    MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NlccAccountPassword = psw;
                    RaisePropertyChanged("Password");
                }
            }
        }

        public bool RememberAccount
        {
            get { return MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NlccRememberAccount; }
            set
            {
                if (MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NlccRememberAccount != value)
                {
                    MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.NlccRememberAccount = value;
                    RaisePropertyChanged("RememberAccount");
                }
            }
        }
    }
}
