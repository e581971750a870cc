/*
 * Final step of online activation, which writes the license data handed over by the previous page
 * to a .v2c file. On entry it turns saving on, which swaps the Next and Finish buttons, and it
 * proposes a path in the personal documents folder with a name carrying the activated HaspKeyId.
 * Next writes the file and moves to the finish page with the saved path. Finish closes the wizard
 * as completed without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    internal class PageOnlineActivationSaveLicenseViewModel : PageViewModelBase
    {
        #region 属性&成员

        protected override String CurrentPageDescription
        {
            get
            {
                return Properties.Resources.License_PageDescription_ProductKeySuccessfullyActivated;
            }
        }

        private Boolean _SaveLicenseFile;

        private String _LicenseFileFullPathName;

        #endregion

        #region 方法

        protected override void OnEnterView()
        {
            base.OnEnterView();

            // The backing field starts false, so this first assignment goes through the setter and
            // shows Next while hiding Finish.
            SaveLicenseFile = true;

            LicenseFileFullPathName = FileChecker.GetAvailableNameIfThereExistsSameFile(Path.Combine(
                DefaultInitialDirectory, DefaultLicenseFileName));
        }

        protected override void SetWizardControlButtonVisibilites(Dictionary<WizardButtonId, Visibility> btnVisibilities)
        {
            btnVisibilities[WizardButtonId.ButtonNext] = Visibility.Visible;


            btnVisibilities[WizardButtonId.ButtonCancel] = Visibility.Collapsed;
        }

        #region Save license file

        protected override void OnButtonNextClicked()
        {
            try
            {
                // Passing false means an existing file at the path is overwritten rather than
                // appended to.
                using (StreamWriter srC2V = new StreamWriter(LicenseFileFullPathName, false))
                {
                    //猜测此控件内容会更新，注意变量赋值时，<可能>会创建对象的引用，
                    String c2vInfo = MyPage.DataPassedFromPreviousPage.ToString();

                    srC2V.Write(c2vInfo);
                }
            }
            catch
            {
                // Any failure while opening or writing the file shows an error and returns,
                // leaving the wizard on this page with the path unchanged.
                ShowMessageBox(Common.CommonMessages.ExportDataFailedError(LicenseFileFullPathName).Message,
                    MessageBoxButton.OK, MessageBoxImage.Error, Properties.Resources.License_MsgTitle_FailedSaveLicenseFile);

                return;
            }

            String msgBoxMsg = string.Format(CultureInfo.CurrentCulture, Properties.Resources.License_Common_LicenseFileBackupedTo_1File,
                LicenseFileFullPathName);

            // The finish page receives the saved path and the same message text as its result
            // description. HintMessage is set to empty.
            var pageInfo = new FinishePageDataContext
            {
                PageDescription = CurrentPageDescription,
                ResultDescription = msgBoxMsg,
                SavedFileFullPath = LicenseFileFullPathName,
                HintMessage = String.Empty,
            };

            MyPage.ConfigurationContext.SwitchPageTo(WizardPageId.PageFinish, pageInfo);
        }

        protected override void OnButtonFinishClicked()
        {
            //点击Finish按钮，则认为正常退出向导，对于不保存本地License文件，点击Close按钮则标识非正常退出
            MyPage.ConfigurationContext.CloseWizard(true);
        }

        #region 数据绑定

        public Boolean SaveLicenseFile
        {
            get { return _SaveLicenseFile; }
            set
            {
                if (_SaveLicenseFile != value)
                {
                    _SaveLicenseFile = value;
                    // Next and Finish are kept mutually exclusive. With saving on, Next is shown
                    // and writes the file; with saving off, Finish is shown and closes without
                    // writing.
                    MyPage.ConfigurationContext.ChangeButtonVisibility(WizardButtonId.ButtonNext, _SaveLicenseFile ? Visibility.Visible : Visibility.Collapsed);
                    MyPage.ConfigurationContext.ChangeButtonVisibility(WizardButtonId.ButtonFinish, _SaveLicenseFile ? Visibility.Collapsed : Visibility.Visible);

                    RaisePropertyChanged("SaveLicenseFile");
                }
            }
        }

        public String LicenseFileFullPathName
        {
            get { return _LicenseFileFullPathName; }
            set
            {
                // The comparison ignores case, so changing only the letter case of the path
                // neither stores the new text nor notifies the view.
                if (!String.Equals(_LicenseFileFullPathName, value, StringComparison.OrdinalIgnoreCase))
                {
                    _LicenseFileFullPathName = value;
                    RaisePropertyChanged("LicenseFileFullPathName");
                }
            }
        }

        #endregion

        /// <summary>获得License文件的默认保存路径</summary>
        public String DefaultInitialDirectory
        {
            get
            {
                String path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                try
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch (Exception ex)
                {
                    // A failure to create the folder is only logged. The path is still returned,
                    // and any resulting problem shows up when Next tries to open the file.
                    LicenseErrorLogger.Log(ex, String.Empty);
                }

                return path;
            }
        }

        /// <summary>获得License文件的默认文件名称</summary>
        public String DefaultLicenseFileName
        {
            get
            {
                //通过在线激活产生的License文件需要明文标识对应的HaspKeyId（文件名称），否则无法知道该文件用与哪个激活码的激活
                String idHasp = MyPage.ConfigurationContext.ConfiguratingAppLicenseKey.HaspKeyId.Trim();

                // The name joins a fixed prefix, today's date as yyyyMMdd and the trimmed
                // HaspKeyId with hyphens, and adds a .v2c extension. Trim throws if HaspKeyId is
                // null.
                String fileName = String.Format(CultureInfo.CurrentCulture, "{0}-{1}-{2}.v2c", "Kaluza", DateTime.Now.ToString("yyyyMMdd", CultureInfo.CurrentCulture), idHasp);

                return fileName;
            }
        }

        #endregion

        #endregion
    }
}
