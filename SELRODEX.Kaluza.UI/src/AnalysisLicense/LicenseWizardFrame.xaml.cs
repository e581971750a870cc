namespace SELRODEX.Kaluza.UI.AnalysisLicense
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    using DevComponents.WpfRibbon;

    using SELRODEX.MicroMvvm;
    using SELRODEX.License.Licensing;
    using SELRODEX.License.Licensing.Nlcc;
    using SELRODEX.Kaluza.UI.Common;
    using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard;
    using SELRODEX.Kaluza.UI.AnalysisLicense.Internal;

    using _Rex = SELRODEX.Kaluza.UI.Properties.Resources;


    /// <summary>
    /// Command and visibility for one button in the wizard frame.
    /// </summary>
    internal class WizardButtonConfig
    {
        public ICommand Command { get; set; }
        public Visibility Visibility { get; set; }
    }

    /// <summary>
    /// Interaction logic for LicenseWizardFrame.xaml
    /// </summary>
    internal partial class LicenseWizardFrame : AdvWindow
    {
        private readonly LicenseWizardFrameViewModel _ViewModel;

        /// <param name="appCurrentKeyCfg">Copy of current license, this param is changable locally</param>
        public LicenseWizardFrame(FeatureKeyCfg appCurrentKeyCfg, 
                                  WizardPageId startPageId = WizardPageId.PageCurrentLicense)
        {
            InitializeComponent();

            // The view model is given SetCurrentWizardPageTo so it can swap the page shown in the
            // frame.
            this._ViewModel = new LicenseWizardFrameViewModel(appCurrentKeyCfg, this, SetCurrentWizardPageTo, startPageId);
            this.DataContext = _ViewModel;
        }

        /// <summary>
        /// it represents the license configured by user
        /// ConfiguratingAppLicenseKey get value finally only by 
        /// 1. FormPageClosed
        /// 2. WizardFinished
        /// </summary>
        public FeatureKeyCfg NewConfiguredKey
        {
            // Reads the view model's key. The appCurrentKeyCfg passed in may have been changed by
            // the wizard.
            get { return _ViewModel.ConfiguratingAppLicenseKey; }
        }

        /// <summary>
        /// Whether the configured license differs from the one Kaluza is currently using.
        /// </summary>
        public Boolean IsConfigChangedToNew
        {
            get { return this._ViewModel.IsKeyChangedToNew; }
        }


        #region Private methods

        /// <summary>
        /// Pages are placed in row 0 / column 0 of _GridPageControls and added only once. Later
        /// calls with a page that is already present just reset its layout.
        /// </summary>
        private void SetCurrentWizardPageTo(UserControl currentPage)
        {
            Grid.SetRow(currentPage, 0);
            Grid.SetColumn(currentPage, 0);
            currentPage.VerticalAlignment = VerticalAlignment.Center;

            // A WPF element can have only one logical parent, so adding the same page twice would
            // throw.
            if (!_GridPageControls.Children.Contains(currentPage))
                _GridPageControls.Children.Add(currentPage);
        }

        #endregion Private methods
    }
}
