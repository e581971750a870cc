/*
 * Online activation step that takes a product key and sends it to the configured activation
 * server. The call runs as a task behind a waiting window. On success the page records the key
 * against the returned HaspKeyId and moves to the save-license page, passing the returned license
 * data along. Whether the key is valid is decided by a function supplied to the constructor.
 * Errors from the activation object arrive through its ErrorOccurred event and are stored on a
 * private result object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SELRODEX.License.Licensing;
using SELRODEX.License.Activation;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Properties;
using System.Windows;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    internal class PageOnlineActivatonInputProductKeyViewModel : PageViewModelBase
    {
        private readonly Func<Boolean> _IsValidProductKeyFunc;

        public PageOnlineActivatonInputProductKeyViewModel(Func<Boolean> isValidProductKeyFunc)
        {
            _IsValidProductKeyFunc = isValidProductKeyFunc;
        }

        #region 属性&成员

        protected override String CurrentPageDescription
        {
            get
            {
                return Properties.Resources.License_PageDescription_InputProductKey;
            }
        }

        private Boolean IsValidProductKey
        {
            // The supplied function is called again on every read; nothing is cached.
            get { return _IsValidProductKeyFunc.Invoke(); }
        }

        public FeatureKeyCfg AppLicenseKeyCfg
        {
            get
            {
                //hasp ctrl here
                return MyPage.ConfigurationContext.ConfiguratingAppLicenseKey;
            }
        }

        private String _ProductKey = String.Empty;
        public String ProductKey
        {
            get { return _ProductKey; }
            set
            {
                // Null becomes empty, and surrounding whitespace is removed before the comparison.
                String keyCode = (value ?? String.Empty).Trim();

                // The comparison ignores case, so typing "abc" over a stored "ABC" keeps "ABC" and
                // raises no notification.
                if (String.Compare(keyCode, _ProductKey, true, CultureInfo.InvariantCulture) != 0)
                {
                    _ProductKey = keyCode;
                    RaisePropertyChanged("ProductKey");
                }
            }
        }


        #endregion



        #region 方法

        protected override void SetWizardControlButtonVisibilites(Dictionary<WizardButtonId, Visibility> btnVisibilities)
        {
            btnVisibilities[WizardButtonId.ButtonNext] = Visibility.Visible;
            btnVisibilities[WizardButtonId.ButtonBack] = Visibility.Visible;
        }

        #region Next 按钮



        protected override void OnButtonNextClicked()
        {
            // An invalid key makes this method return without a message of its own, so the wizard
            // stays on this page.
            if (!IsValidProductKey)
            {
                return;
            }

            var task = new WaitingWindowForAsyncExcecution();
            var activationResult = task.ExecuteAndWait<ActivationResult>(OwnerWindow, Resources.License_Common_Activating,
               ActivateProductKey);

            // Failure is handled on two levels. If the task itself fails, its exception is logged
            // and a generic message is shown. If the activation completes without IsSuccess, the
            // activation exception is logged and its own message is shown.
            if (task.IsSuccessfullyExecuted == true)
            {
                if (activationResult.IsSuccess)
                {
                    // The success flag, the product key record and the HaspKeyId on the key
                    // configuration are all set before ApplySentinelKey runs. If ApplySentinelKey
                    // returns false, the page stays put with no further message.
                    MyPage.ConfigurationContext.Configure2NewKeySuccessfully(true);
                    LicensesProvider.AddProductKey(activationResult.HaspKeyId, ProductKey);
                    AppLicenseKeyCfg.HaspKeyId = activationResult.HaspKeyId;

                    //此次激活的 Sentinel key 从加密锁配置到激活文件配置属性的改变
                    if (MyPage.ConfigurationContext.ApplySentinelKey(OwnerWindow))
                    {
                        // The license data string is handed over as the page data for the
                        // save-license page.
                        MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageSaveLicense, activationResult.C2VInfo);
                        return;
                    }
                }
                else
                {
                    LicenseErrorLogger.Log(activationResult.Exception);

                    ShowMessageBox(activationResult.Exception.MessageBoxMessage, MessageBoxButton.OK,
                       MessageBoxImage.Error, Resources.License_MsgTitle_ActivateFailed);
                }
            }
            else
            {
                LicenseErrorLogger.Log(task.ExecutionException, "");

                ShowMessageBox(Resources.License_ErrorMsg_UnkownErrorOccurred, MessageBoxButton.OK,
                    MessageBoxImage.Error, Resources.License_MsgTitle_ActivateFailed);
            }
        }

        private ActivationResult ActivateProductKey()
        {
            ActivationResult ret = new ActivationResult();
            var activaiton = new OnlineActivation();
            var activationInfo = new ActivationInformation
            {
                SentinelVendorCode = LicensesProvider.VendorCode,
                ActivationServerAddress = Properties.Settings.Default.License_Activation_Server_Address,
                ProductKey = ProductKey
            };

            // The handler is attached before Activate runs, so an error raised during that call is
            // stored on the result and makes IsSuccess false.
            activaiton.ErrorOccurred += (s, arg) =>
            {
                ret.Exception = arg.Exception;
            };

            // Item1 is taken as the HaspKeyId and Item2 as the license data.
            Tuple<String, String> response = activaiton.Activate(activationInfo);
            ret.HaspKeyId = response.Item1;
            ret.C2VInfo = response.Item2;

            return ret;
        }

        private class ActivationResult
        {
            public LicenseException Exception { get; set; }

            public String HaspKeyId { get; set; }

            public String C2VInfo { get; set; }

            public Boolean IsSuccess
            {
                get
                {
                    // Success requires that no exception was recorded and that both strings are
                    // non-empty. For example, an empty C2VInfo on its own counts as failure.
                    return Exception == null
                            && !String.IsNullOrEmpty(HaspKeyId)
                            && !String.IsNullOrEmpty(C2VInfo);
                }
            }
        }

        #endregion

        #region Back 按钮

        protected override void OnButtonBackClicked()
        {
            MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageSelectActivationMode, null);
        }

        #endregion

        #endregion
    }
}
