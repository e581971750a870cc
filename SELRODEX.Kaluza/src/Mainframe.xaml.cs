/*
 * Hosts the program's activities (analysis, batch, QC report) in one ribbon window and keeps one
 * of them selected. With a single activity its view sits directly in the main grid; with more, a
 * tab host lists them all. The private SelectedActivityIndex setter is the hub: it deactivates the
 * old activity, activates the new one, raises change notifications for the menu properties that
 * forward to it, and rebuilds the compute notifier. LoadState reopens the activities named in
 * settings and SaveState writes them back in tab order. Closing an activity or the window collects
 * each activity's close concerns into one dialog. License errors lead to a login view or to a
 * retry, save-and-exit or exit prompt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI;
using SELRODEX.Kaluza.UI.AnalysisLicense;
using SELRODEX.Kaluza.UI.AnalysisLicense.Nlcc;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.UserMgnt;
using SELRODEX.Kaluza.UI.Worklist.QCReport;
using DevComponents.WpfRibbon;
using Grid = System.Windows.Controls.Grid;
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;

namespace SELRODEX.Kaluza
{
    /// <summary>
    /// Interaction logic for Mainframe.xaml
    /// </summary>
    public partial class Mainframe : KaluzaWindow
    {
        /// <summary>
        /// Created only in Analysis mode when the window loads, and stays null otherwise.
        /// </summary>
        private UserInfoCtrl _UserInfoPane;
        /// <summary>
        /// Created on first read of LoginUserViewModel.
        /// </summary>
        private CurrentLoginUserViewModel _LoginUserViewModel;
        /// <summary>
        /// True only while CloseActivity removes an activity. It makes
        /// ActivityTabHostSelectionChanged ignore the tab host's selection changes while the list
        /// shrinks and is rebound.
        /// </summary>
        private bool _ActivityIsCloseing;

        #region Constructor/Destructor

        static Mainframe()
        {
            // Passing true for handledEventsToo runs PlotError for every PlotControl's
            // PlotErrorEvent, even after an earlier handler has marked the event handled.
            EventManager.RegisterClassHandler(typeof (PlotControl), PlotControl.PlotErrorEvent, new EventHandler<RoutedEventArgs>(PlotError), true);
        }

        public Mainframe()
        {
            Name = "MainframeWindow";
            InitializeComponent();
            // The application menu lists the selected activity's items, then the recent files,
            // Options and Exit that Mainframe.xaml places in it.
            var activityMenuItems = new CollectionContainer();
            // The container follows this window's ApplicationMenuItems property. The
            // SelectedActivityIndex setter raises a change for it, so the menu switches with the
            // selected activity.
            BindingOperations.SetBinding(activityMenuItems, CollectionContainer.CollectionProperty, new Binding("ApplicationMenuItems") { Source = this });
            var menuItems = new CompositeCollection { activityMenuItems };
            // ToList copies the items first, because Items is cleared next. WPF requires Items to
            // be empty before ItemsSource can be set.
            foreach (var item in _ApplicationMenu.Items.Cast<object>().ToList())
                menuItems.Add(item);
            _ApplicationMenu.Items.Clear();
            _ApplicationMenu.ItemsSource = menuItems;
            HelpFilePath = Kaluza.UI.Properties.Resources.Common_AnalysisHelpFile_Path;

            RibbonMain.ChangeColorScheme(DevComponents.WpfRibbon.eRibbonVisualStyle.ExpressionDark);

            // The title resource is a format string. It gets the full version string as argument 0
            // and the major.minor string as argument 1.
            Title = string.Format(CultureInfo.CurrentCulture, ApplicationTitle, VersionUtilities.VersionToString(), VersionUtilities.MajorMinorToString());
            // These helpers add context to exception logs. They read Model and Activities when the
            // exception is logged, so they reflect whatever is selected at that moment.
            ExceptionLoggerUtilities.AddHelper(LogSelectedWorklistFiles);
            ExceptionLoggerUtilities.AddHelper(LogConfigErrors);
            ExceptionLoggerUtilities.AddHelper(LogSelectedActivity);

// ReSharper disable DoNotCallOverridableMethodsInConstructor
            MainframeCommands.AddLocalBindings(this);
// ReSharper restore DoNotCallOverridableMethodsInConstructor

            //User Mangement:: Hide the user pane until we figure out if it should be visible
            UserInfoDropDownButton.Visibility = Visibility.Collapsed;
        }

        public override void ReloadControlText()
        {
            // Menu and QAT captions come from the UI resources. The user pane header comes from
            // the user management resources further down.
            var resourceManager = global::SELRODEX.Kaluza.UI.Properties.Resources.ResourceManager;
            var menuHeader = resourceManager.GetString("Main_Options");
            OptionsButton.Header = menuHeader;

            var menuExitHeader = resourceManager.GetString("Common_Exit");
            ExitButton.Header = menuExitHeader;

            RecentFilesButton.Header = resourceManager.GetString("Main_RecentlyUsedItems");

            var menuViewHelpToolTip = resourceManager.GetString("Main_QAT_Help_Tooltip");
            ViewHelpButton.ToolTip = menuViewHelpToolTip;
            // The help and about buttons use the same string for both tooltip and header.
            ViewHelpButton.Header = menuViewHelpToolTip;

            var menuViewAboutToolTip = resourceManager.GetString("Main_QAT_About_Tooltip");
            ViewAboutButton.ToolTip = menuViewAboutToolTip;
            ViewAboutButton.Header = menuViewAboutToolTip;


            var rm = global::SELRODEX.Kaluza.CFR.UserMgnt.Properties.Resources.ResourceManager;
            var userInfo = rm.GetString("Title_UserInfoPane");
            UserInfoPaneContainer.Header = userInfo;
        }

        /// <remarks>Restores the closed activities and the dockable panes.</remarks>
        public override void LoadState()
        {
            // Once state has been loaded, a later call only reloads each open activity. Reopening
            // the saved activity list again would append duplicate Analysis and Batch activities.
            if (IsStateLoaded)
            {
                foreach (var activity in Activities)
                    activity.LoadState();
                return;
            }

            // The font theme is updated only in Analysis mode.
            if (ApplicationMode.CurrentMode == KaluzaModes.Analysis)
                Themes.UpdateFontTheme();

            //replace the default signal priority with an un-prioritized one if the priority is not in use
            var unprioritizedMeasurement = SignalMeasurement.Unknown;
            // Enum.GetValues yields values in ascending order, so this picks the lowest
            // measurement that is neither Unknown nor one of the three user choices. For example,
            // with values Unknown, A, B, C, D and choices A, C, B, it picks D. If every value is
            // already chosen, the fallback stays Unknown.
            foreach (var measurement in Enum.GetValues(typeof(SignalMeasurement)).Cast<SignalMeasurement>())
                if (measurement != SignalMeasurement.Unknown && measurement != Kaluza.UI.Properties.Settings.Default.User_Options_FirstSignalMeasurement
                    && measurement != Kaluza.UI.Properties.Settings.Default.User_Options_SecondSignalMeasurement && measurement != Kaluza.UI.Properties.Settings.Default.User_Options_ThirdSignalMeasurement)
                { unprioritizedMeasurement = measurement; break; }
            // The priority order is the three user choices, then the fallback, then Unknown.
            Analysis.SetDefaultSignalPriority(new[]
            {
                Kaluza.UI.Properties.Settings.Default.User_Options_FirstSignalMeasurement, Kaluza.UI.Properties.Settings.Default.User_Options_SecondSignalMeasurement,
                Kaluza.UI.Properties.Settings.Default.User_Options_ThirdSignalMeasurement, unprioritizedMeasurement, SignalMeasurement.Unknown
            });
            // These static defaults are set before any activity is opened below.
            DataSet.DefaultDisplayFormula = Kaluza.UI.Properties.Settings.Default.User_Options_DataSetFormula;
            SheetItem.DefaultIsHighContrast = Kaluza.UI.Properties.Settings.Default.User_Options_UseBlackBackgrounds;
            CommonExtensionMethods.SetDefaultTextFormatsFromSettings();

            // A null list means no activity list has been saved yet. The empty collection is
            // needed because SaveState calls Clear and Add on it, and one Analysis activity is
            // opened as the starting point.
            if (Properties.Settings.Default.Activities == null)
            {
                Properties.Settings.Default.Activities = new StringCollection();
                OpenActivity(ActivityType.Analysis);
            }
            else
            {
                // Names match case-insensitively and unknown names are skipped. A repeated
                // QCReport entry reuses the single QC activity through GetQCActivity and reloads
                // its state.
                foreach (var activityName in Properties.Settings.Default.Activities)
                {
                    if (string.Equals(activityName, ActivityType.Analysis.ToString(), StringComparison.OrdinalIgnoreCase))
                        OpenActivity(ActivityType.Analysis);
                    else if (string.Equals(activityName, ActivityType.Batch.ToString(), StringComparison.OrdinalIgnoreCase))
                        OpenActivity(ActivityType.Batch);
                    else if (string.Equals(activityName, ActivityType.QCReport.ToString(), StringComparison.OrdinalIgnoreCase))
                        OpenActivity(ActivityType.QCReport);
                }
            }

            // The tab host is visible only when more than one activity is open. With a single
            // activity, OpenActivity has already selected it. The saved index is applied to the
            // tab host rather than to SelectedActivityIndex.
            if (ActivityTabHost.Visibility == Visibility.Visible)
                ActivityTabHost.SelectedIndex = Properties.Settings.Default.SelectedActivityIndex;

            base.LoadState();
        }

        public override void SaveState()
        {
            // Before LoadState has run, the saved activity list is left untouched, so an early
            // save cannot replace it.
            if (IsStateLoaded)
            {
                Properties.Settings.Default.Activities.Clear();
                // Names are written in tab order, which is the order LoadState replays. An
                // activity of an unknown type throws before Settings.Save runs, so nothing from
                // this pass is persisted.
                foreach (var activity in Activities)
                {
                    if (activity is AnalysisActivity)
                        Properties.Settings.Default.Activities.Add(ActivityType.Analysis.ToString());
                    else if (activity is BatchActivity)
                        Properties.Settings.Default.Activities.Add(ActivityType.Batch.ToString());
                    else if (activity is QCReportActivity)
                        Properties.Settings.Default.Activities.Add(ActivityType.QCReport.ToString());
                    else throw new NotSupportedException();
                    activity.SaveState();
                }
                // LoadState applies this index only when the tab host is visible.
                Properties.Settings.Default.SelectedActivityIndex = SelectedActivityIndex;
                Properties.Settings.Default.Save();
            }

            base.SaveState();
        }

        public override void ProcessCommandLineFiles(IList<String> list)
        {
            // Only the first Analysis activity handles the files, and the loop stops after it.
            // With no Analysis activity open, the files are ignored.
            foreach (var activity in Activities)
            {
                var analysis = activity as AnalysisActivity;
                if (analysis != null)
                {
                    // Only the first path decides. For example, ["a.qcr", "b.fcs"] sends both
                    // paths to the QC activity.
                    if (list != null && list.Count > 0 && list[0].EndsWith(".qcr", StringComparison.OrdinalIgnoreCase))
                    {
                        OpenActivity(ActivityType.QCReport);
                        // The activity just opened: the single QC activity, wherever its tab is.
                        var qc = GetQCActivity() as QCReportActivity;
                        qc.Presenter.ProcessCommandLineFiles(list);
                    }
                    else
                        analysis.Presenter.ProcessCommandLineFiles(list);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the existing QC activity, or appends a new one. Activities created through here
        /// therefore never include a second QC activity. It neither loads state nor selects;
        /// OpenActivity does both.
        /// </summary>
        private BaseActivity GetQCActivity()
        {
            foreach (var activity in Activities)
                if (activity is QCReportActivity)
                    return activity;
            var qcActivity = new QCReportActivity();
            Activities.Add(qcActivity);
            return qcActivity;
        }

        public void SelectAnalysisActivity()
        {
            // With a single activity there is nothing to switch to, and the tab host is collapsed
            // anyway.
            if (Activities.Count <= 1)
                return;
            // This goes through the tab host and its selection handler, not through
            // SelectedActivityIndex directly.
            ActivityTabHost.SelectedIndex = 0;
        }

        public void SelectActivity(BaseActivity activity)
        {
            // Matches by reference. An activity not in the list is ignored.
            var index = Activities.FirstIndex(a => ReferenceEquals(a, activity));
            if (index >= 0)
            {
                SelectedActivityIndex = index;
                // The tab host's resulting selection change sets the same index again, and the
                // setter returns early on an unchanged value.
                if (ActivityTabHost.Visibility == Visibility.Visible)
                    ActivityTabHost.SelectedIndex = index;
            }
        }

        public void OpenActivity(ActivityType activityType)
        {
            BaseActivity activity;
            switch (activityType)
            {
                // Analysis and Batch always append a new instance. QCReport reuses the existing
                // one.
                case ActivityType.Analysis:
                    activity = new AnalysisActivity();
                    Activities.Add(activity);
                    break;
                case ActivityType.Batch:
                    activity = new BatchActivity();
                    Activities.Add(activity);
                    break;
                case ActivityType.QCReport:
                    activity = GetQCActivity();
                    break;
                default:
                    throw new NotSupportedException();
            }

            // State is loaded before the activity is selected, and it is loaded again on a reused
            // QC activity.
            activity.LoadState();
            // The opened activity is selected, also an existing QC activity earlier in the list.
            SelectedActivityIndex = Activities.IndexOf(activity);
            // This must follow the selection, because the single-activity branch reads
            // SelectedActivity.View.
            UpdateTabDisplay();
        }

        private void UpdateTabDisplay()
        {
            // Single-activity layout: the tab host is hidden and unbound, and the selected view is
            // placed straight into row 1 of MainGrid with its own margin.
            if (Activities.Count == 1)
            {
                ActivityTabHost.Visibility = Visibility.Collapsed;
                ActivityTabHost.ItemsSource = null; //clear the binding for performance
                ActivityTabHost.SelectedIndex = -1; //clear the binding for performance
                var view = SelectedActivity.View as BaseView;
                view.Margin = new Thickness(4, 0, 4, 4);
                Grid.SetRow(view, 1);
                MainGrid.Children.Add(view);
                return;
            }
            // A third child can only be the view placed by the single-activity branch. Its margin
            // is reset and it is removed, so it can be shown inside the tab host again.
            if (MainGrid.Children.Count == 3)  // is the workspace window set
            {
                //undo what the above single-activity window mode did
                var view = MainGrid.Children[2] as BaseView;
                view.Margin = new Thickness(0);
                MainGrid.Children.Remove(view);
            }
            ActivityTabHost.Visibility = Visibility.Visible;
            // The selection is reapplied after rebinding, because clearing ItemsSource reset it to
            // -1.
            ActivityTabHost.ItemsSource = Activities;
            ActivityTabHost.SelectedIndex = SelectedActivityIndex;
        }

        private void ActivityTabHostSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ActivityIsCloseing)
                return;  // do not mess up the selected index while the activity is being closed
            // SelectionChanged is a routed event that also bubbles up from selectors inside the
            // tab content, so only changes raised by the tab host itself count. A value of -1
            // appears while the host is unbound or emptied, and is skipped.
            if (ReferenceEquals(e.OriginalSource, sender) && ActivityTabHost.SelectedIndex != -1)
                SelectedActivityIndex = ActivityTabHost.SelectedIndex;
        }

        private void MainframeWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (ApplicationMode.CurrentMode == KaluzaModes.Analysis)
            {
                // The user info pane exists only in Analysis mode.
                InitializeUserInfoCtrl();                
            }
            // The handler is attached before the first status query, so errors raised by that
            // query reach it.
            LicensesProvider.AppLicense.QueryStatusErrorOccured += OnQueryLicenseErrorOccured;
            LicensesProvider.AppLicense.QueryStatus(true);

        }
        private void InitializeUserInfoCtrl()
        {
            _UserInfoPane = new UserInfoCtrl();
            UserInfoPaneContainer.Content = _UserInfoPane;
            UserInfoDropDownButton.Visibility = Visibility.Visible;
        }

        public CurrentLoginUserViewModel LoginUserViewModel
        {
            get
            {
                if (_LoginUserViewModel == null)
                {
                    _LoginUserViewModel = new CurrentLoginUserViewModel();
                }
                return _LoginUserViewModel;
            }
        }

        #endregion

        #region Close Concerns
        
        /// <summary>
        /// Selects each concern's activity before calling its save, so the activity is active while
        /// it saves. The original selection is restored in finally, even on an exception. A failed
        /// save does not stop the rest: with three concerns where the second returns false, the
        /// third still runs and the result is false. An empty list returns true.
        /// </summary>
        private bool PerformSaves(List<Pair<int, ActivityCloseConcern>> concerns)
        {
            var orignalIndex = SelectedActivityIndex;
            try
            {
                var fail = false;
                foreach (var t in concerns)
                {
                    SelectedActivityIndex = t.First;
                    var ccInstance = t.Second;
                    // Concerns without a save action are skipped. The lists built by
                    // PromptForDongleDetach and Save do not filter them out.
                    if (ccInstance.PerformSave != null) fail |= !ccInstance.PerformSave();
                }
                return !fail;
            }
            catch (Exception exception)
            {
                // Only Kaluza exceptions are reported and turned into a false result. Any other
                // exception propagates after the selection is restored.
                if (KaluzaException.GetKaluzaExceptionFromGenericException(exception) == null)
                    throw;
                KaluzaExceptionLogger.ReportException(exception);
                return false;
            }
            finally
            {
                SelectedActivityIndex = orignalIndex;
            }
        }

        private bool ProcessCloseConcerns(string caption, string exitButtonText, params int[] activityIndexes)
        {
            // Every concern contributes its prompt to the message, but only concerns that can save
            // are kept for the save option.
            var concernsMessages = new List<string>();
            var concernsWithSave = new List<Pair<int, ActivityCloseConcern>>();
            foreach (var activityIndex in activityIndexes)
            {
                foreach (var concern in Activities[activityIndex].CloseConcerns())
                {
                    concernsMessages.Add(concern.Prompt);
                    if (concern.PerformSave != null)
                        concernsWithSave.Add(new Pair<int, ActivityCloseConcern>(activityIndex, concern));
                }
            }
            // No concerns means the close proceeds without a dialog.
            if (concernsMessages.Count == 0)
                return true;

            const int idxYesIsDefault = 0;
            int idxNoIsDefault, idxCancelIsDefault;
            string[] buttons;
            // Exactly one saveable concern gives three buttons: exit (0), save (1) and cancel (2).
            // Otherwise only exit (0) and cancel (1) are shown, and idxNoIsDefault becomes
            // int.MaxValue so the save branch can never match. With two saveable concerns, for
            // example, the user can only proceed without saving or cancel.
            if (concernsWithSave.Count == 1)
            {
                idxNoIsDefault = 1; idxCancelIsDefault = 2;
                buttons = new[] { exitButtonText, concernsWithSave[0].Second.PerformSaveText ?? Kaluza.UI.Properties.Resources.Worklist_Confirm_Button_Save, Kaluza.UI.Properties.Resources.Common_Cancel };
            }
            else
            {
                idxNoIsDefault = int.MaxValue; idxCancelIsDefault = 1;
                buttons = new[] { exitButtonText, Kaluza.UI.Properties.Resources.Common_Cancel };
            }

            // The prompts are joined with newlines and trimmed, then the closing question is
            // appended on its own line.
            var message = string.Join("\n", concernsMessages.ToArray()).Trim() + "\n" + Kaluza.UI.Properties.Resources.Common_WhatWouldYouLikeToDo;
            int result;
            // When the test hook is set, it replaces the dialog and receives the same message,
            // caption, buttons and index.
            if (ProcessCloseConcernsTest == null)
                result = ThemedMessageBox.Show(Application.Current.MainWindow, false, null, message, caption, buttons, MessageBoxImage.Question, idxCancelIsDefault);
            else
                result = ProcessCloseConcernsTest(message, caption, buttons, idxCancelIsDefault);

            // True means the caller goes ahead. The exit choice proceeds without saving; the save
            // choice proceeds only if every save succeeds.
            if (result == idxYesIsDefault)
                return true;
            if (result == idxNoIsDefault)
                return PerformSaves(concernsWithSave);
            if (result == idxCancelIsDefault || result == -1)
                return false; //-1=user canceled, done by esc,space,etc.
            // Any other button index throws.
            throw new NotSupportedException();
        }

        public ProcessCloseConcernsTest ProcessCloseConcernsTest { get;set;}

        #endregion Close Concerns

        #region Window Closing

        protected override bool PromptBeforeClosing()
        {
            // All activities are checked at once, so the user sees one combined dialog for the
            // whole window.
            var allActivitiesIndexes = Enumerable.Range(0, Activities.Count).ToArray();
            return ProcessCloseConcerns(Kaluza.UI.Properties.Resources.Worklist_ConfirmExit_DialogTitle, Kaluza.UI.Properties.Resources.Common_Exit, allActivitiesIndexes);
        }

        private void OnQueryLicenseErrorOccured(object sender, SELRODEX.License.Licensing.LicenseErrorEventArgs e)
        {
            // Every license error is logged first. IsNlccKeyLoggedInFailed errors go to the login
            // view; all other errors go to PromptForDongleDetach.
            LicenseErrorLogger.Log(e);
            if (e.Exception.IsNlccKeyLoggedInFailed)
            {
                HandleNlccAccountDisconnected(e);
                return;
            }
            PromptForDongleDetach(sender, e);
        }

        private void HandleNlccAccountDisconnected(SELRODEX.License.Licensing.LicenseErrorEventArgs e)
        {
            try
            {
                // Here retry being true ends the loop. Unknown shows the login view again, while
                // Success and ExitApp stop it, and ExitApp also closes the window.
                var retry = false;
                while(!retry)
                {
                    // Save is handed to the view as its callback, so the view can trigger saving
                    // every activity's close concerns.
                    var loginUi = new NlccLoginView(e.Exception, Save){ShowInTaskbar = false, Owner = this};
                    loginUi.ShowDialog();
                    switch (loginUi.LoginViewResult)
                    {
                        case NlccLoginViewResult.Unknown:
                            retry = false;
                            break;
                        case NlccLoginViewResult.Success:
                            retry = true;
                            break;
                        case NlccLoginViewResult.ExitApp:
                            retry = true;
                            Close();
                            break;
                        default:
                            throw new NotImplementedException("The loginUi.LoginViewResult: " + loginUi.LoginViewResult + " is not implemented.");
                    }
                }
            }
            finally
            {
                // PerformClosePrompting is set back to true however the loop ends, including by
                // exception.
                PerformClosePrompting = true;
            }
        }

        private void PromptForDongleDetach(object sender, SELRODEX.License.Licensing.LicenseErrorEventArgs e)
        {
            // e.Retry stays false unless a branch below sets it.
            e.Retry = false;
            try
            {
                int promptResult;
                if (PromptForProtectionKeyDisconnectedTest == null)
                {
                    // The button order fixes the results: 0 retry, 1 save and exit, 2 exit. A
                    // result of -1 means the dialog was dismissed.
                    promptResult = ThemedMessageBox.Show(Application.Current.MainWindow, e.Exception.ToKaluaException(),
                                                         new[]
                                                         {
                                                             Kaluza.UI.Properties.Resources.Common_Retry,
                                                             Kaluza.UI.Properties.Resources.Main_SaveAndExitKaluza,
                                                             Kaluza.UI.Properties.Resources.Common_Exit,
                                                         });
                }
                else
                {
                    promptResult = PromptForProtectionKeyDisconnectedTest(e.Exception.ToKaluaException());
                }
                if (promptResult == 0) //yes=retry
                {
                    e.Retry = true;
                    return;
                }
                if (promptResult == 1) //no=save+close
                {
                    // Unlike ProcessCloseConcerns, every concern is collected here. PerformSaves
                    // skips those without a save action.
                    var concernsWithSave = new List<Pair<int, ActivityCloseConcern>>();
                    for (var i = 0; i < Activities.Count; i++)
                    {
                        foreach (var concern in Activities[i].CloseConcerns())
                        {
                            concernsWithSave.Add(new Pair<int, ActivityCloseConcern>(i, concern));
                        }
                    }
                    // The window closes only if all saves succeeded. Otherwise e.Retry is set to
                    // true.
                    if (PerformSaves(concernsWithSave))
                    {
                        Close();
                        e.Retry = false;
                        return;
                    }
                    e.Retry = true; //if the prior close-concerns were not bypassed, retry               
                    return;
                }
                if (promptResult == 2) //cancel=close
                {
                    Close();
                    e.Retry = false;
                    return;
                }
                if (promptResult == -1) //-1=user canceled, done by esc,space,etc.
                {
                    e.Retry = true; //if the prior close-concerns were not bypassed, retry               
                    return;
                }
                // Any other result throws, and the finally block still runs.
                throw new NotSupportedException( "The option is not implemented yet.");
            }
            finally
            {
                // PerformClosePrompting is set back to true on every exit path from this method.
                PerformClosePrompting = true;
            }
        }

        /// <summary>
        /// Saves every activity's concerns in one PerformSaves pass and returns its combined
        /// result.
        /// </summary>
        private bool Save()
        {
            var concernsWithSave = new List<Pair<int, ActivityCloseConcern>>();
            for (var i = 0; i < Activities.Count; i++)
            {
                foreach (var concern in Activities[i].CloseConcerns())
                {
                    concernsWithSave.Add(new Pair<int, ActivityCloseConcern>(i, concern));
                }
            }
            return PerformSaves(concernsWithSave);
        }

        
        /// <summary>
        /// When set, this replaces the retry, save-and-exit or exit dialog. It must return the same
        /// button indexes that dialog would.
        /// </summary>
        public Func<KaluzaException, Int32> PromptForProtectionKeyDisconnectedTest { get; set; }

        #endregion Window Closing
        
        #region Analysis Window Members

        /// <summary>
        /// Null when nothing is selected or when the selected activity's model is not an
        /// AnalysisModel.
        /// </summary>
        public AnalysisModel Model { get { return SelectedActivity != null ? SelectedActivity.Model as AnalysisModel : null; } }

        /// <summary>
        /// List order is tab order and the order SaveState writes. Dispose sets the field to null.
        /// </summary>
        private ObservableCollection<BaseActivity> _Activities = new ObservableCollection<BaseActivity>();
        public ObservableCollection<BaseActivity> Activities { get { return _Activities; } }

        /// <summary>
        /// Null for the initial index of -1 and for any index outside the list.
        /// </summary>
        public BaseActivity SelectedActivity { get { return SelectedActivityIndex < 0 || Activities == null || SelectedActivityIndex >= Activities.Count ? null : Activities[SelectedActivityIndex]; } }
        /// <summary>
        /// Stays -1 until the first activity is opened.
        /// </summary>
        private int _SelectedActivityIndex = -1;
        private int SelectedActivityIndex
        {
            get { return _SelectedActivityIndex; }
            set
            {
                if (_SelectedActivityIndex == value)
                    return;
                // These steps run while the index still points at the old activity. Model is read
                // through SelectedActivity, so the low-memory handler must be removed from the old
                // model before the index changes.
                if (SelectedActivity != null)
                    SelectedActivity.Deactivate(this);
                // The leaving activity's menu items no longer reach this window, where the next
                // activity's bindings would answer them.
                ClearCommandTargets(ApplicationMenu.Items);
                // Notifier and the low-memory subscription are reset together.
                // ModelLowMemoryResources relies on Notifier being set whenever the subscription
                // exists.
                Notifier = null;
                if (Model != null)
                    Model.LowMemoryResources -= ModelLowMemoryResources;

                _SelectedActivityIndex = value;
                // A null selection, such as -1 while the last activity closes, leaves the window
                // with no active activity.
                if (SelectedActivity == null)
                    return;
                SelectedActivity.Activate(this);
                // These names match the forwarding properties at the end of this region, so
                // bindings re-read them for the new activity.
                OnChanged("ApplicationMenuItems");
                OnChanged("MruDescription");
                OnChanged("MruMenuItems");
                OnChanged("MruCommand");
                OnChanged("QatMenuItems");
                AssignCommandTargets(ApplicationMenu.Items);
                AssignCommandTargets(QatMenu.Items);

                // Only activities whose model is an AnalysisModel get a notifier and low-memory
                // handling.
                if (Model == null)
                    return;
                Notifier = new ComputeEngineNotifier(Model, SelectedActivity.ComputeEngineNotifierProxy, ComputeEngineNotifierMode.Analysis);
                Model.LowMemoryResources += ModelLowMemoryResources;
                // PerformChange is deferred to the dispatcher and skipped if the window has closed
                // by then. SelectedActivity is read when the action runs. Kaluza exceptions go to
                // that activity's error handler; any other exception is rethrown.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (IsClosed)
                        return;
                    try
                    {
                        Model.PerformChange();
                    }
                    catch (Exception exception)
                    {
                        var kaluzaException = KaluzaException.GetKaluzaExceptionFromGenericException(exception);
                        if (kaluzaException == null)
                            throw;
                        SelectedActivity.HandleActivitySelectionError(kaluzaException);
                    }
                }));
            }
        }

        /// <summary>
        /// Recurses only into ButtonDropDown items. Items of any other type, and anything nested
        /// inside them, keep their command targets.
        /// </summary>
        private static void ClearCommandTargets(IEnumerable items)
        {
            foreach (var item in items.OfType<ButtonDropDown>())
            {
                item.CommandTarget = null;
                ClearCommandTargets(item.Items);
            }
        }

        /// <summary>
        /// Each property forwards to the selected activity and returns null (an empty string for
        /// MruDescription) when nothing is selected.
        /// </summary>
        public IEnumerable<object> ApplicationMenuItems { get { return SelectedActivity != null ? SelectedActivity.ApplicationMenuItems : null; } }
        public IList<String> MruMenuItems { get { return SelectedActivity != null ? SelectedActivity.MruMenuItems : null; } }
        public String MruDescription { get { return SelectedActivity != null ? SelectedActivity.MruManager.MruDescription : String.Empty; } }
        public IEnumerable<object> QatMenuItems { get { return SelectedActivity != null ? SelectedActivity.QatMenuItems : null; } }
        public ICommand MruCommand { get { return SelectedActivity != null ? SelectedActivity.MruCommand : null; } }
        #endregion Analysis Window Members

        #region Properties

        private static String ApplicationTitle { get { return Properties.Resources.Main_ApplicationTitle; } }
        protected override ApplicationMenu ApplicationMenu { get { return _ApplicationMenu; } }
        protected override Qat QatMenu { get { return _QatMenu; } }
        protected override Ribbon RibbonMain { get { return _RibbonMain; } }
        #endregion Properties

        #region Buttons

        private void OptionsClick(object sender, RoutedEventArgs e)
        {
            // Model may be null, for example when the selected activity has no AnalysisModel.
            OptionsViewWindow.LaunchOptionsDialog(Model);
        }
        
        private void ExitClick(object sender, RoutedEventArgs e)
        {
            // Closes the application's main window, which is not necessarily this instance.
            Application.Current.MainWindow.Close();
        }

        private void AboutClick(object sender, RoutedEventArgs e)
        {
            var box = new AboutBox { ShowNvidia = true, ApplicationName = Kaluza.Properties.Resources.Main_ApplicationName };
            box.ShowDialog();
        }

        #endregion Buttons

        #region Activity Management

        private void CloseActivityButtonClick(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the activity of its tab. If that activity is not in the
            // list, IndexOf returns -1 and CloseActivity throws.
            var activity = ((Button) sender).DataContext as BaseActivity;
            CloseActivity(Activities.IndexOf(activity));
        }

        public void CloseActivity(int toDeleteIndex)
        {
            // Rejects an out-of-range index, and rejects an activity that does not allow closing.
            if (0 > toDeleteIndex || toDeleteIndex >= Activities.Count)
                throw new InvalidOperationException();
            if (Activities[toDeleteIndex].AllowsActivityClose == false)
                throw new InvalidOperationException();
            
            // Pending text box edits are committed before the close concerns are gathered, so the
            // concerns include them.
            CommonCommands.CommitTextBoxChanges(this);

            if (ProcessCloseConcerns(Kaluza.UI.Properties.Resources.Common_CloseActivity_Title, Kaluza.UI.Properties.Resources.Common_CloseActivity, toDeleteIndex))
            {
                try
                {
                    _ActivityIsCloseing = true;

                    // When the selected activity is closing, the selection moves off it before
                    // removal: to the previous activity if it is last, otherwise to the next. With
                    // three activities and index 2 selected, the selection becomes 1.
                    if (toDeleteIndex == SelectedActivityIndex)
                    {
                        if (SelectedActivityIndex == Activities.Count - 1)
                            SelectedActivityIndex--;
                        else
                            SelectedActivityIndex++;
                    }

                    // State is saved before disposal, so the closed activity's settings are kept.
                    Activities[toDeleteIndex].SaveState();
                    Activities[toDeleteIndex].Dispose();
                    Activities.RemoveAt(toDeleteIndex);

                    // The backing field is written directly because the same activity stays
                    // selected and only its position shifts. For example, closing selected index 0
                    // first moves the selection to 1; after removal that activity sits at 0, with
                    // no Deactivate or Activate.
                    if (SelectedActivityIndex > toDeleteIndex)
                        _SelectedActivityIndex--;

                    SetQCLockSatusAction.ClearAuditTrailForDataSet();
                    UpdateTabDisplay();
                }
                finally
                {
                    _ActivityIsCloseing = false;
                }
            }
        }

        #endregion Activity Management

        #region Event Handlers

        private void ModelLowMemoryResources(object sender, LowMemoryResourcesEventArgs e)
        {
            // e.Retry takes the result of flushing the analyses that are not selected. Notifier is
            // set whenever this handler is attached.
            e.Retry = Notifier.FlushNonSelectedComputeEngineAnalyses();
        }

        private static void PlotError(object sender, RoutedEventArgs e)
        {
            var plot = sender as PlotControl;
            if (plot == null)
                return; 
            // Stops at the first low-memory code found in any message of any error. It then
            // flushes the non-selected analyses through the main window's notifier. If the
            // application is not a KaluzaApplication, nothing is flushed.
            foreach (var exception in plot.Errors)
                foreach (var message in exception.Messages)
                    if (IsLowMemoryError(message.ErrorCode))
                    {
                        var app = Application.Current as KaluzaApplication;
                        if (app != null)
                            app.Mainframe.Notifier.FlushNonSelectedComputeEngineAnalyses();
                        return;
                    }
        }

        private static bool IsLowMemoryError(int errorCode)
        {
            // Two codes count as low memory: the plot memory failure, and the compute engine's
            // memory allocation failure.
            return errorCode == PlotMessages.PlotMemoryFailure.ErrorCode || errorCode == ComputeEngineMessages.GetErrorCode(DeviceError.MemoryAllocationFailure);
        }

        #endregion Event Handlers

        #region Exception Helpers

        private void LogSelectedWorklistFiles(Exception ex, StringBuilder formattedLogMessage)
        {
            if (formattedLogMessage == null) throw new ArgumentNullException("formattedLogMessage");
            if (Model == null) return;

            // Index counts every worklist entry, selected or not. For example, for [unselected,
            // selected] the logged index is 1.
            int index = 0;
            foreach (var selectedFile in Model.Worklist)
            {
                if (selectedFile.IsSelected)
                {
                    if (selectedFile.ContainerType == ContainerType.None)
                    {
                        formattedLogMessage.Append(Environment.NewLine);
                        formattedLogMessage.AppendFormat(CultureInfo.CurrentCulture, "Worklist Entry={0}, Index={1}, Type={2}, Events={3}, Parameters={4}"
                             , selectedFile.DataSet.DisplayName, index, selectedFile.ContainerType.ToString(), selectedFile.DataSet.EventCount, selectedFile.DataSet.Columns.Count);
                    }
                    else
                    {
                        foreach (var item in selectedFile.Children)
                        {
                            formattedLogMessage.Append(Environment.NewLine);
                            formattedLogMessage.AppendFormat(CultureInfo.CurrentCulture, "Worklist Entry={0}, Index={1}, Type={2}, Events={3}, Parameters={4}"
                             , item.DataSet.DisplayName, index, selectedFile.ContainerType.ToString(), item.DataSet.EventCount, item.DataSet.Columns.Count);
                        }
                    }
                }
                ++index;
            }
        }

        private void LogSelectedActivity(Exception ex, StringBuilder formattedLogMessage)
        {
            if (formattedLogMessage == null) throw new ArgumentNullException("formattedLogMessage");
            if (Activities == null) return;

            formattedLogMessage.Append(Environment.NewLine);
            formattedLogMessage.AppendFormat(CultureInfo.CurrentCulture, "Open Activity Count={0}", Activities.Count);

            formattedLogMessage.Append(Environment.NewLine);
            formattedLogMessage.AppendFormat(CultureInfo.CurrentCulture, "Selected Activity={0}", SelectedActivity.DisplayName);
        }

        /// <summary>
        /// Adds output only for a ConfigurationErrorsException, and only while a Model is
        /// available. It dumps every value of both settings classes, then the exception's message,
        /// file, line and data entries.
        /// </summary>
        private void LogConfigErrors(Exception ex, StringBuilder formattedLogMessage)
        {
            if (formattedLogMessage == null) throw new ArgumentNullException("formattedLogMessage");
            if (Model == null) return;

            var configException = ex as System.Configuration.ConfigurationErrorsException;
            if (configException == null) return;

            foreach (System.Configuration.SettingsPropertyValue value in Properties.Settings.Default.PropertyValues)
            {
                formattedLogMessage.Append(Environment.NewLine);
                formattedLogMessage.AppendFormat(CultureInfo.CurrentCulture, "Name={0}, Value={1}, SerializedValue={2}, IsDirty={3}, UsingDefaultValue={4}"
                                , value.Name, value.PropertyValue, value.SerializedValue, value.IsDirty, value.UsingDefaultValue);
            }

            foreach (System.Configuration.SettingsPropertyValue value in Kaluza.UI.Properties.Settings.Default.PropertyValues)
            {
                formattedLogMessage.Append(Environment.NewLine);
                formattedLogMessage.AppendFormat(CultureInfo.CurrentCulture, "Name={0}, Value={1}, SerializedValue={2}, IsDirty={3}, UsingDefaultValue={4}"
                                , value.Name, value.PropertyValue, value.SerializedValue, value.IsDirty, value.UsingDefaultValue);
            }
            
            formattedLogMessage.Append(Environment.NewLine);
            formattedLogMessage.AppendFormat(CultureInfo.CurrentCulture, "BareMessage={0}", configException.BareMessage);

            formattedLogMessage.Append(Environment.NewLine);
            formattedLogMessage.AppendFormat(CultureInfo.CurrentCulture, "Filename={0}", configException.Filename);

            formattedLogMessage.Append(Environment.NewLine);
            formattedLogMessage.AppendFormat(CultureInfo.CurrentCulture, "Line={0}", configException.Line);

            if (configException.Data != null)
            {
                foreach (DictionaryEntry entry in configException.Data)
                {
                    formattedLogMessage.Append(Environment.NewLine);
                    formattedLogMessage.AppendFormat(CultureInfo.CurrentCulture, "Key={0}, Value={1}", entry.Key, entry.Value);
                }
            }
        }

        #endregion Exception Helpers

        #region Implement IDisposable
        /// <summary>
        /// Tells whether this object's Dispose() method has already been called.
        /// </summary>
        private bool disposed = false;
        
        /// <summary>
        /// Disposes object resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls skip cleanup. base.Dispose is still called
            // every time.
            if (disposed == false)
            {
                if (disposing == true)
                {
                    // Close the window without prompting.
                    // This should not be able to get cancelled.
                    if (IsClosed == false)
                    {
                        // With prompting turned off, Close does not ask about close concerns.
                        PerformClosePrompting = false;
                        Close();
                    }

                    // Clean up anything bound to this window.
                    for (int i = CommandBindings.Count - 1; i >= 0; i--)
                        CommandBindings.RemoveAt(i);
                    // Bindings are removed from the end, so each RemoveAt index stays valid as the
                    // collections shrink.
                    for (int i = InputBindings.Count - 1; i >= 0; i--)
                        InputBindings.RemoveAt(i);

                    // Dispose each open activity.
                    foreach (BaseActivity activity in Activities)
                        activity.Dispose();
                    // After this, Activities returns null. SelectedActivity and
                    // LogSelectedActivity both check for that case.
                    _Activities = null;
                }
                disposed = true;
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
