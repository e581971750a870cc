/*
 * Shows the license the application is currently running under and lets the user copy it as text
 * or go on to choose another license. OnEnterView reads the wizard's ConfigurationContext, meaning
 * the current key configuration and the last successful status of the application license, and
 * fills the bound text properties. The ProductKey and SiteAddress setters derive their visibility
 * properties. The copy command later reads those visibility properties to decide which rows go
 * onto the clipboard. The Change button returns the wizard to the license option page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using SELRODEX.License.Licensing;
using SELRODEX.Kaluza.UI.AnalysisLicense.Internal;
using SELRODEX.MicroMvvm;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.License.Admin;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    /// <summary>显示当前使用的License信息表单</summary>
    internal class PageCurrentLicenseViewModel : PageViewModelBase
    {
        #region 属性&成员

        protected override String CurrentPageDescription
        {
            get
            {
                return Properties.Resources.License_PageDescription_CurrentLicense;
            }
        }

        private String _ActivationStatus;
        /// <summary>
        /// 该文本对应于操作发生时或窗口加载时的状态显示的相关描述。等于原程序的 Label1.Text
        /// </summary>
        /// <example>"以下的加密锁已经在工作中......"</example>
        /// <example>"不能够正确连接到下列加密锁！"</example>
        public String ActivationStatus
        {
            get { return _ActivationStatus; }
            set
            {
                if (_ActivationStatus != value)
                {
                    _ActivationStatus = value;
                    RaisePropertyChanged("ActivationStatus");
                }
            }
        }

        private String _KeyTypeDescription;
        public String KeyTypeDescription
        {
            get { return _KeyTypeDescription; }
            set
            {
                if (_KeyTypeDescription != value)
                {
                    _KeyTypeDescription = value;
                    RaisePropertyChanged("KeyTypeDescription");
                }
            }
        }


        private String _KeyId;
        public String KeyId
        {
            get { return _KeyId; }
            set
            {
                if (_KeyId != value)
                {
                    _KeyId = value;
                    RaisePropertyChanged("KeyId");
                }
            }
        }

        private String _LicenseTerms;
        public String LicenseTerms
        {
            get { return _LicenseTerms; }
            set
            {
                if (_LicenseTerms != value)
                {
                    _LicenseTerms = value;
                    RaisePropertyChanged("LicenseTerms");
                }
            }
        }

        private String _ProductKey;
        public String ProductKey
        {
            get { return _ProductKey; }
            set
            {
                if (_ProductKey != value)
                {
                    _ProductKey = value;
                    RaisePropertyChanged("ProductKey");
                }

                // The visibility is recomputed on every assignment, even when the value is
                // unchanged. An empty key gives Hidden rather than Collapsed, so the row keeps its
                // space. Before the first assignment the row stays Collapsed from its initial
                // value.
                ProductKeyVisibility = String.IsNullOrEmpty(_ProductKey) ? Visibility.Hidden : Visibility.Visible;
            }
        }

        private Visibility _ProductKeyVisibility = Visibility.Collapsed;
        public Visibility ProductKeyVisibility
        {
            get { return _ProductKeyVisibility; }
            set
            {
                if (_ProductKeyVisibility != value)
                {
                    _ProductKeyVisibility = value;
                    RaisePropertyChanged("ProductKeyVisibility");
                }
            }
        }

        private Visibility _ShowSiteAddressVisibility = Visibility.Collapsed;
        public Visibility ShowSiteAddressVisibility
        {
            get { return _ShowSiteAddressVisibility; }
            set
            {
                if (_ShowSiteAddressVisibility != value)
                {
                    _ShowSiteAddressVisibility = value;
                    RaisePropertyChanged("ShowSiteAddressVisibility");
                }
            }
        }

        private String _SiteAddress;
        public String SiteAddress
        {
            get { return _SiteAddress; }
            set
            {
                if (_SiteAddress != value)
                {
                    _SiteAddress = value;
                    RaisePropertyChanged("SiteAddress");
                }

                // Unlike the product key, an empty site address collapses its row. The copy
                // command includes the address only while this is Visible.
                ShowSiteAddressVisibility = String.IsNullOrEmpty(_SiteAddress) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private ICommand _ButtonCopyToClipboard;
        public ICommand ButtonCopyToClipboard
        {
            get { return _ButtonCopyToClipboard; }
            set
            {
                if (_ButtonCopyToClipboard != value)
                {
                    _ButtonCopyToClipboard = value;
                    RaisePropertyChanged("ButtonCopyToClipboard");
                }
            }
        }

        #endregion

        public PageCurrentLicenseViewModel()
        {
            ButtonCopyToClipboard = new RelayCommand(CopyCurrentLicenseInfoToClipboard);
        }



        #region 方法

        protected override void SetWizardControlButtonVisibilites(Dictionary<WizardButtonId, Visibility> btnVisibilities)
        {
            // This page sets only the Change entry in the dictionary it is given.
            btnVisibilities[WizardButtonId.ButtonChange] = Visibility.Visible;
        }

        #region Change 按钮

        protected override void OnButtonChangeClicked()
        {
            MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageSelectLicenseOption, null);
        }

        #endregion 单击 Change 按钮

        #region "界面呈现"（加载许可信息）

        protected override void OnEnterView()
        {
            ProtectionKeyType protectionKeyType = MyPage.ConfigurationContext.CurrentKeyCfg.KeyType;

            // These two are cleared first so that text from an earlier visit does not remain when
            // there is no successful status. KeyId is not cleared, so in that case it keeps its
            // earlier value, and the product key lookup below receives that value.
            KeyTypeDescription = "";
            LicenseTerms = "";

            FeatureKeyStatus? appLicense = MyPage.ConfigurationContext.AppLicense.LastSuccessStatus;

            // No successful status is reported as a disconnected or expired key. For an NLCC
            // account key, the configured server URL is still offered as the site address.
            if (!appLicense.HasValue)
            {
                ActivationStatus = string.Format(Properties.Resources.License_Msg_KeyIsDisconnectedOrExpired_1Arg, ApplicationName.Name);
                SiteAddress = (protectionKeyType == ProtectionKeyType.NlccAccountKey) ? MyPage.ConfigurationContext.CurrentKeyCfg.NlccServerUrl : null;
            }
            else
            {

                //hasp ctrl

                ActivationStatus = string.Format(Properties.Resources.License_Common_Label_UsingFollowingKey_1Arg, ApplicationName.Name);
                LicenseTerms = appLicense.Value.LicenseTerms;

                // When the configuration names no key type, it is inferred from the license
                // status. The description and the site address rule below then work with that
                // inferred type.
                if (protectionKeyType == ProtectionKeyType.Unknown)
                {
                    protectionKeyType = LicenseTypeToProtectionKeyTypeConverter.GetKeyTypeFrom(appLicense.Value);
                }

                KeyId = appLicense.Value.Key.KeyId;

                SiteAddress = appLicense.Value.Key.KeyHostName;
            }

            //产品密钥
            ProductKey = LicensesProvider.FindProductKey(KeyId);
            // This runs after the inference above, so an Unknown type resolved from the status
            // gets that type's own description.
            KeyTypeDescription = ProtectionKeyTypeDescription.GetDescription(protectionKeyType);

            // Only network concurrent and NLCC account keys show a site address, and for other
            // types the host name read above is dropped. For example, a LocalSoftwareKey with a
            // host name ends with SiteAddress null, and its row is collapsed.
            if (protectionKeyType != ProtectionKeyType.NlccAccountKey && protectionKeyType != ProtectionKeyType.NetworkConcurrentKey)// 则隐藏 IP 地址显示
            {
                SiteAddress = null;
            }
        }

        #endregion // 界面呈现（加载许可信息）

        #region 单击复制按钮

        private void CopyCurrentLicenseInfoToClipboard()
        {
            StringBuilder sbLicenseInfo = new StringBuilder();
            sbLicenseInfo.AppendLine(ActivationStatus);
            sbLicenseInfo.AppendLine();

            // Each entry maps a label to its value and a flag saying whether the row is written.
            // Site address and product key follow their on-screen visibility, so a Hidden product
            // key row (empty key) is left out. Two equal labels would make the initializer throw.
            Dictionary<String, Tuple<String, Boolean>> itemDescToValue = new Dictionary<string, Tuple<string, bool>>
                {
                    {Resources.Hasp_KeyType, Tuple.Create(KeyTypeDescription, true)},
                    {Resources.Hasp_SiteServer, Tuple.Create(SiteAddress, ShowSiteAddressVisibility == Visibility.Visible)},
                    {LicenseKeyIdHelper.KeyIdLabelText, Tuple.Create(KeyId,true)},
                    {Resources.Hasp_LiceneTerms, Tuple.Create(LicenseTerms, true)},
                    {Resources.Hasp_ProductKey, Tuple.Create(ProductKey, ProductKeyVisibility == Visibility.Visible)}
                };

            // The label column is as wide as the longest label plus one. With a longest label of 9
            // characters, the format becomes "    {0,-10}{1}\r\n": a four-space indent, then the
            // label left-aligned in 10 columns, then the value.
            Int32 maxItemTextLength = itemDescToValue.Keys.Max(item => item.Length) + 1;
            String formatItem = "    {0,-" + maxItemTextLength.ToString(CultureInfo.InvariantCulture) + "}{1}\r\n";

            foreach (var itemKv in itemDescToValue)
            {
                if (!itemKv.Value.Item2) //其值只在特定可见时才输出到剪贴板
                {
                    continue;
                }

                sbLicenseInfo.AppendFormat(formatItem, itemKv.Key, itemKv.Value.Item1);
            }

            Clipboard.SetText(sbLicenseInfo.ToString());
        }



        #endregion 单击复制按钮

        #endregion
    }
}
