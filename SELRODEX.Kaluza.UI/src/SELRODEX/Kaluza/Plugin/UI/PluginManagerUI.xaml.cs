/*
 * Window that lists the loaded add-ons and lets the user install a package file, enable or disable
 * an add-on, or uninstall it, all through one PluginManager it is given. To install, the user
 * picks a file into SetupPath. BtnInstall then reads the package info, removes any copy with the
 * same id, extracts the package on a worker thread behind a modal progress dialog, and loads the
 * extracted folder. Each action ends in RefreshPluginList, which rebinds the grid, sets the ribbon
 * tab's visibility and notifies the model. A failure on the worker thread reaches the UI thread
 * through a static field that is read after the dialog closes.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plugin.Management;
using SELRODEX.Kaluza.UI.Common;
using DevComponents.WpfRibbon;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using kf = System.Windows.Forms;
using kr = SELRODEX.Kaluza.UI.Properties.Resources;

namespace SELRODEX.Kaluza.Plugin.UI
{
    /// <summary>
    /// Interaction logic for PluginManagerUI.xaml
    /// </summary>
    public partial class PluginManagerUI : AdvWindow, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The manager's public pluginList is read directly, both for binding and for id lookups.
        /// </summary>
        private PluginManager _PluginManager;

        /// <summary>
        /// Only its Visibility is touched, in RefreshPluginList.
        /// </summary>
        private UIElement _PluginRibbonTab;

        /// <summary>
        /// Told after every refresh through PerformChange with null event args.
        /// </summary>
        private IModel _Model;

        /// <summary>
        /// Closing only hides the window, so the same instance can be shown again.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Visibility = Visibility.Collapsed;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bindings on InstallGrid see these changes because the constructor makes this window its
        /// DataContext.
        /// </summary>
        protected void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        private string _SetupPath;

        public string SetupPath
        {
            get { return _SetupPath; }
            set
            {
                // Setting the same value again raises no PropertyChanged.
                if (value != _SetupPath)
                {
                    _SetupPath = value;
                    NotifyPropertyChanged("SetupPath");
                }
            }
        }

        private string _InstallStatus;

        public string InstallStatus
        {
            get { return _InstallStatus; }
            set
            {
                if (value != _InstallStatus)
                {
                    _InstallStatus = value;
                    NotifyPropertyChanged("InstallStatus");
                }
            }
        }

        public PluginManagerUI(PluginManager manager, UIElement pluginRibbonTab, IModel model)
        {
            _PluginManager = manager;
            _PluginRibbonTab = pluginRibbonTab;
            _Model = model;
            // Set before InitializeComponent, so the bound caption already has a value when the
            // controls are built.
            InstallStatus = "Install";
            InitializeComponent();
            // InstallGrid, the "src" resource and PlinginInfo only exist after
            // InitializeComponent, so these lines must follow it.
            InstallGrid.DataContext = this;
            CollectionViewSource src = this.FindResource("src") as CollectionViewSource;
            // The grid binds to a copy of the list, so changes are shown only after
            // RefreshPluginList.
            src.Source = _PluginManager.pluginList.Values.ToList<HostPlugin>();
            // Starts with no row selected.
            PlinginInfo.SelectedIndex = -1;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// The button's Tag holds the add-on id. An id missing from pluginList does nothing and
        /// does not refresh the list.
        /// </summary>
        private void btnDisable_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            string pluginID = btn.Tag.ToString();
            if (_PluginManager.pluginList.ContainsKey(pluginID))
            {
                // Enable or Disable is chosen from the button's caption, which the data trigger
                // sets from UsageStatus.
                if (((TextBlock)btn.Content).Text.Equals("Enable"))
                {
                    _PluginManager.EnablePlugin(pluginID);
                }
                else
                {
                    _PluginManager.DisablePlugin(pluginID);
                }
                RefreshPluginList();
            }
        }

        /// <summary>
        /// A failed uninstall is logged and shown, and the list is refreshed either way.
        /// </summary>
        private void btnUninstall_Click(object sender, RoutedEventArgs e)
        {
            string pluginID = (sender as Button).Tag.ToString();
            try
            {
                _PluginManager.UninstallPlugin(pluginID);
            }
            catch (Exception ex)
            {
                KaluzaExceptionLogger.AppendExceptionToLogFile(ex);
                ShowMessageBox(kr.Plugin_Uninstallation_Error);
            }
            RefreshPluginList();
        }

        private void ShowMessageBox(string msg)
        {
            IList<KaluzaMessage> messages = new List<KaluzaMessage>();
            ModelMessage message = ModelMessages.PluginErrorMessage(msg);
            messages.Add(message);
            ThemedMessageBox.Show(this, messages);
        }

        /// <summary>
        /// Calling through this delegate on the worker thread only stores the exception and does no
        /// marshalling, so nothing touches the UI off its thread.
        /// </summary>
        private delegate void ThreadExceptionEventHandler(Exception ex);
        private static ThreadExceptionEventHandler _ThreadExceptionHandler = new ThreadExceptionEventHandler(OnThreadExceptionOccur);

        /// <summary>
        /// Static holder for the worker thread's exception, read once the modal dialog returns.
        /// </summary>
        private static Exception _Exception;

        /// <summary>
        /// Each call overwrites any exception stored earlier.
        /// </summary>
        private static void OnThreadExceptionOccur(Exception ex)
        {
            _Exception = ex;
        }

        /// <summary>
        /// Returns one resource string while the mode is Analysis and another for every other mode.
        /// </summary>
        private string GetReverseModeString()
        {
            if (ApplicationMode.CurrentMode == KaluzaModes.Analysis)
            {
                return kr.Appliaction_Mode_Reasearch;
            }
            return kr.Appliaction_Mode_Clinical;
        }

        private void BtnInstall(object sender, RoutedEventArgs e)
        {
            // A package that GetPluginPackageBasicInfo rejects returns below without any message,
            // but a missing file shows Setup_Path_Not_Found.
            if (System.IO.File.Exists(_SetupPath))
            {
                PluginPackageBasicInfo pkgInfo = _PluginManager.GetPluginPackageBasicInfo(_SetupPath);
                if (pkgInfo == null)
                {
                    return;
                }
                // Any installed copy with the same id is removed first, so installing acts as a
                // replacement.
                _PluginManager.UninstallPlugin(pkgInfo.PluginId);
                // Clears any exception left by an earlier run, so the check after the dialog only
                // sees this install.
                _Exception = null;

                Action doWorkActionHandler = () =>
                {
                    // The dialog runs this action and the install runs on a separate thread. On
                    // failure, progress is reported as 100% so the dialog can close.
                    System.Threading.Thread tr = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            // _SetupPath is read when the thread runs, not when the action is
                            // built.
                            _PluginManager.InstallPlugin(_SetupPath);
                        }
                        catch (Exception ex)
                        {
                            _ThreadExceptionHandler(ex);
                            PluginManager.OnProgress(new InstallProgressEventArgs(pkgInfo.TotalSize, pkgInfo.TotalSize));
                        }
                    });
                    tr.Start();
                };

                // ShowDialog blocks until the dialog closes, so the _Exception check below runs
                // after the worker has reported its final progress.
                InstallationStatusDialog dialog = new InstallationStatusDialog(doWorkActionHandler, pkgInfo.TotalSize) { Owner = this };
                dialog.ShowDialog();
                // The message is shown, the exception logged, and the field reset, so the next
                // install starts clean.
                if (_Exception != null)
                {
                    ShowMessageBox(kr.Plugin_Installation_Error_Invalid_Package);
                    KaluzaExceptionLogger.AppendExceptionToLogFile(_Exception);
                    _Exception = null;
                    return;
                }

                //setpup zip extracted to plugin\pluginCode
                string pluginFolderPath = string.Format(@"{0}\{1}", _PluginManager.PluginDir, pkgInfo.PluginId);
                // Extraction succeeding does not mean the add-on is valid. A failed load deletes
                // the extracted folder again.
                PluginLoadError ret = _PluginManager.LoadPlugin(pluginFolderPath);
                // Every result other than SUCCESS, whether a broken package or a mode mismatch,
                // removes the folder.
                if (ret != PluginLoadError.SUCCESS)
                {
                    //invalid zip
                    _PluginManager.RemovePluginFolder(pluginFolderPath);
                    // For a mode mismatch the message is formatted with GetReverseModeString.
                    string errMsg = ret == PluginLoadError.APP_MODE_NOT_MATCHED ? string.Format(kr.Plugin_Installation_Error_Type_Not_Matched, GetReverseModeString()) : string.Format(kr.Plugin_Installation_Error_Invalid_Package);
                    ShowMessageBox(errMsg);
                }

                RefreshPluginList();
            }
            else
            {
                ShowMessageBox(kr.Setup_Path_Not_Found);
            }
        }

        /// <summary>
        /// Rebuilds the copied list from pluginList. Items.Refresh redraws rows whose status
        /// changed in place, and the selection is cleared again.
        /// </summary>
        private void RefreshPluginList()
        {
            CollectionViewSource src = this.FindResource("src") as CollectionViewSource;
            src.Source = _PluginManager.pluginList.Values.ToList<HostPlugin>();
            PlinginInfo.Items.Refresh();
            PlinginInfo.SelectedIndex = -1;
            // The ribbon tab is shown only while at least one add-on is enabled.
            _PluginRibbonTab.Visibility = _PluginManager.pluginList.Where(t => t.Value.UsageStatus == PluginUsageStatus.Enabled).ToList().Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Runs after every install, uninstall, enable or disable.
            _Model.PerformChange(new ModelChangedEventArgs(null));
        }

        //select plugin file (*.plugin(zip))
        private void BtnFileSelect(object sender, RoutedEventArgs e)
        {
            // A WinForms file dialog limited to single selection of ".plugin" files.
            kf.OpenFileDialog fileDialog = new kf.OpenFileDialog()
            {
                InitialDirectory = !string.IsNullOrEmpty(SetupPath) ? SetupPath : string.Empty,
                Filter = string.Format("{0}", "plugin file (*.plugin)|*.plugin"),
                Title = kr.File_Titile,
                RestoreDirectory = false,
                Multiselect = false
            };

            // Only OK updates SetupPath, so cancelling keeps the previous choice.
            if (fileDialog.ShowDialog() == kf.DialogResult.OK)
            {
                SetupPath = fileDialog.FileName;
            }
        }
    }
}
