/*
 * Shows the wizard's last page from the FinishePageDataContext that the previous page passes in.
 * On entering the view it copies the result and hint texts into bindable properties. It reveals
 * the open-file-location button only when the context names a saved file that exists on disk.
 * Finish closes the wizard with true, and Cancel is hidden.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using SELRODEX.Kaluza.UI.AnalysisLicense.Internal;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;
using SELRODEX.MicroMvvm;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    internal class PageGeneralFinishViewModel : PageViewModelBase
    {
        public PageGeneralFinishViewModel()
        {
            ButtonOpenFileLocationVisibility = Visibility.Collapsed;
            ButtonOpenFileLocationCommand = new RelayCommand(OnButtonOpenFileLocationClicked);
        }

        protected override string CurrentPageDescription
        {
            get
            {
                // This reads the context stored by OnEnterView, so it depends on the view having
                // been entered first.
                return _DataContext.PageDescription;
            }
        }

        protected override void OnEnterView()
        {
            base.OnEnterView();

            // The previous page must pass a FinishePageDataContext here. The fingerprint page sets
            // SavedFileFullPath, while the site license and import pages leave it unset, which
            // keeps the button collapsed.
            _DataContext = MyPage.DataPassedFromPreviousPage as FinishePageDataContext;

            ResultDescription = _DataContext.ResultDescription;
            HintMessage = _DataContext.HintMessage;

            if (!string.IsNullOrEmpty(_DataContext.SavedFileFullPath))
            {
                // Any exception from the existence check is logged, and the button stays
                // collapsed.
                try
                {
                    if (File.Exists(_DataContext.SavedFileFullPath))
                    {
                        ButtonOpenFileLocationVisibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    LicenseErrorLogger.Log(ex, "OnButtonOpenFileLocationClicked");
                }
            }            
        }

        protected override void SetWizardControlButtonVisibilites(Dictionary<WizardButtonId, Visibility> btnVisibilities)
        {
            btnVisibilities[WizardButtonId.ButtonFinish] = Visibility.Visible;
            // Hidden rather than Collapsed, so the Cancel button still takes up its layout space.
            btnVisibilities[WizardButtonId.ButtonCancel] = Visibility.Hidden;
        }

        protected override void OnButtonFinishClicked()
        {
            MyPage.ConfigurationContext.CloseWizard(true);
        }

        public string ResultDescription
        {
            get
            {
                return _ResultDescription;
            }
            set
            {
                // An ordinal comparison means a notification is raised only when the text really
                // changes, including its case.
                if (!string.Equals(_ResultDescription, value, StringComparison.Ordinal))
                {
                    _ResultDescription = value;
                    RaisePropertyChanged("ResultDescription");
                }
            }
        }

        public string HintMessage
        {
            get
            {
                return _HintMessage;
            }
            set
            {
                if (!string.Equals(_HintMessage, value, StringComparison.Ordinal))
                {
                    _HintMessage = value;
                    RaisePropertyChanged("HintMessage");
                }
            }
        }

        private FinishePageDataContext _DataContext;
        private string _ResultDescription;
        private string _HintMessage;

        public Visibility ButtonOpenFileLocationVisibility
        {
            get
            {
                return _ButtonOpenFileLocationVisibility;
            }
            set
            {
                if (_ButtonOpenFileLocationVisibility != value)
                {
                    _ButtonOpenFileLocationVisibility = value;
                    RaisePropertyChanged("ButtonOpenFileLocationVisibility");
                }
            }
        }

        public ICommand ButtonOpenFileLocationCommand
        {
            get
            {
                return _ButtonOpenFileLocationCommand;
            }
            set
            {
                if (_ButtonOpenFileLocationCommand != value)
                {
                    _ButtonOpenFileLocationCommand = value;
                    RaisePropertyChanged("ButtonOpenFileLocationCommand");
                }
            }
        }

        private Visibility _ButtonOpenFileLocationVisibility;
        private ICommand _ButtonOpenFileLocationCommand;

        private void OnButtonOpenFileLocationClicked()
        {
            try
            {
                // The file is checked again on click because it may have been moved or deleted
                // since the page was entered; if it is gone, nothing happens.
                if (File.Exists(_DataContext.SavedFileFullPath))
                {
                    // The /select switch makes Explorer open the containing folder with the file
                    // highlighted.
                    Process.Start("explorer.exe", "/select, " + _DataContext.SavedFileFullPath);
                }
            }
            catch (Exception ex)
            {
                // A failure to start Explorer is only logged, and the page stays as it is.
                LicenseErrorLogger.Log(ex, "OnButtonOpenFileLocationClicked");
            }
        }
    }
}
