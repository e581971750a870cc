namespace SELRODEX.Kaluza.UI.Common
{
    using SELRODEX.Kaluza.Compute;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.License.Licensing;
    using DevComponents.WpfRibbon;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;

    public partial class AboutBox : AdvWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Number of rows gridInfo declares in XAML (six), read before any license rows are added;
        /// license rows always start at this index.
        /// </summary>
        private readonly int _GridInitilRowCount;
        /// <summary>
        /// Count of rows appended after the XAML rows for license terms and seats; zero when none
        /// are present.
        /// </summary>
        private int _LicenseInfoAddedRowCount;

        ///// <summary>
        ///// The show nvidia dependency property.
        ///// </summary>
        public static readonly DependencyProperty ShowNvidiaProperty =
            DependencyProperty.Register("ShowNvidia", typeof(bool),
                                        typeof(AboutBox),
                                        new UIPropertyMetadata(true));

        ///// <summary>
        ///// Identifies the dependency property <see cref="ApplicationName"/>.
        ///// </summary>
        public static readonly DependencyProperty ApplicationNameProperty =
            DependencyProperty.Register("ApplicationName", typeof(string),
                                        typeof(AboutBox),
                                        new UIPropertyMetadata("", ApplicationNameChanged));

        /// <summary>
        ///     Initializes a new instance of the <see cref="AboutBox" /> class.
        /// </summary>
        public AboutBox()
        {
            // Must run first, because every named element used below is created here.
            this.InitializeComponent();

            // setting datacontext to load values of properties that are bound to the xaml file.
            base.DataContext = this;

            // Get owner to center about window since owner is shown
            base.Owner = Application.Current.MainWindow;

            // Grid version and build date
            string date;
            date = VersionUtilities.GetAssemblyBuildTime().ToShortDateString();

            // set label with grid version and build date
            this.tbVersion.Text = string.Format(CultureInfo.CurrentCulture,
                                              Properties.Resources.Main_About_Version_Number,
                                              VersionUtilities.VersionToString(),
                                              date);

            // Get driver version number, engine, and messages
            this.tbEngine.Text = KaluzaComputeEngine.Current.HardwareName;

            // text for Display Driver, need to check NVIDIA drivers first
            string currentDriverVersion = KaluzaComputeEngine.Current.DriverVersion;

            // A GPU engine shows only its driver version. Otherwise, a missing driver version or a
            // host run hides the driver row and asks for new hardware, and any other case asks for
            // a newer driver. The NVIDIA link stays visible only in the hardware case.
            if (KaluzaComputeEngine.Current.EngineType == ComputeEngineType.Gpu)
            {
                this.tbDisplayDriverCurrentVersion.Text = currentDriverVersion;
                this.tbDisplayDriverMessage.Visibility = Visibility.Collapsed;
                this.spNVIDIA.Visibility = Visibility.Collapsed;
            }
            else if ((string.IsNullOrEmpty(currentDriverVersion)) || ((KaluzaApplication)Application.Current).Parameters.Host)
            {
                // hide driver info for execution servers
                this.tbDisplayDriver.Visibility = Visibility.Collapsed;
                this.tbDisplayDriverCurrentVersion.Visibility = Visibility.Collapsed;
                this.tbDisplayDriverMessage.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Main_About_UpgradeHardware, VersionUtilities.MajorMinorToString());
            }
            else
            {
                this.tbDisplayDriverCurrentVersion.Text = currentDriverVersion;
                this.tbDisplayDriverMessage.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Main_About_UpgradeDriver, KaluzaComputeEngine.Current.MinimumDriverVersion, VersionUtilities.MajorMinorToString());
                this.spNVIDIA.Visibility = Visibility.Collapsed;
            }

            // Must be read before UpdateLicenseInfo, or the removal range would treat added rows
            // as XAML rows.
            this._GridInitilRowCount = this.gridInfo.RowDefinitions.Count;
            this._LicenseInfoAddedRowCount = 0;
            UpdateLicenseInfo();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Rebuilds the serial text and the appended license rows; safe to call again after a
        /// license change because the previous rows are removed first.
        /// </summary>
        private void UpdateLicenseInfo()
        {
            // License details are read unless this is an acquisition session that is offline; that
            // case only shows the offline text.
            if (!ApplicationState.CurrentState.IsAcquisition || ApplicationState.CurrentState.IsOnline)
            {
                StringBuilder buffSerial = new StringBuilder();
                // One row group is added per entry in this set, so equal entries produce rows
                // once.
                HashSet<Pair<string, string>> uniqueLicenseTermsAndSeats = new HashSet<Pair<string, string>>();
                if (ApplicationState.CurrentState.IsAcquisition)
                {
                    // Acquisition: the dongle serial number comes first, then one line per
                    // licensed feature.
                    buffSerial.AppendLine(Dongle.SerialNumber);
                    foreach (FeatureKeyStatus ft in Dongle.LicensedFeatures)
                    {
                        buffSerial.AppendLine(ft.FeatureName);
                        uniqueLicenseTermsAndSeats.Add(new Pair<string, string>(ft.LicenseTerms, ft.SeatsDescription));
                    }
                }
                else
                {
                    _TextBlockKeyId.Text = AnalysisLicense.Internal.LicenseKeyIdHelper.KeyIdLabelText;
                    FeatureKeyStatus? status = AnalysisLicense.LicensesProvider.AppLicense.LastSuccessStatus;
                    // With no successful status the key line is empty; the final Trim removes the
                    // blank line it leaves.
                    string licenseKey = status.HasValue ? status.Value.Key.KeyId : string.Empty;

                    buffSerial.AppendLine(licenseKey);

                    buffSerial.AppendLine(AnalysisLicense.LicensesProvider.AppLicense.ProtectedFeature.Description);

                    if (status.HasValue)
                    {
                        uniqueLicenseTermsAndSeats.Add(new Pair<string, string>(status.Value.LicenseTerms,
                            status.Value.SeatsDescription));
                    }
                }

                // Remove the license rows added by a previous update.
                if (_LicenseInfoAddedRowCount > 0)
                {
                    // Removes the elements in rows [initial, initial + added). For example, 6
                    // initial and 3 added removes rows 6 to 8. ToList is needed because the
                    // children are removed inside the loop.
                    gridInfo.Children.Cast<UIElement>()
                        .Where(element => System.Windows.Controls.Grid.GetRow(element) >= _GridInitilRowCount
                            && System.Windows.Controls.Grid.GetRow(element) < _GridInitilRowCount + _LicenseInfoAddedRowCount)
                        .ToList()
                        .ForEach(element => gridInfo.Children.Remove(element));
                    // Row definitions go after their elements so no element keeps pointing at a
                    // removed row.
                    gridInfo.RowDefinitions.RemoveRange(_GridInitilRowCount, _LicenseInfoAddedRowCount);
                    _LicenseInfoAddedRowCount = 0;
                }

                // Any serial numbers returned should not have major issues considering this way.
                foreach (var licinfo in uniqueLicenseTermsAndSeats)
                {
                    // Each entry adds a terms row, plus a seats row when seats are present. For
                    // example, two entries with one seat text give 3 rows.
                    int row = gridInfo.RowDefinitions.Count;
                    gridInfo.RowDefinitions.Add(new RowDefinition());
                    AddTextBlock(Properties.Resources.Hasp_LicenseType, row, 0);
                    AddTextBlock(licinfo.First, row, 1);

                    if (!string.IsNullOrEmpty(licinfo.Second))
                    {
                        row = gridInfo.RowDefinitions.Count;
                        gridInfo.RowDefinitions.Add(new RowDefinition());
                        AddTextBlock(Properties.Resources.Hasp_NetworkLicenses, row, 0);
                        AddTextBlock(licinfo.Second, row, 1);
                    }
                    // Recomputed from the total, so it covers every row added in this call. For
                    // example, 9 rows now minus 6 initial gives 3.
                    _LicenseInfoAddedRowCount = gridInfo.RowDefinitions.Count - _GridInitilRowCount;
                }

                // Set the serial number to those returned.
                tbSerial.Text = buffSerial.ToString().Trim();
               
            }
            else
            {
                tbSerial.Text = Properties.Resources.Common_Offline;
                
            }
        }

        /// <summary>
        ///     Gets or sets a property to show the Nvidia link
        /// </summary>
        public bool ShowNvidia
        {
            get { return (bool)GetValue(ShowNvidiaProperty); }
            set { SetValue(ShowNvidiaProperty, value); }
        }


        /// <summary>
        /// Gets or sets the name of the application that is being shown on this AboutBox.
        /// </summary>
        public string ApplicationName
        {
            get { return (string)GetValue(ApplicationNameProperty); }
            set { SetValue(ApplicationNameProperty, value); }
        }

        /// <summary>
        /// Fires only for AboutBox instances, since the property is registered on AboutBox. The
        /// refresh updates the bound window title.
        /// </summary>
        private static void ApplicationNameChanged(DependencyObject obj,
                                                   DependencyPropertyChangedEventArgs e)
        {
            AboutBox about = obj as AboutBox;
            about.OnChanged();
        }

        /// <summary>
        /// Gets the value of the "ApplicationNameWithAbout" created for use in the Title of the Window.
        /// </summary>
        public string ApplicationNameWithAbout
        {
            // Recomputed only when OnChanged raises PropertyChanged, because this is not a
            // dependency property.
            get { return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Main_About_AboutFormat, ApplicationName); }
        }

        /// <summary>
        /// The caller must add the row definition for the row first.
        /// </summary>
        private void AddTextBlock(string text, int row, int col)
        {
            TextBlock block = new TextBlock()
            {
                Text = text
            };
            System.Windows.Controls.Grid.SetRow(block, row);
            System.Windows.Controls.Grid.SetColumn(block, col);
            gridInfo.Children.Add(block);
        }

        /// <summary>
        /// Opens the log directory once user clicks on open log directory button.
        /// </summary>
        /// <param name="sender">open log directory button.</param>
        /// <param name="e">routed event argument.</param>
        private void OpenLogDirClick(object sender, RoutedEventArgs e)
        {
            // Passing a folder path to Process.Start opens it in the shell.
            Process.Start(ExceptionLoggerUtilities.LogPath);
        }

        /// <summary>
        /// close window when user clickes on ok button.
        /// </summary>
        /// <param name="sender">ok button.</param>
        /// <param name="e">routed event argument.</param>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Takes user to the product website when they click on the link.
        /// </summary>
        /// <param name="sender">website link.</param>
        /// <param name="e">routed event argument.</param>
        private void DorviniaFlowClick(object sender, RoutedEventArgs e)
        {
            // Attempt to open the url
            try
            {
                System.Diagnostics.Process.Start(SELRODEX.Kaluza.UI.Properties.Resources.Main_About_DorviniaFlowURL);
            }
            catch
            {
                // Any failure to open the link is replaced by this exception; the original error
                // is discarded.
                throw new KaluzaException(CommonMessages.DorviniaFlowOpenError);
            }
        }

        /// <summary>
        /// Takes user to the NVIDIA website when they click on the link.
        /// </summary>
        /// <param name="sender">NVIDIA link.</param>
        /// <param name="e">routed event argument.</param>
        private void NvidiaClick(object sender, RoutedEventArgs e)
        {
            // Attempt to open the url
            try
            {
                System.Diagnostics.Process.Start(SELRODEX.Kaluza.UI.Properties.Resources.Main_About_NVIDIA_URL);
            }
            catch
            {
                throw new KaluzaException(CommonMessages.DorviniaFlowOpenError);
            }
        }

        private void OnChanged()
        {
            if (PropertyChanged != null)
            {
                // An empty property name tells bindings that all properties changed, so
                // ApplicationNameWithAbout is read again.
                PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        private void ManageLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            var licenseWizard = new AnalysisLicense.LicenseWizardFrame(AnalysisLicense.LicensesProvider.AppLicense.KeyConfig,
                AnalysisLicense.Wizard.WizardPageId.PageCurrentLicense) { Owner = this };
            licenseWizard.ShowDialog();

            // Rows are rebuilt only when the wizard reports a new configuration.
            if (licenseWizard.IsConfigChangedToNew)
            {
                UpdateLicenseInfo();
            }
        }

        /// <summary>
        /// True only in an offline, non-acquisition session. It is read once through the binding
        /// and never raises a change.
        /// </summary>
        public bool IsLicenseManagementVisible
{
            get { return !(ApplicationState.CurrentState.IsAcquisition || ApplicationState.CurrentState.IsOnline); }
        }
    }
}
