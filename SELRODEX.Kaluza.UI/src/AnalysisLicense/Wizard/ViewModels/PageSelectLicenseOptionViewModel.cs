/*
 * Page for choosing a license type. It shows whether a trial can be continued, with its remaining
 * days, and whether the detached license option appears. Next is routed by the key type set on the
 * configuration being edited: trial types are applied at once and jump to the finish page, while
 * local software, network concurrent and NLCC account types open their own setup pages. Unknown
 * warns the user instead of moving on. Back appears only when the wizard started at the current
 * license page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using SELRODEX.License.Licensing;
using LicensingResources = SELRODEX.License.Licensing.Properties.Resources;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    internal class PageSelectLicenseOptionViewModel : PageViewModelBase
    {
        #region 属性&成员

        protected override String CurrentPageDescription
        {
            get
            {
                return Properties.Resources.License_PageDescription_SelectALicenseType;
            }
        }

        /// <summary>
        /// The getter reads through to the context on every access, so it returns whatever key
        /// configuration the context currently holds.
        /// </summary>
        public FeatureKeyCfg AppLicenseKeyCfg
        {
            get
            {
                //hasp ctrl here
                return MyPage.ConfigurationContext.ConfiguratingAppLicenseKey;
            }
        }

        private String _TrialLicenseOptionDescription;
        /// <summary>用于标识续期一周、续期剩余、续期一月对应的描述</summary>
        public String TrialLicenseOptionDescription
        {
            get { return _TrialLicenseOptionDescription; }
            set
            {
                if (_TrialLicenseOptionDescription != value)
                {
                    _TrialLicenseOptionDescription = value;
                    RaisePropertyChanged("TrialLicenseOptionDescription");
                }
            }
        }

        private Boolean _DetachedLicenseEnabled;
        /// <summary>绑定界面上分离 License 选项的显示与否。供 Kaluza SELRODEX 内部人员配置产品发行文件时作开关选项使用，值写在配置文件中；
        /// 值为 true 则 分离 License 选项显示，否则 false 隐藏 License 分离选项。
        /// </summary>
        public Boolean DetachedLicenseEnabled
        {
            get { return _DetachedLicenseEnabled; }
            set
            {
                if (_DetachedLicenseEnabled != value)
                {
                    _DetachedLicenseEnabled = value;
                    RaisePropertyChanged("DetachedLicenseEnabled");
                }
            }
        }

        private Boolean _IsTrailLicenseAvailable;
        /// <summary>如果已配置了可以试用的一周或扩展试用，则该值表示为 true，否则为 false</summary>
        public Boolean IsTrailLicenseAvailable
        {
            get { return _IsTrailLicenseAvailable; }
            set
            {
                if (_IsTrailLicenseAvailable != value)
                {
                    _IsTrailLicenseAvailable = value;
                    RaisePropertyChanged("IsTrailLicenseAvailable");
                }
            }
        }

        #endregion

        #region 方法

        protected override void SetWizardControlButtonVisibilites(Dictionary<WizardButtonId, Visibility> btnVisibilities)
        {
            // Back leads to the current license page, so it is shown only when that page is where
            // the wizard began.
            if (MyPage.ConfigurationContext.StartPageId == WizardPageId.PageCurrentLicense)
            {
                //显示 Back 按钮
                btnVisibilities[WizardButtonId.ButtonBack] = Visibility.Visible;
            }

            btnVisibilities[WizardButtonId.ButtonNext] = Visibility.Visible;
        }

        #region OnEnterView

        protected override void OnEnterView()
        {
            #region 试用许可状态显示处理

            // This is recomputed on every entry, so changes to the current key or to local trial
            // configurations since the last visit are picked up.
            UpdateTrailOptionDescriptionAndEnableStatus();

            //Detach Licence选项相关的内容按该开关设定决定显示与否，供内部产品配置发行时使用
            DetachedLicenseEnabled = Properties.Settings.Default.License_SELRODEXInternalOption_EnableDetachedLicense;

            #endregion

        }

        private void UpdateTrailOptionDescriptionAndEnableStatus()
        {
            // A trial counts as available when the current key is already a trial key, or when a
            // local trial configuration exists for the application's protected feature id.
            IsTrailLicenseAvailable = (MyPage.ConfigurationContext.CurrentKeyCfg.KeyType == ProtectionKeyType.TrialKey)
                                        || (LicenseFinder.FindLocalMostUsableTrailKeyCfg(MyPage.ConfigurationContext.AppLicense.ProtectedFeature.Id) != null);


            String trialContinueMsg = LicensingResources.Common_Label_ContinueToUseTrailLicense; //继续使用试用的(消息开始部分)

            // The expiry suffix is added only when the current key is a trial key and a successful
            // status exists. Otherwise the plain label is used.
            if (MyPage.ConfigurationContext.CurrentKeyCfg.KeyType == ProtectionKeyType.TrialKey) //配置了试用许可
            {
                FeatureKeyStatus? license = MyPage.ConfigurationContext.AppLicense.LastSuccessStatus;
                if (license.HasValue)
                {
                    String statusDesc = String.Empty;

                    if (license.Value.IsExpired)
                    {
                        statusDesc = LicensingResources.Common_Expired;
                    }
                    else
                    {
                        // Days truncates toward zero and one is added, so a partial day counts as
                        // a full one. With 2 days 5 hours left the result is 3, and with 3 hours
                        // left it is 1. At 2.3 days past the expiration date, -2 + 1 = -1 is
                        // clamped to 0.
                        Int32 remainDays = Math.Max(0, (license.Value.ExpirationDate - DateTime.Now).Days + 1);
                        statusDesc = String.Format(CultureInfo.CurrentCulture, LicensingResources.Common_ExpireIn, remainDays);
                    }

                    trialContinueMsg = LicensingResources.Common_Label_ContinueToUseTrailLicense + " " + statusDesc;
                }
            }

            TrialLicenseOptionDescription = trialContinueMsg;
        }
        #endregion

        #region Back 按钮

        protected override void OnButtonBackClicked()
        {
            MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageCurrentLicense, null);
        }

        #endregion

        #region Next 按钮
        
        protected override void OnButtonNextClicked()
        {
            // The branch follows the key type set on the configuration being edited, not the type
            // of the key currently in use.
            switch (AppLicenseKeyCfg.KeyType)
            {
                //继续使用"试用"或"扩展试用"许可
                case ProtectionKeyType.TrialKey:
                case ProtectionKeyType.Trial7Days:
                case ProtectionKeyType.ExtendedTrial:
                    // If applying the key fails, the page stays as it is. On success, the wizard
                    // is marked as configured and the finish page shows the key type's
                    // description.
                    if (MyPage.ConfigurationContext.ApplySentinelKey(OwnerWindow))
                    {
                        MyPage.ConfigurationContext.Configure2NewKeySuccessfully(true);

                        String successMsg = ProtectionKeyTypeDescription.GetDescription(AppLicenseKeyCfg.KeyType);

                        FinishePageDataContext pageInfo = new FinishePageDataContext
                        {
                            PageDescription = Resources.Common_Success,
                            ResultDescription = string.Format(CultureInfo.CurrentCulture, Resources.License_SuccessfullyConnectTo_1Key, successMsg),
                        };
                        MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageFinish, pageInfo);
                    }

                    break;

                //选择"联机激活"许可
                case ProtectionKeyType.LocalSoftwareKey:
                    // A local software key goes on to the online or offline activation choice.
                    MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageSelectActivationMode, null);
                    break;

                //选择“加密锁”许可
                case ProtectionKeyType.NetworkConcurrentKey:
                    MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageConfigSiteLicense, null);
                    break;
                //选择浮动NL许可
                case ProtectionKeyType.NlccAccountKey:
                    MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageConfigNlccAccount, null);
                    break;

                case ProtectionKeyType.Unknown:
                    // Unknown means no type has been chosen. The user is warned and stays on this
                    // page.
                    ShowMessageBox(Resources.License_ErrorMsg_SelectALicenseTypeFirst, MessageBoxButton.OK,
                        MessageBoxImage.Warning, Resources.License_MsgTitle_NoLicenseTypeSelected);
                    break;

                default:
                    // Any other key type leaves the wizard where it is.
                    break;
            }
        }

        #endregion

        #endregion
    }
}
