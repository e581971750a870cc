using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SELRODEX.MicroMvvm;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    /// <summary>
    /// Base class for all Page's view model 
    /// </summary>
    internal abstract class PageViewModelBase : ObservableObject
    {
        /// <summary>
        /// Set by EnterPage; members that use it before a page is entered would hit null.
        /// </summary>
        protected ILicensePage MyPage { get; private set; }

        protected Window OwnerWindow
        {
            get { return MyPage.ConfigurationContext.WizardFrameWindow; }
        }

        /// <summary>
        /// The page must be stored before OnEnterView so overrides can reach the configuration
        /// context, and the buttons are configured last so they reflect what OnEnterView set up.
        /// </summary>
        public void EnterPage(ILicensePage page)
        {
            MyPage = page;
            OnEnterView();
            ConfigPageToWizardFrame();
        }

        private void ConfigPageToWizardFrame()
        {
            // Commands are attached to every button; subclasses only decide visibility.
            Dictionary<WizardButtonId, WizardButtonConfig> btnsConfig = MyPage.ConfigurationContext.CreateEmptyWizardButtonsConfig();

            //NOTE: Set commands to Wizard buttons
            btnsConfig[WizardButtonId.ButtonChange].Command = new RelayCommand(OnButtonChangeClicked);
            btnsConfig[WizardButtonId.ButtonBack].Command = new RelayCommand(OnButtonBackClicked);
            // Next is the only button whose enabled state is guarded, through
            // ButtonNextCanExecute.
            btnsConfig[WizardButtonId.ButtonNext].Command = new RelayCommand(OnButtonNextClicked, ButtonNextCanExecute);
            btnsConfig[WizardButtonId.ButtonFinish].Command = new RelayCommand(OnButtonFinishClicked);
            btnsConfig[WizardButtonId.ButtonCancel].Command = new RelayCommand(OnButtonCancelClicked);
            //NOTE: Set visibilities to Wizard buttons
            var btnVisibilities = btnsConfig.ToDictionary(elemForKey => elemForKey.Key, elemForValue => elemForValue.Value.Visibility);
            SetWizardControlButtonVisibilites(btnVisibilities);
            // The description is read once the visibilities are set and passed to the frame with
            // the button config.
            string curPageDescription = CurrentPageDescription;

            //NOTE: Build new button configuration.
            foreach (var btnWithVisibility in btnVisibilities)
            {
                // The subclass choices are copied back before the configuration is handed to the
                // frame.
                btnsConfig[btnWithVisibility.Key].Visibility = btnWithVisibility.Value;
            }

            MyPage.ConfigurationContext.ConfigWizardUiToPage(MyPage.PageId, curPageDescription, btnsConfig);
        }

        protected virtual void OnEnterView()
        {
            //NOTE: override this method if need do something after page's view entered.
        }

        #region Wizard buttons configuration, comands & handlers.

        /// <summary>
        /// Should return the current page's description.
        /// </summary>
        protected abstract string CurrentPageDescription { get; }

        protected abstract void SetWizardControlButtonVisibilites(Dictionary<WizardButtonId, Visibility> btnVisibilities);

        protected virtual void OnButtonChangeClicked()
        {
            //NOTE: override this method to take action to handle Change button event
        }

        /// <summary>
        /// Cancel is the only button with a default action; the others do nothing unless
        /// overridden.
        /// </summary>
        protected virtual void OnButtonCancelClicked()
        {
            MyPage.ConfigurationContext.Cancel();
        }

        protected virtual void OnButtonBackClicked()
        {
            //NOTE: override this method to take action to handle Back button event
        }

        protected virtual void OnButtonNextClicked()
        {
            //NOTE: override this method to take action to handle Next button event
        }

        protected virtual void OnButtonFinishClicked()
        {
            //NOTE: override this method to take action to handle Finish button event
        }

        protected virtual bool ButtonNextCanExecute()
        {
            //NOTE: override this method to constrain the Next Button's enable state
            return true;
        }

        #endregion

        /// <summary>
        /// Message boxes go through the configuration context rather than being shown directly.
        /// </summary>
        protected MessageBoxResult ShowMessageBox(string detailedMsg, MessageBoxButton msgBoxButton, MessageBoxImage msgBoxImage, string msgHeader = "", MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return MyPage.ConfigurationContext.ShowMessageBox(detailedMsg, msgBoxButton, msgBoxImage, msgHeader, defaultResult);
        }
    }
}
