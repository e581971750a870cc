/*
 * Builds and shows the About dialog: version and build date, the compute hardware and its driver
 * state, and the license serial with license-term rows. The window is its own DataContext, so XAML
 * bindings read its properties, and a change to ApplicationName raises PropertyChanged so that
 * derived titles such as ApplicationNameWithAbout are read again. The constructor fills the static
 * text, records how many grid rows the XAML defines, and then calls UpdateLicenseInfo.
 * UpdateLicenseInfo runs again after the license wizard reports a new configuration; it removes
 * the rows it added the last time before it adds new ones.
 */
using System;
using System.Text;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Globalization;
using System.Diagnostics;
using DevComponents.WpfRibbon;
using System.Linq;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.AnalysisLicense;
using SELRODEX.Kaluza.UI.AnalysisLicense.Internal;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard;
using SELRODEX.License.Licensing;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for KCAboutBox.xaml
    /// </summary>
    public partial class KCAboutBox : AdvWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Dependency Property used to indicate if the Nvidia hyperlink should show in the about box
        /// </summary>
        public static readonly DependencyProperty ShowNvidiaProperty = DependencyProperty.Register("ShowNvidia", typeof(bool), typeof(KCAboutBox), new UIPropertyMetadata(true));

        /// <summary>
        /// Dependency Property used to changed titles
        /// </summary>
        public static readonly DependencyProperty ApplicationNameProperty = DependencyProperty.Register("ApplicationName", typeof(string), typeof(KCAboutBox), new UIPropertyMetadata(string.Empty,
            new PropertyChangedCallback(ApplicationNameChanged)));

        /// <summary>
        /// Number of gridInfo rows defined in XAML, recorded once in the constructor; added license
        /// rows start at this index.
        /// </summary>
        private readonly int _GridInitilRowCount;
        /// <summary>
        /// Rows currently appended by UpdateLicenseInfo, so a later refresh knows how many to
        /// remove.
        /// </summary>
        private int _LicenseInfoAddedRowCount;

        public KCAboutBox()
        {
            InitializeComponent();
            // Bindings in the XAML therefore resolve against this window's own properties.
            this.DataContext = this;

            // Set the Owner to the Main Window so that when the About Dialog close we focus the main window again.
            Owner = Application.Current.MainWindow;

            // Display the version information.
            DateTime d = VersionUtilities.GetAssemblyBuildTime(null);
            // Formatted in the current culture, the same culture used for the version string
            // below.
            string buildtime = d.ToShortDateString();
            this.tbVersion.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Main_About_Version_Number, VersionUtilities.VersionToString(), buildtime);
            this.tbEngine.Text = KaluzaComputeEngine.Current.HardwareName;
            var driverVersion = KaluzaComputeEngine.Current.DriverVersion;
            // There are three cases. A CPU engine shows the driver text but hides the upgrade
            // message and the NVIDIA panel. An empty driver version or host mode hides both driver
            // lines and shows the hardware-upgrade message. Any other engine shows the driver
            // version, a message naming the minimum driver, and hides the NVIDIA panel.
            if (KaluzaComputeEngine.Current.EngineType == ComputeEngineType.CPU)
            {
                // processing with CPU 
                this.tbDisplayDriverCurrentVersion.Text = driverVersion;
                this.tbDisplayDriverMessage.Visibility = Visibility.Collapsed;
                this.spNVIDIA.Visibility = Visibility.Collapsed;
            }
            else if (String.IsNullOrEmpty(driverVersion) || ((KaluzaApplication)Application.Current).Parameters.Host)
            {
                // no driver version available, or it's host mode
                this.tbDisplayDriver.Visibility = Visibility.Collapsed;
                this.tbDisplayDriverCurrentVersion.Visibility = Visibility.Collapsed;
				
                this.tbDisplayDriverMessage.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Main_About_UpgradeHardware_C, VersionUtilities.MajorMinorToString());
            }
            else
            {
                // processing with GPU
                this.tbDisplayDriverCurrentVersion.Text = driverVersion;
                this.tbDisplayDriverMessage.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Main_About_UpgradeDriver, KaluzaComputeEngine.Current.MinimumDriverVersion, VersionUtilities.MajorMinorToString());
                this.spNVIDIA.Visibility = Visibility.Collapsed;
            }

            // Must be read before UpdateLicenseInfo adds rows, because it marks where the added
            // rows begin.
            _GridInitilRowCount = gridInfo.RowDefinitions.Count;
            _LicenseInfoAddedRowCount = 0;
            UpdateLicenseInfo();
        }

        private void UpdateLicenseInfo()
        {
            // Details are shown unless the app is in acquisition mode while offline; in that case
            // the serial box only shows the offline text.
            if (!ApplicationState.CurrentState.IsAcquisition || ApplicationState.CurrentState.IsOnline)
            {
                StringBuilder licenseSerial = new StringBuilder();
                // Each entry holds license terms and a seats description; a set is used, so equal
                // entries (as judged by Pair's equality) produce one row group.
                HashSet<Pair<string, string>> licenseTypeAndSeatStrings = new HashSet<Pair<string, string>>();

                if (ApplicationState.CurrentState.IsAcquisition)
                {
                    // In acquisition mode the serial text is the dongle serial, then one line per
                    // licensed feature name.
                    licenseSerial.AppendLine(Dongle.SerialNumber);

                    foreach (FeatureKeyStatus feature in Dongle.LicensedFeatures)
                    {
                        licenseSerial.AppendLine(feature.FeatureName);
                        licenseTypeAndSeatStrings.Add(new Pair<string, string>(feature.LicenseTerms, feature.SeatsDescription));
                    }
                }
                else
                {
                    _TextBlockKeyId.Text = LicenseKeyIdHelper.KeyIdLabelText;
                    // The key id comes from the last successful status and is empty if there is
                    // none; a terms row is added only when a status exists.
                    FeatureKeyStatus? appLicenseStatus = LicensesProvider.AppLicense.LastSuccessStatus;
                    string licenseSerialNumber = appLicenseStatus.HasValue ?
                        appLicenseStatus.Value.Key.KeyId : string.Empty;

                    licenseSerial.AppendLine(licenseSerialNumber);
                    licenseSerial.AppendLine(LicensesProvider.AppLicense.ProtectedFeature.Description);
                    if (appLicenseStatus.HasValue)
                        licenseTypeAndSeatStrings.Add(new Pair<string, string>(
                            appLicenseStatus.Value.LicenseTerms, appLicenseStatus.Value.SeatsDescription));
                }

                // Removes the earlier rows, for example with 5 XAML rows and 3 added, rows 5 to 7.
                // ToList is needed because the list of elements to drop must be complete before
                // Children is changed.
                if (_LicenseInfoAddedRowCount > 0)
                {
                    // remove the added row and the controls belong to the row
                    var previousAddedElements = gridInfo.Children.Cast<UIElement>()
                        .Where(element => Grid.GetRow(element) >= _GridInitilRowCount &&
                            Grid.GetRow(element) < _GridInitilRowCount + _LicenseInfoAddedRowCount).ToList();
                    previousAddedElements.ForEach(element => gridInfo.Children.Remove(element));
                    gridInfo.RowDefinitions.RemoveRange(_GridInitilRowCount, _LicenseInfoAddedRowCount); 
                    _LicenseInfoAddedRowCount = 0;
                }

                // Each pair adds a license-type row, plus a network-seats row only when the seats
                // description is not empty.
                foreach (Pair<string, string> pair in licenseTypeAndSeatStrings)
                {
                    int row = gridInfo.RowDefinitions.Count;
                    gridInfo.RowDefinitions.Add(new RowDefinition());
                    AddTextBlock(Properties.Resources.Hasp_LicenseType, row, 0);
                    AddTextBlock(pair.First, row, 1);

                    if (!string.IsNullOrEmpty(pair.Second))
                    {
                        row = gridInfo.RowDefinitions.Count;
                        gridInfo.RowDefinitions.Add(new RowDefinition());
                        AddTextBlock(Properties.Resources.Hasp_NetworkLicenses, row, 0);
                        AddTextBlock(pair.Second, row, 1);
                    }

                    // Recomputed after each pair as all rows beyond the XAML ones. For example, 5
                    // initial rows and two pairs, one with seats, give 8 rows, so the count is 3.
                    _LicenseInfoAddedRowCount = gridInfo.RowDefinitions.Count - _GridInitilRowCount;
                }

                // Trim drops the trailing newline left by the last AppendLine.
                tbSerial.Text = licenseSerial.ToString().Trim();
            }
            else
            {
                tbSerial.Text = Properties.Resources.Common_Offline;
            }
        }    

        /// <summary>
        /// Gets or sets a value indicating whether [show nvidia].
        /// </summary>
        public bool ShowNvidia
        {
            get { return (bool)GetValue(ShowNvidiaProperty); }
            set { SetValue(ShowNvidiaProperty, value); }
        }

        /// <summary>
        /// Gets or sets the application name.
        /// </summary>
        public string ApplicationName
        {
            get { return (string)GetValue(ApplicationNameProperty); }
            set { SetValue(ApplicationNameProperty, value); }
        }

        /// <summary>
        /// Runs on every ApplicationName change and tells bindings to re-read the properties
        /// derived from it.
        /// </summary>
        private static void ApplicationNameChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            KCAboutBox aboutControl = obj as KCAboutBox;
            aboutControl.OnChanged();
        }

        /// <summary>
        /// Gets the application name with about.
        /// </summary>
        public string ApplicationNameWithAbout
        {
            // Has no change notification of its own; it refreshes only through the PropertyChanged
            // raised by OnChanged.
            get { return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Main_About_AboutFormat, ApplicationName); }
        }

        private void AddTextBlock(string text, int row, int col)
        {
            TextBlock textBlock = new TextBlock() { Text = text };
            Grid.SetRow(textBlock, row);
            Grid.SetColumn(textBlock, col);
            gridInfo.Children.Add(textBlock);
        }

        private void OpenLogDirClick(object sender, RoutedEventArgs e)
        {
            // Opens the log folder through the shell; a failure here is not caught.
            Process.Start(SELRODEX.Kaluza.Core.ExceptionLoggerUtilities.LogPath);
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Any failure to open the link is replaced by a KaluzaException with a fixed message; the
        /// original exception is not kept.
        /// </summary>
        private void CoulterFlowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(Properties.Resources.Main_About_DorviniaFlowURL);
            }
            catch
            {
                throw new KaluzaException(CommonMessages.DorviniaFlowOpenError);
            }
        }

        /// <summary>
        /// Handled like the other link: any failure becomes a KaluzaException with a fixed message.
        /// </summary>
        private void NvidiaClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(Properties.Resources.Main_About_NVIDIA_URL);
            }
            catch
            {
                throw new KaluzaException(CommonMessages.DorviniaFlowOpenError);
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChanged()
        {
            if (this.PropertyChanged != null)
            {
                // An empty property name tells listeners that all properties may have changed.
                this.PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        /// <summary>
        /// Opens the wizard modally on the current-license page, owned by this window, and rebuilds
        /// the license rows only when it reports a new configuration.
        /// </summary>
        private void ManageLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseWizardFrame licenseWizard = new LicenseWizardFrame(LicensesProvider.AppLicense.KeyConfig,
                WizardPageId.PageCurrentLicense) { Owner = this };
            licenseWizard.ShowDialog();

            if (licenseWizard.IsConfigChangedToNew)
            {
                UpdateLicenseInfo();
            }
        }

        /// <summary>
        /// True only outside acquisition mode and while offline.
        /// </summary>
        public bool IsLicenseManagementVisible
        {
            get 
            {
                return !ApplicationState.CurrentState.IsAcquisition && !ApplicationState.CurrentState.IsOnline;
            }
        }
    }
}
