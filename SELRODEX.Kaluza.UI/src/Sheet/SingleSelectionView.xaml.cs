/*
 * Hosts the sheet tab control and ribbon, and passes state both ways between the user and the
 * AnalysisSheetManagerPresenter handed to the constructor. User edits such as sheet renames,
 * margin values, the master-page toggle and tab selection are sent to the presenter. The
 * presenter's state comes back through public setters for margins, page size, orientation,
 * grouping and button states. Loaded sets up the drag advisors and finds the template parts, and
 * SetContent cannot place a sheet view until that has happened. The shared _IsMetricPageSize flag
 * is set in SetPageSizeState and chooses millimetres or inches whenever margins cross between the
 * boxes and the model. Opening a tab's context menu rebuilds the compared-sheet reference maps
 * before the menu is configured.
 */
namespace SELRODEX.Kaluza.UI.Sheet
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Kaluza.UI.Sheet.Output;
    using System.Windows.Shapes;
    using System.Windows.Media;
    using System.Printing;
    using Kaluza.Model;
    using Kaluza.Core;
    using SELRODEX.Kaluza.UI.Common;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common.Resources;
    using SELRODEX.Kaluza.UI.Common.Actions;
    using System.Linq;
    using System.Globalization;
    using SELRODEX.Kaluza.UI.Properties;
    using DevComponents.WpfRibbon;
    using PageOrientation = SELRODEX.Kaluza.Model.PageOrientation;

    /// <summary>
    /// Interaction logic for SingleSelectionView.xaml
    /// </summary>
    public partial class SingleSelectionView : UserControl, IDisposable
    {
        #region SheetTool
        /// <summary>
        /// CurrentSheetToolProperty Dependency Property
        /// </summary>
        public static readonly DependencyProperty CurrentSheetToolProperty =
            DependencyProperty.Register(
                        "CurrentSheetTool",
                        typeof(SheetTool),
                        typeof(SingleSelectionView),
                        new UIPropertyMetadata(SheetTool.Selection));

        /// <summary>
        /// Gets or sets a value indicating the currently active sheet tool. A sheet tool
        /// describes how the mouse behaves when operating over a plot sheet.
        /// </summary>
        /// <value>
        /// The current sheet tool.
        /// </value>
        public SheetTool CurrentSheetTool
        {
            // Reads the dependency property, which yields SheetTool.Selection until a value is
            // set.
            get { return (SheetTool)GetValue(CurrentSheetToolProperty); }
            set { SetValue(CurrentSheetToolProperty, value); }
        }
        #endregion
        #region Fields

        /// <summary>
        /// Presenter received at construction; rename checks, margins, master-page editing and the
        /// current entry all go through it, and Loaded calls its Update.
        /// </summary>
        private AnalysisSheetManagerPresenter _SheetMgrPre;

        /// <summary>
        /// Both advisors are created on Loaded only when null, and are detached and nulled on
        /// Unloaded, so each load cycle gets fresh instances.
        /// </summary>
        private TabDragDropAdvisor _TabAdvisor;
        private RibbonButtonDragAdvisor _ButtonAdvisor;
        /// <summary>
        /// Created in the constructor, so ZoomControl is usable before Loaded; it is placed into
        /// the tab control template's border during Loaded.
        /// </summary>
        private RegularSheetTabControls _SheetTabControls;
        /// <summary>
        /// Found in the tab control template on Loaded and cleared on Unloaded; while it is null,
        /// SetContent returns false and changes nothing.
        /// </summary>
        private ContentPresenter _SheetContentPresenter;
        /// <summary>
        /// The assistive and tool views are built once and reused each time SetContent or the
        /// ribbon shows them.
        /// </summary>
        private NoSheetsAssistiveView _NoSheetViewInstance;
        private LockQCAssistiveView _LockQCAssistiveView;
        private AssignmentView _AssignmentView;
        private BooleanGateView _BooleanGateView;
        private AddAllPlotsView _AddAllPlotsView;

        /// <summary>
        /// True when margins are shown in millimetres; SetPageSizeState sets it, and both margin
        /// conversion paths read it.
        /// </summary>
        private bool _IsMetricPageSize;

        /// <summary>
        /// Maps a sheet ID to the IDs of compared sheets that use it as their left or right side;
        /// rebuilt from scratch by UpdateReferencedSheetIds.
        /// </summary>
        private readonly Dictionary<int, List<int>> ReferencedSheetIds = new Dictionary<int, List<int>>();
        /// <summary>
        /// Maps each ReportSheet ID to its name, rebuilt together with ReferencedSheetIds and read
        /// when labelling the compare menu item.
        /// </summary>
        Dictionary<int, string> ReportSheetNames = new Dictionary<int, string>();
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager">The <see cref="AnalysisSheetManagerPresenter"/> object.</param>
        public SingleSelectionView(AnalysisSheetManagerPresenter manager)
        {
            // The child views are created before InitializeComponent so they exist when the named
            // content hosts are filled in below.
            _SheetMgrPre = manager;
            _SheetTabControls = new RegularSheetTabControls();
            _NoSheetViewInstance = new NoSheetsAssistiveView();
            _LockQCAssistiveView = new LockQCAssistiveView();
            _BooleanGateView = new BooleanGateView();
            _AssignmentView = new AssignmentView();
            _AddAllPlotsView = new AddAllPlotsView();

            // Must run before the named elements _BooleanGateRC, _AddAllPlotsRC and
            // _PageSizeDropDown are used on the following lines.
            InitializeComponent();
            _BooleanGateRC.Content = _BooleanGateView;
            _AddAllPlotsRC.Content = _AddAllPlotsView;
            // Starts with a fresh instance, so the context menu can read LeftSheetId even before
            // any comparison is set up.
            SheetComparedInfo = new SheetComparedInformation();
            // Fills the page size drop-down at construction with
            // BasePrintConstituent.ReportPageSizes; the checked item is set later by
            // SetPageSizeState.
            PopulatePageSizeDropDown(BasePrintConstituent.ReportPageSizes);

            // Unhooked in Dispose(true); the handler keeps the QC overlays as wide as the tab
            // border.
            this.SizeChanged += SingleSelectionViewSizeChanged;
        }

        /// <summary>
        /// Shows the plugin tab only while its panel holds at least one child; visibility is
        /// recomputed only when this method is called.
        /// </summary>
        public void UpdatePluginPanelVisibility()
        {
            if (PluginRibbonBarPanel.Children.Count > 0)
            {
                PluginRibbonTab.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                PluginRibbonTab.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Destructor
        /// </summary>
        ~SingleSelectionView()
        {
            // Dispose(false) releases nothing, because all cleanup in Dispose(bool) is under the
            // disposing branch.
            Dispose(false);
        }

        /// <summary>
        /// Gets the zoom control.
        /// </summary>
        /// <value>
        /// The zoom control.
        /// </value>
        public ZoomControl ZoomControl
        {
            // Delegates to the tab controls instance created in the constructor, so this never
            // returns through a null _SheetTabControls.
            get { return _SheetTabControls.ZoomControl; }
        }

        public Button MasterPageNotification
        {
            get { return _MasterPageNotification; }
        }

        /// <summary>
        /// Gets the plugin ribbon board bar panel
        /// </summary>
        public RibbonBarPanel GetPluginRibbonBarPanel()
        {
            return this.PluginRibbonBarPanel;
        }

        /// <summary>
        /// Handles the Loaded event of the this control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void SingleSelectionViewLoaded(object sender, RoutedEventArgs e)
        {
            // Bindings in the XAML resolve against this control itself.
            DataContext = this;

            // The null checks keep a repeated Loaded from creating a second advisor; after
            // Unloaded the fields are null, so new ones are built.
            if (_TabAdvisor == null)
            {
                _TabAdvisor = new TabDragDropAdvisor(_SheetMgrPre, this);
            }

            if (_ButtonAdvisor == null)
            {
                _ButtonAdvisor = new RibbonButtonDragAdvisor(SheetRibbon);
            }

            // Template parts are found by name; if the border is absent, the tab controls are not
            // placed and no error is raised.
            Border controlContainer =
                SheetTabControl.Template.FindName(
                    "SheetTabControlsBorder", SheetTabControl) as Border;
            if (controlContainer != null)
            {
                controlContainer.Child = _SheetTabControls;
            }

            // If the template has no SheetHolder, this stays null and SetContent will return
            // false.
            _SheetContentPresenter =
                SheetTabControl.Template.FindName(
                    "SheetHolder", SheetTabControl) as ContentPresenter;

            // Runs after the content presenter is found, so any SetContent call it leads to can
            // place content.
            _SheetMgrPre.Update();
        }
        /// <summary>
        /// Handles the Unloaded event of the this control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void SingleSelectionViewUnloaded(object sender, RoutedEventArgs e)
        {
            // Reverses Loaded: each advisor is detached and dropped so it no longer acts on this
            // control.
            if (_TabAdvisor != null)
            {
                _TabAdvisor.Detach();
                _TabAdvisor = null;
            }

            if (_ButtonAdvisor != null)
            {
                _ButtonAdvisor.Detach();
                _ButtonAdvisor = null;
            }

            // Until the next Loaded, SetContent returns false.
            _SheetContentPresenter = null;
        }
        /// <summary>
        /// This handler manages when to end renaming for a sheet.
        /// </summary>
        private void RenameBoxLostKeyFocus(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Ends the rename only when focus has truly left the holder, the rename TextBox exists
            // and its own context menu is closed, so using that menu keeps editing alive.
            UIElement holder = (UIElement)sender;
            if (holder.IsKeyboardFocusWithin)
                return;

            TextBox renameBox = VisualTreeUtilities.FindVisualChild<TextBox>(holder);
            if (renameBox == null)
                return;

            if (renameBox.ContextMenu.IsOpen)
                return;

            // The argument true commits the typed name.
            if (SheetCommands.EndRenameSheetCommand.CanExecute(true, renameBox))
                SheetCommands.EndRenameSheetCommand.Execute(true, renameBox);
        }
        /// <summary>
        /// Handles the renaming of a sheet in response to the enter or escape keys being pressed.
        /// </summary>
        private void RenameBoxKeyUp(object sender, KeyEventArgs e)
        {
            // The key event may come from an inner element of the TextBox, so the search walks up
            // from the original source.
            TextBox renameBox = VisualTreeUtilities.FindVisualParent<TextBox>(
                e.OriginalSource as DependencyObject);

            if (renameBox == null)
                return;

            // A rename box that is not hit-test visible is ignored.
            if (!renameBox.IsHitTestVisible)
                return;

            // Validation runs on every key, before the Return/Escape check, so the error style
            // follows typing; the box's Tag holds the name passed to the duplicate check.
            string newName = renameBox.Text.Trim();
            Exception exception = Sheet.IsValidName(newName);
            bool duplicate = _SheetMgrPre.IsDuplicateSheetName(renameBox.Tag as string, newName);

            // Clearing the local Style returns the box to its default look; any validation
            // exception or duplicate name applies txtErrorStyle instead.
            if (exception == null && duplicate == false)
            {
                renameBox.SetValue(FrameworkElement.StyleProperty, DependencyProperty.UnsetValue);
            }
            else
            {
                /* Update the text box with the error style. */
                renameBox.SetValue(
                    FrameworkElement.StyleProperty,
                    AllStyles.FindGlobalResource<Style>("txtErrorStyle"));
            }

            if (e.Key != Key.Return && e.Key != Key.Escape)
                return;

            // Return commits and Escape cancels; any other key has already returned above. For
            // example, Escape passes false, so the typed name is discarded.
            bool accepting = e.Key == Key.Return;
            if (SheetCommands.EndRenameSheetCommand.CanExecute(accepting, renameBox))
                SheetCommands.EndRenameSheetCommand.Execute(accepting, renameBox);
        }
        /// <summary>
        /// Shapes the tab's context menu for its sheet type: compared sheets show only rename and
        /// delete with compare-specific headers, while other sheets show the compare submenu only
        /// for report sheets and hide print items for QC plot sheets.
        /// </summary>
        private void InitializeContextMenuComparedOption(TabItem tabItem)
        {
            SheetWrapper sheetWrap = tabItem.DataContext as SheetWrapper;
            if (sheetWrap == null)
                return;
            // The menu is read from the ContentSite part; the foreach loops cast every item to
            // MenuItem, so the menu must hold only MenuItems.
            ContentPresenter ctrlContent = (ContentPresenter)tabItem.Template.FindName("ContentSite", tabItem);
            ItemCollection punchList = ctrlContent.ContextMenu.Items;
            if (sheetWrap.Sheet is ComparedSheet)
            {
                foreach (MenuItem tagItem in punchList)
                {
                    if (tagItem.Name.Equals("RenameSheet"))
                    {
                        tagItem.Visibility = Visibility.Visible;
                        tagItem.Header = string.Format(CultureInfo.CurrentCulture, Kaluza.UI.Properties.Resources.Sheet_RenameCompare);
                    }
                    else if (tagItem.Name.Equals("DeleteSheet"))
                    {
                        tagItem.Visibility = Visibility.Visible;
                        tagItem.Header = string.Format(CultureInfo.CurrentCulture, Kaluza.UI.Properties.Resources.Sheet_DeleteCompare);
                    }
                    else
                    {
                        tagItem.Visibility = Visibility.Collapsed;

                    }
                }
            }
            else
            {
                // Only report sheets can start a comparison, so the ComparedOptions submenu is
                // collapsed for every other sheet type.
                Visibility comparedOptionVis = (sheetWrap.Sheet) is ReportSheet ? Visibility.Visible : Visibility.Collapsed;
                foreach (MenuItem topItem in punchList)
                {
                    if (sheetWrap.Sheet.IsQCPlotSheet && topItem.Name.StartsWith("PrintSheet"))
                    {
                        topItem.Visibility = Visibility.Collapsed;
                    }
                    if (topItem.Name.Equals("ComparedOptions"))
                    {
                        topItem.Visibility = comparedOptionVis;
                        if (comparedOptionVis == Visibility.Visible)
                        {
                            foreach (MenuItem tagItem in topItem.Items)
                            {
                                if (tagItem.Name.Equals("CompareAction"))
                                {
                                    // The name comes from ReportSheetNames, so the left sheet must
                                    // be a current ReportSheet. For example, LeftSheetId 7 naming
                                    // report "Summary" gives the header text followed by
                                    // 'Summary'; an unknown ID gives the plain header.
                                    string sheetName = GetReportSheetNameById(SheetComparedInfo.LeftSheetId);
                                    if (!string.IsNullOrEmpty(sheetName))
                                        tagItem.Header = string.Format(CultureInfo.CurrentCulture, Kaluza.UI.Properties.Resources.Sheet_CompareWithSheet + " '{0}'", sheetName);
                                    else
                                        tagItem.Header = string.Format(CultureInfo.CurrentCulture, Kaluza.UI.Properties.Resources.Sheet_CompareWithSheet);
                                    // Only the first CompareAction item is relabelled.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds both maps from the presenter's current sheet collection: compared sheets record
        /// their left and right IDs, and report sheets record their names, keeping the first name
        /// if an ID repeats.
        /// </summary>
        private void UpdateReferencedSheetIds()
        {
            ReferencedSheetIds.Clear();
            ReportSheetNames.Clear();
            UpdateableCollection<Sheet, SheetWrapper> worklistSheetCollection = _SheetMgrPre.SheetCollection;
            ComparedSheet comparedSheet;
            foreach (SheetWrapper sheetWrapper in worklistSheetCollection)
            {
                comparedSheet = sheetWrapper.Sheet as ComparedSheet;
                if (comparedSheet != null)
                {
                    // If left and right are the same ID, the duplicate check in
                    // AddReferencedSheetIds keeps a single entry for this compared sheet.
                    AddReferencedSheetIds(comparedSheet.LeftSheetId, comparedSheet.ID);
                    AddReferencedSheetIds(comparedSheet.RightSheetId, comparedSheet.ID);
                }
                else if (sheetWrapper.Sheet is ReportSheet)
                {
                    if (!ReportSheetNames.ContainsKey(sheetWrapper.Sheet.ID))
                        ReportSheetNames.Add(sheetWrapper.Sheet.ID, sheetWrapper.Sheet.Name);
                }
            }
        }
        private string GetReportSheetNameById(int sheetId)
        {
            if (ReportSheetNames.ContainsKey(sheetId))
            {
                return ReportSheetNames[sheetId];
            }
            return string.Empty;
        }
        /// <summary>
        /// Creates the list on the first reference and otherwise appends without duplicates.
        /// Compared sheets 10 (left 3, right 4) and 11 (left 3, right 5) give 3→[10,11], 4→[10],
        /// 5→[11].
        /// </summary>
        private void AddReferencedSheetIds(int sheetId, int comparedSheetId)
        {
            List<int> comparedSheetIds = null;
            if (!ReferencedSheetIds.ContainsKey(sheetId))
            {
                comparedSheetIds = new List<int>();
                comparedSheetIds.Add(comparedSheetId);
                ReferencedSheetIds.Add(sheetId, comparedSheetIds);
            }
            else
            {
                comparedSheetIds = ReferencedSheetIds[sheetId];
                if (comparedSheetIds.FindIndex(t => t == comparedSheetId) == -1)
                {
                    comparedSheetIds.Add(comparedSheetId);
                }
            }
        }
        /// <summary>
        /// Answers from the maps as last rebuilt, which happens when a tab context menu opens; this
        /// method does not rebuild them.
        /// </summary>
        public bool IsReferncedSheet(int sheetId)
        {
            if (ReferencedSheetIds.ContainsKey(sheetId))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the stored list itself, so changes by the caller alter the map; returns null for
        /// a sheet no compared sheet uses.
        /// </summary>
        public List<int> GetComparedSheetIds(int referedSheetId)
        {
            if (ReferencedSheetIds.ContainsKey(referedSheetId))
            {
                return ReferencedSheetIds[referedSheetId];
            }
            return null;
        }
        /// <summary>
        /// The maps are rebuilt first so menu headers use current sheet names, then the menu is
        /// configured, then the right-clicked tab is selected if it is not already.
        /// </summary>
        private void TabContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            UpdateReferencedSheetIds();
            TabItem ctrl = (TabItem)sender;
            InitializeContextMenuComparedOption(ctrl);
            if (ctrl.IsSelected)
                return;
            SheetWrapper sheetWrapper = (SheetWrapper)SheetTabControl.ItemContainerGenerator.ItemFromContainer(ctrl);
            SheetTabControl.SelectedItem = sheetWrapper;
        }
        private void TabItemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click or more starts a rename; single clicks fall through to normal
            // tab handling.
            if (e.ClickCount < 2)
                return;

            /* Pull out the sheet wrapper from the sender. */
            TabItem ctrl = (TabItem)sender;
            SheetWrapper sheetWrapper = (SheetWrapper)SheetTabControl.ItemContainerGenerator.ItemFromContainer(ctrl);
            // QC template plot sheets cannot be renamed; the double-click is marked handled and
            // ends here.
            if (sheetWrapper.Sheet.IsQCTemplatePlotSheet)
            {
                e.Handled = true;
                return;
            }
                
            if (SheetCommands.BeginRenameSheetCommand.CanExecute(null, ctrl))
            {
                SheetCommands.BeginRenameSheetCommand.Execute(null, ctrl);
                e.Handled = true;
            }
        }
        /// <summary>
        /// For QC template plot sheets the right-button release is marked handled, stopping its
        /// further routing for these tabs.
        /// </summary>
        private void TabItemMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            /* Pull out the sheet wrapper from the sender. */
            TabItem ctrl = (TabItem)sender;
            SheetWrapper sheetWrapper = (SheetWrapper)SheetTabControl.ItemContainerGenerator.ItemFromContainer(ctrl);
            if (sheetWrapper.Sheet.IsQCTemplatePlotSheet)
            {
                e.Handled = true;
                return;
            }                
        }
        /// <summary>
        /// Any one box change pushes all four margins. In metric mode the values are converted from
        /// millimetres, so the model always gets inches; for example 25.4 mm becomes 1 inch.
        /// </summary>
        private void MarginBoxValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            double l, t, r, b;
            l = _LeftMarginBox.ForceValue;
            t = _TopMarginBox.ForceValue;
            r = _RightMarginBox.ForceValue;
            b = _BottomMarginBox.ForceValue;
            if (_IsMetricPageSize)
            {
                l = UnitConverter.MillimetersToInches(l);
                t = UnitConverter.MillimetersToInches(t);
                r = UnitConverter.MillimetersToInches(r);
                b = UnitConverter.MillimetersToInches(b);
            }

            _SheetMgrPre.SetMarginsInModel(l, t, r, b);
        }
        private void ToggleMasterPageClick(object sender, RoutedEventArgs e)
        {
            // Flips the presenter's master-page flag; SetEditMasterPageButtonState updates the
            // toggle and notification.
            _SheetMgrPre.EditingMasterPage = !_SheetMgrPre.EditingMasterPage;
        }
        /// <summary>
        /// Sets the content displayed in the content area for this view.
        /// </summary>
        /// <param name="presenter"></param>
        /// <returns></returns>
        public bool SetContent(SheetBasePresenter presenter)
        {
            // Returns false before Loaded or after Unloaded. A null presenter shows the assignment
            // view or the no-sheets view. A QC template sheet checks the first selected child
            // entry's QC lock. Any other presenter simply shows its view.
            if (_SheetContentPresenter == null)
                return false;

            if (presenter == null)
            {
                if (AssignmentPresenter.ShouldDisplayAssignmentView(_SheetMgrPre.CurrentEntry))
                {
                    _SheetContentPresenter.Content = _AssignmentView;
                }
                else
                {
                    _SheetContentPresenter.Content = _NoSheetViewInstance;
                }
            } 
            else if (presenter.Sheet.IsQCTemplatePlotSheet)
            {
                // Requires at least one selected worklist entry; First throws
                // InvalidOperationException otherwise. Only the first selected child of that entry
                // is examined.
                WorklistEntry currentEntry = presenter.Model.Worklist.SelectedEntries.First();
                bool readyOnlyFlage = false;
                foreach (WorklistEntry worklist in currentEntry.Children)
                {
                    if (worklist.IsSelected)
                    {
                        if (worklist.DataSet.IsQCLocked)
                        {
                            // A locked data set makes the sheet read-only, hides the QC report and
                            // common tool groups and the plugin tab, and switches the tab controls
                            // to QC report mode.
                            presenter.Sheet.IsQCReadOnlyPlotSheet = true;
                            this.QCReportToolsGroup.TabsVisibility = Visibility.Collapsed;
                            this.CommonToolsGroup.TabsVisibility = Visibility.Collapsed;
                            this.PluginRibbonTab.Visibility = Visibility.Collapsed;
                            // Selects the ribbon item at index 6, so the ribbon must hold at least
                            // seven items here.
                            this.SheetRibbon.SelectedValue = this.SheetRibbon.Items[6];
                            SetQCReportTabControl();
                        }
                        else
                        {
                            presenter.Sheet.IsQCReadOnlyPlotSheet = false;
                        }
                        
                        _SheetContentPresenter.Content = presenter.View;
                        readyOnlyFlage = true;
                        break;
                    }
                }
                // With no selected child, the view is shown and IsQCReadOnlyPlotSheet is left as
                // it was.
                if (!readyOnlyFlage)
                {
                    _SheetContentPresenter.Content = presenter.View;
                }                
            }
            else
            {
                _SheetContentPresenter.Content = presenter.View;
            }
            return true;
        }
        /// <summary>
        /// Takes margins in inches. In metric mode they become millimetres with Change set to 1,
        /// otherwise they stay inches with Change 0.1; 1 inch shows as 25.4. SetPageSizeState
        /// should run first so _IsMetricPageSize matches the page.
        /// </summary>
        public void SetMarginBoxValues(double left, double top, double right, double bottom)
        {
            /* Here is where we transform the values. */
            if (_IsMetricPageSize)
            {
                left = UnitConverter.InchesToMillimeters(left);
                top = UnitConverter.InchesToMillimeters(top);
                right = UnitConverter.InchesToMillimeters(right);
                bottom = UnitConverter.InchesToMillimeters(bottom);
                _LeftMarginBox.Change = 1;
                _TopMarginBox.Change = 1;
                _RightMarginBox.Change = 1;
                _BottomMarginBox.Change = 1;
            }
            else
            {
                _LeftMarginBox.Change = 0.1;
                _TopMarginBox.Change = 0.1;
                _RightMarginBox.Change = 0.1;
                _BottomMarginBox.Change = 0.1;
            }
            _LeftMarginBox.Value = left;
            _TopMarginBox.Value = top;
            _RightMarginBox.Value = right;
            _BottomMarginBox.Value = bottom;
        }
        /// <summary>
        /// A null mode unchecks both buttons; otherwise exactly the matching button is checked.
        /// </summary>
        public void SetGroupingModeState(GroupingMode? mode)
        {
            _GroupingModeFreeform.IsChecked = mode.HasValue && mode.Value == GroupingMode.Freeform;
            _GroupingModeDataSet.IsChecked = mode.HasValue && mode.Value == GroupingMode.DataSets;
        }

        /// <summary>
        /// All seven align and size buttons are enabled or disabled together.
        /// </summary>
        public void UpdateAlignButtonStatus(bool bEnabled)
        {
            _AlignLeft.IsEnabled = bEnabled;
            _AlignTop.IsEnabled = bEnabled;
            _AlignBottom.IsEnabled = bEnabled;
            _AlignRight.IsEnabled = bEnabled;
            _SameSize.IsEnabled = bEnabled;
            _SameHeight.IsEnabled = bEnabled;
            _SameWidth.IsEnabled = bEnabled;
        }
        /// <summary>
        /// As with grouping mode, null clears both toggles and a value checks only the matching
        /// one.
        /// </summary>
        public void SetPageOrientationState(PageOrientation? orientation)
        {
            _LandscapeToggle.IsChecked = orientation.HasValue
                && orientation.Value == PageOrientation.Landscape;

            _PortraitToggle.IsChecked = orientation.HasValue
                && orientation.Value == PageOrientation.Portrait;
        }
        public ContextGroup ReportToolsGroup
        {
            get { return this._ReportToolsGroup; }
        }
        public ContextGroup QCReportToolsGroup
        {
            get { return this._QCReportToolsGroup; }
        }
        public ContextGroup CommonToolsGroup
        {
            get { return this._CommonToolsGroup; }
        }
        public RibbonBar CompositeGroupingButtons
        {
            get { return this.GroupingOptions; }
        }
        /// <summary>
        /// Passes straight through to the compensation sliders button's IsChecked.
        /// </summary>
        public bool IsCompensationSlidersButtonChecked
        {
            get { return _CompensationSlidersButton.IsChecked; }
            set { _CompensationSlidersButton.IsChecked = value; }
        }
        /// <summary>
        /// Each size becomes a button that runs SetPageSizeCommand with the PageMediaSize as its
        /// parameter. The label shows the converted width and height and is wrapped with the size
        /// name's description when one exists. Width and Height must have values, since .Value is
        /// read directly.
        /// </summary>
        private void CreateSizeButtons(IEnumerable<PageMediaSize> sizes, string format, Func<double, double> converter)
        {
            foreach (PageMediaSize size in sizes)
            {
                ButtonDropDown button = new ButtonDropDown();
                button.Command = SheetCommands.SetPageSizeCommand;
                button.CommandParameter = size;
                string text = string.Format(CultureInfo.CurrentCulture, format, converter(size.Width.Value), converter(size.Height.Value));
                if (size.PageMediaSizeName.HasValue)
                {
                    string description = size.PageMediaSizeName.Value.Description();
                    if (!string.IsNullOrEmpty(description))
                    {
                        text = string.Format(CultureInfo.CurrentCulture, Kaluza.UI.Properties.Resources.Sheet_Format_PageSizeWithDescription, description, text);
                    }
                }
                button.Header = text;
                button.HorizontalContentAlignment = HorizontalAlignment.Left;
                _PageSizeDropDown.Items.Add(button);
            }
        }
        /// <summary>
        /// Clears the drop-down and splits sizes into metric and other groups. Unnamed sizes follow
        /// the current region; named sizes count as metric only when IsMetric() is true. The
        /// region's group is listed first, then a separator, then the other group.
        /// </summary>
        public void PopulatePageSizeDropDown(IEnumerable<PageMediaSize> sizes)
        {
            _PageSizeDropDown.Items.Clear();
            var metrics = new List<PageMediaSize>();
            var others = new List<PageMediaSize>();
            foreach (PageMediaSize size in sizes)
            {
                if (!size.PageMediaSizeName.HasValue)
                {
                    if (RegionInfo.CurrentRegion.IsMetric)
                        metrics.Add(size);
                    else
                        others.Add(size);
                }
                /* PageMediaSize may provide us with the information we need, so should that be the case we will use it. */
                else if (size.PageMediaSizeName.Value.IsMetric() == true)
                {
                    metrics.Add(size);
                }
                else
                {
                    others.Add(size);
                }
            }
            if (RegionInfo.CurrentRegion.IsMetric)
            {
                CreateSizeButtons(metrics, Kaluza.UI.Properties.Resources.Sheet_Format_PageSizeInMillimeters, UnitConverter.UnitsToMillimeters);
            }
            else CreateSizeButtons(others, Kaluza.UI.Properties.Resources.Sheet_Format_PageSizeInInches, UnitConverter.UnitsToInches);
            {
                // The braces form a standalone block that runs after either branch above, so the
                // separator and the second group are always added.
                Rectangle separator = new Rectangle();
                separator.Height = 1;
                separator.Margin = new Thickness(5, 2, 5, 2);
                separator.Fill = AllStyles.FindGlobalResource<Brush>(SystemColors.ControlDarkBrushKey);
                _PageSizeDropDown.Items.Add(separator);
                if (!RegionInfo.CurrentRegion.IsMetric)
                    CreateSizeButtons(metrics, Kaluza.UI.Properties.Resources.Sheet_Format_PageSizeInMillimeters, UnitConverter.UnitsToMillimeters);
                else
                    CreateSizeButtons(others, Kaluza.UI.Properties.Resources.Sheet_Format_PageSizeInInches, UnitConverter.UnitsToInches);
            }
        }
        /// <summary>
        /// For landscape, width and height are swapped before comparing against each button's size.
        /// The metric flag starts from the region and is overridden by a checked named size whose
        /// IsMetric() has a value; if several buttons match, the last such one wins.
        /// </summary>
        public void SetPageSizeState(SizeM currentSize, PageOrientation orientation)
        {
            double width = (orientation == PageOrientation.Landscape) ? UnitConverter.InchesToUnits(currentSize.Height) : UnitConverter.InchesToUnits(currentSize.Width),
                height = (orientation == PageOrientation.Landscape) ? UnitConverter.InchesToUnits(currentSize.Width) : UnitConverter.InchesToUnits(currentSize.Height);
            _IsMetricPageSize = RegionInfo.CurrentRegion.IsMetric;
            foreach (object child in _PageSizeDropDown.Items)
            {
                // Separators and other non-button items fail the cast and are skipped.
                ButtonDropDown item = child as ButtonDropDown;
                if (item != null)
                {
                    PageMediaSize size = (PageMediaSize)item.CommandParameter;
                    item.IsChecked = DoubleUtilities.AreClose(size.Width.Value, width)
                      && DoubleUtilities.AreClose(size.Height.Value, height);
                    if (item.IsChecked && size.PageMediaSizeName.HasValue)
                    {
                        bool? metric = ((PageMediaSize)item.CommandParameter).PageMediaSizeName.Value.IsMetric();
                        if (metric.HasValue) {
                            _IsMetricPageSize = metric.Value;
                        }
                    }
                }
            }
        }
        public void SetShowGridButtonState(bool state)
        {
            _ShowHideGridButton.IsChecked = state;
        }
        /// <summary>
        /// The notification button is visible only while the master page is being edited, in step
        /// with the toggle.
        /// </summary>
        public void SetEditMasterPageButtonState(bool state)
        {
            MasterPageNotification.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
            _ToggleMasterPage.IsChecked = state;
        }

        /// <summary>
        /// Gets SheetTabControl object.
        /// </summary>
        public TabControl SheetTabControl
        {
            get { return _SheetTabControl; }
        }

        /// <summary>
        /// Gets the SheetRibbon object.
        /// </summary>
        public Ribbon SheetRibbon
        {
            get { return _SheetRibbon; }
        }

        /// <summary>
        /// BooleanGateView object.
        /// </summary>
        public BooleanGateView BooleanGateView
        {
            get { return _BooleanGateView; }
        }

        /// <summary>
        /// AssignmentView object.
        /// </summary>
        public AssignmentView AssignmentView
        {
            get { return _AssignmentView; }
        }

        /// <summary>
        /// AddAllPlotsView object
        /// </summary>
        public AddAllPlotsView AddAllPlotsView
        {
            get { return _AddAllPlotsView; }
        }

        /// <summary>
        /// Gets or sets SheetComparedInfo object.
        /// </summary>
        public SheetComparedInformation SheetComparedInfo { get; set; }

        #region IDisposable Members
        /// <summary>
        /// Dispose all the resources managed this control.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposes the three child views built in the constructor and unhooks SizeChanged; the
            // finalizer path passes false and skips all of this.
            if (disposing)
            {
                _BooleanGateView.Dispose();
                _AssignmentView.Dispose();
                _AddAllPlotsView.Dispose();
                this.SizeChanged -= SingleSelectionViewSizeChanged;
            }
        }
        /// <summary>
        /// Dispose function called by parent control.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Cleanup is complete, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// The handler of TabControl SelectionChanged event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSheetTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Scrolls the selected tab header into view; if its container has not been generated
            // yet, nothing happens.
            if (_SheetTabControl.SelectedItem != null)
            {
                TabItem selTabItem = _SheetTabControl.ItemContainerGenerator.ContainerFromIndex(_SheetTabControl.SelectedIndex) as TabItem;
                if (selTabItem != null)
                {
                    selTabItem.BringIntoView();
                }
            }            
        }

        /// <summary>
        /// The popup is opened before the view is asked to bring the selection into view.
        /// </summary>
        internal void OpenBooleanGateEditor(GateSelection selection)
        {
            BooleanButton.IsPopupOpen = true;
            this.BooleanGateView.BringIntoView(selection);
        }

        /// <summary>
        /// Delegates to the tab controls created in the constructor; SetContent also calls this for
        /// QC-locked sheets.
        /// </summary>
        public void SetQCReportTabControl()
        {
            _SheetTabControls.SetQCReportTabControl();
        }

        /// <summary>
        /// Keeps both QC overlays exactly as wide as TabBorder after every size change of this
        /// control.
        /// </summary>
        private void SingleSelectionViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.QCReadOnly.Width = this.TabBorder.ActualWidth;
            this.QCTemplate.Width = this.TabBorder.ActualWidth;
        }
    }
}
