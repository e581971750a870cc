using SELRODEX.Kaluza.UI.AnalysisLicense.Nlcc;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.License.Licensing;
using SELRODEX.License.Licensing.Nlcc;
using System;
using System.Globalization;
using System.Windows;
namespace SELRODEX.Kaluza.UI.AnalysisLicense.Internal
{
    /// <summary>
    /// Using given configuration to check if it is a success nlcc key configuration.
    /// </summary>
    internal class NlccAccountKeySetupChecker
    {
        private readonly FeatureKeyCfg _NlccCfg;
        private readonly Window _OwnerWindow;
        private readonly Feature _AppFeature;
        private readonly string _VendorCode;

        public NlccAccountKeySetupChecker(FeatureKeyCfg cfg, Feature appFeature, string vendorCode, Window ownWindow)
        {
            // Works on a clone, so the force-login flag set during a test never reaches the
            // caller's configuration.
            _NlccCfg = (FeatureKeyCfg)cfg.Clone();
            _OwnerWindow = ownWindow;
            _AppFeature = appFeature;
            _VendorCode = vendorCode;
        }



        /// <summary>
        /// Tests the nlcc account.
        /// </summary>
        /// <param name="forceLogin">if set to <c>true</c> [force login].</param>
        /// <param name="keepConnectionAfterTest">if set to <c>true</c> [keep connection after test]; otherwise, will disconnect immediately and return <c>null</c> appLicense.</param>
        /// <param name="userChooseForceLogin">The user choosed result of if logging in with force mode. <c>Null</c> for not choosing yet, a non-null value indicates user's selection in MessageBox for NLCC Licenese server connecting conflict.</param>
        /// <param name="appLicense">The application license after test. For login license, if keepConnectionAfterTest was true, the license will not be <c>null</c> and caller should cancel the connection with disposing it. If login failed, alway <c>null</c> will be returned.</param>
        /// <returns><c>true</c> if the test was completed successfully.</returns>
        public bool TryCheckByLogin(bool forceLogin, bool keepConnectionAfterTest, out bool? userChooseForceLogin, out IFeatureLicense appLicense)
        {
            userChooseForceLogin = null;
            appLicense = null;
            var waitDialog = new WaitingWindowForAsyncExcecution();
            var msg = string.Format(CultureInfo.CurrentCulture, Resources.License_Common_ConnectingTo_1Site, _NlccCfg.NlccServerUrl);
            // The login runs behind a waiting window. The tuple holds success, the licence
            // exception and the connected licence.
            var result = waitDialog.ExecuteAndWait(_OwnerWindow, msg, () => TestNlccAccount(forceLogin));
            var loginSuccess = result.Item1;
            var loginEx = result.Item2;
            if (!loginSuccess)
            {
                // A failure caused by a non-licence exception has already been logged and gets no
                // message box.
                if (loginEx != null)
                {
                    // A session conflict asks the user whether to force the login, and the answer
                    // is returned for a retry. Any other licence error shows an error box only.
                    if (loginEx.NlccLicenseStatus.Value == NlccLicenseStatusCode.NoEmptySeat ||
                        loginEx.NlccLicenseStatus.Value == NlccLicenseStatusCode.HasLoggedInFromAnother)
                    {
                        userChooseForceLogin = ShowMessageBox(loginEx.MessageBoxMessageWithoutErrorId, MessageBoxButton.YesNo, MessageBoxImage.Warning, string.Format(Resources.License_MsgTitle_NlccReloginRequired_1Arg, ApplicationName.Name)) == MessageBoxResult.Yes;
                    }
                    else
                    {
                        ShowMessageBox(loginEx.MessageBoxMessageWithoutErrorId, MessageBoxButton.OK, MessageBoxImage.Error, Resources.License_MsgTitle_ApplyingNlccAccount);
                    }
                }
                return false;
            }
            else
            {
                var theAppLicense = result.Item3;
                if (keepConnectionAfterTest)
                {
                    appLicense = theAppLicense;
                }
                else
                {
                    // When the connection is not kept, the licence is disposed at once and
                    // appLicense stays null.
                    theAppLicense.Dispose();
                }
            }
            return true;
        }


        private Tuple<bool, LicenseException, IFeatureLicense> TestNlccAccount(bool forceLogin)
        {
            var success = false;
            LicenseException loginEx = null;
            IFeatureLicense appLicense = null;
            try
            {
                appLicense = new FeatureLicense(_AppFeature, _VendorCode)
                {
                    KeyConfig = _NlccCfg
                };
                // This sets the flag on the cloned configuration held by the checker.
                appLicense.KeyConfig.NlccAccountForceLogin = forceLogin;
                appLicense.ConnectToLicense();
                success = true;
            }
            catch (LicenseException ex)
            {
                loginEx = ex;
            }
            catch (Exception ex)
            {
                AnalysisLicense.LicenseErrorLogger.Log(ex, "class NlccAccountKeySetupChecker, method: TestNlccAccount");
            }
            // A licence created but not connected is disposed here, so a failed result never
            // carries a licence.
            if (!success && appLicense != null)
            {
                appLicense.Dispose();
            }
            return Tuple.Create(success, loginEx, success ? appLicense : null);
        }

        private MessageBoxResult ShowMessageBox(string detailedMsg, MessageBoxButton msgBoxButton,
            MessageBoxImage msgBoxImage, string msgHeader = "",
            MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return ThemedMessageBox.Show(_OwnerWindow, false, msgHeader, detailedMsg, Resources.License_LicenseManagement,
                msgBoxButton, msgBoxImage, defaultResult);
        }
    }
}
