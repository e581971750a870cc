/*
 * Lets the user pick online or offline activation. Next routes to the product key page or the
 * offline mode page, and Back returns to the license option page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    internal class PageSelectActivationModeViewModel : PageViewModelBase
    {
        public PageSelectActivationModeViewModel() 
        {
            // Online activation is preselected, so Next works even if the user never touches the
            // choice.
            ActivationMode = ActivationModeType.OnlineActivation;//缺省为在线激活
        }

        #region 属性&成员

        protected override String CurrentPageDescription
        {
            get
            {
                return Properties.Resources.License_PageDescription_SelectAnActivationMode;
            }
        }

        private ActivationModeType _ActivationMode;
        public ActivationModeType ActivationMode
        {
            get { return _ActivationMode; }
            set
            {
                if (_ActivationMode != value)
                {
                    _ActivationMode = value;
                    RaisePropertyChanged("ActivationMode");
                }
            }
        }

        #endregion

        #region 方法


        protected override void SetWizardControlButtonVisibilites(Dictionary<WizardButtonId, Visibility> btnVisibilities)
        {
            // Both Back and Next are shown. Which page Next opens depends only on ActivationMode.
            btnVisibilities[WizardButtonId.ButtonBack] = Visibility.Visible;
            btnVisibilities[WizardButtonId.ButtonNext] = Visibility.Visible;
        }

        #region Next 按钮

        protected override void OnButtonNextClicked()
        {
            switch (ActivationMode)
            {
                case ActivationModeType.OnlineActivation:
                    MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageInputProductKey, null);
                    break;
                case ActivationModeType.OfflineActivation:
                    MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageOfflineActivationSelectMode, null);
                    break;

                default:
                    // Any other mode value throws NotSupportedException instead of leaving the
                    // wizard on this page.
                    throw new NotSupportedException(Resources.License_ErrorMsg_NotSupportedActivatonMode);
            }
        }

        #endregion

        #region Back 按钮

        protected override void OnButtonBackClicked()
        {
            MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageSelectLicenseOption, null);
        }

        #endregion

        #endregion

    }
}
