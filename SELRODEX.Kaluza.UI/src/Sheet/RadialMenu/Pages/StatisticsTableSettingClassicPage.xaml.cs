/*
 * Radial-menu page that edits which statistics a selected sheet item shows, working from the first
 * item of the selection. Update copies the item's population flags into the checkboxes and clones
 * its parameter statistics into ViewParameterStatistics. Checkbox handlers and parameter-menu
 * clicks change that copy or the checkboxes, then CommitAction sends everything to the model in
 * one SetStatisticsAction. The parameter menu is rebuilt each time it opens, for the statistic
 * chosen in StatisticComboBox. While Update runs, the _Updating flag stops the checkbox handlers
 * from committing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;
using Microsoft.VisualBasic;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using SELRODEX.MicroMvvm;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public partial class StatisticsTableSettingClassicPage : UserControl, IRadialPage, IDelayUpdate
    {
        /// <summary>
        /// Set only by Update. Everything below reads SheetItems[0], so it expects at least one
        /// selected item.
        /// </summary>
        private SelectionState CurrentState;

        /// <summary>
        /// One context menu, reused for every Display call. Its items are cleared and rebuilt by
        /// InitParameterList each time it opens.
        /// </summary>
        SELRODEX.Kaluza.UI.Common.Controls.EnhancedContextMenu Menu;

        /// <summary>
        /// view model of parameter statistics. 
        /// It is a clone from the original parameter statistics.
        /// when the user update the properties on this view, see MenuItemClicked, it updates this view model.
        /// when the commit action is execute, see CommitAction, 
        ///     it get the value from the view model and pass to the action, then the action save in to the model.  
        /// </summary>
        private ParameterStatisticsWrapper ViewParameterStatistics { get; set; }

        private bool _IsInitialize = false;

        public StatisticsTableSettingClassicPage()
        {
            _IsInitialize = true;
            InitializeComponent();
            _IsInitialize = false;
            // Button clicks inside this control are marked handled, so they stop bubbling here.
            this.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));
            Menu = new EnhancedContextMenu();
            Menu.AdditionalContent = null;
            Menu.ShowAdditionalContent = false;
            Menu.IsMovable = false;
            Menu.AdditionalContentTitle = String.Empty;
            Menu.MenuTitle = String.Empty;
            // A routed handler on the menu receives clicks from nested scale items as well as
            // top-level ones. The clicked item is read from e.Source.
            Menu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(MenuItemClicked));
            InitStatisticBox();
        }

        /// <summary>
        /// Called when the user chooses a parameter. 
        /// Toggles the parameter for the selected statistic and commits the statistics.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void MenuItemClicked(object sender, RoutedEventArgs e)
        {
            // A click on a measurement's parent item comes through as a ClickableParentMenuItem.
            // Both parent and plain items carry a CompositeAxisSettings in their Tag.
            ClickableParentMenuItem parentMenuItem = e.Source as ClickableParentMenuItem;
            MenuItem menuItem = e.Source as MenuItem;
            CompositeAxisSettings menuAxis = menuItem.Tag as CompositeAxisSettings;
            bool newAxisIsChecked = false;
            if (parentMenuItem != null)
            {
                SheetItem first = this.CurrentState.SheetItems[0].Item;
                DataSetRef dataSetRef = first.GetDataSetRef();
                // On a parent click, the handler flips the child whose measurement and scale match
                // the parent's tag, which holds the default scale. For example, a measurement
                // whose default scale is Log has its Log child toggled. In the other branch
                // newAxisIsChecked stays false, so the statistic is cleared below.
                if (!menuAxis.IsTimeMeasurementForDataSet(dataSetRef) && !menuAxis.IsSortIndexMeasurementForDataSet(dataSetRef))
                {
                    foreach (MenuItem menuItem2 in parentMenuItem.Items)
                    {
                        CompositeAxisSettings checkedAxisSetting = menuItem2.Tag as CompositeAxisSettings;
                        if (CompositeAxisSettings.MeasurementNameAndScaleComparer.Equals(checkedAxisSetting, menuAxis))
                        {
                            menuItem2.IsChecked = !menuItem2.IsChecked;
                            newAxisIsChecked = menuItem2.IsChecked;
                            break;
                        }
                    }
                }
                else
                {
                     parentMenuItem.IsChecked = !parentMenuItem.IsChecked;
                }
            }
            else
            {
                // A plain item or a scale child toggles itself, and its new state becomes the
                // value stored for the statistic.
                menuItem.IsChecked = !menuItem.IsChecked;
                newAxisIsChecked = menuItem.IsChecked;
            }

            // Parameter items are built only when a statistic is selected, so SelectedValue holds
            // a ParameterStatistic here through SelectedValuePath "Value".
            var stat = (ParameterStatistic)StatisticComboBox.SelectedValue;
            {
                //update the view model
                ScaleStatistics paramStat = ViewParameterStatistics.GetParameterStatistics(menuAxis.Measurement, menuAxis.Scale);
                // A measurement/scale pair with no entry yet gets a fresh ScaleStatistics, so the
                // flag can still be stored.
                if (paramStat == null)
                {
                    paramStat = new ScaleStatistics();
                }
                // Only the flag of the chosen statistic changes; other statistics on the same
                // measurement and scale keep their values. An unlisted value changes nothing but
                // is still committed.
                switch (stat)
                {
                    case ParameterStatistic.ArithmeticMean:
                        paramStat.ShowArithmeticMean = newAxisIsChecked;
                        break;
                    case ParameterStatistic.CV:
                        paramStat.ShowCV = newAxisIsChecked;
                        break;
                    case ParameterStatistic.GeometricMean:
                        paramStat.ShowGeometricMean = newAxisIsChecked;
                        break;
                    case ParameterStatistic.HPCV:
                        paramStat.ShowHPCV = newAxisIsChecked;
                        break;
                    case ParameterStatistic.Maximum:
                        paramStat.ShowMaximum = newAxisIsChecked;
                        break;
                    case ParameterStatistic.Median:
                        paramStat.ShowMedian = newAxisIsChecked;
                        break;
                    case ParameterStatistic.MedianBin:
                        paramStat.ShowMedianBin = newAxisIsChecked;
                        break;
                    case ParameterStatistic.Minimum:
                        paramStat.ShowMinimum = newAxisIsChecked;
                        break;
                    case ParameterStatistic.Mode:
                        paramStat.ShowMode = newAxisIsChecked;
                        break;
                    case ParameterStatistic.StdDev:
                        paramStat.ShowStdDev = newAxisIsChecked;
                        break;
                    default:
                        break;
                }

                // The edited entry goes back into the view copy. CommitAction then sends the whole
                // copy, and marking the event handled stops further routing.
                ViewParameterStatistics.SetParameterStatistics(menuAxis.Measurement, menuAxis.Scale, paramStat);
                CommitAction();
                e.Handled = true;
            }          
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Initialises contents of statistics box.
        /// </summary>
        private void InitStatisticBox()
        {
            // DisplayMemberPath shows each wrapper's Description, and SelectedValuePath makes
            // SelectedValue the enum value that the casts in this class expect.
            StatisticComboBox.SelectionChanged += StatisticComboBoxSelectionChanged;
            StatisticComboBox.Items.Clear();
            StatisticComboBox.DisplayMemberPath = "Description";
            StatisticComboBox.SelectedValuePath = "Value";
            foreach (ParameterStatistic stat in Enum.GetValues(typeof(ParameterStatistic)))
            {
                StatisticComboBox.Items.Add(new EnumDescriptionWrapper(stat, stat.Description()));
            }
        }

        public void Display(FrameworkElement parent, System.Windows.Controls.Primitives.PlacementMode desiredPlacement)
        {
            Display(parent, desiredPlacement, string.Empty);
        }

        public void Display(FrameworkElement parent, System.Windows.Controls.Primitives.PlacementMode desiredPlacement, string menuName)
        {
            // Queued on the menu's dispatcher at Input priority, so the menu is rebuilt and opened
            // after the current click handler returns.
            Menu.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
            new Action(() =>
            {
                Menu.Name = menuName;
                InitParameterList();
                Menu.Placement = desiredPlacement;
                Menu.PlacementTarget = (UIElement)parent;
                Menu.IsOpen = true;
            }));
        }

        /// <summary>
        /// Initialises parameter list.
        /// </summary>
        private void InitParameterList()
        {
            // Clearing on every open makes the items reflect the current statistic and view copy.
            this.Menu.Items.Clear();

            if (StatisticComboBox.SelectedValue == null)
            {
                this.AddInstructionMenuItem(Properties.Resources.Sheet_ChooseStatisticInstructions);
                return;
            }

            this.LoadParameters();
        }

        /// <summary>
        /// Header rules: with no dataset, the axis description is used. With a dataset, the dataset
        /// measurement's description is used, or an empty string if the axis is not valid for it.
        /// An empty description or one equal to the measurement name gives just the name, so "FL1"
        /// with description "FL1" gives "FL1". Otherwise the name and description are formatted
        /// together through Common_HeaderAndValue.
        /// </summary>
        private static string GenerateColumnHeader(CompositeAxisSettings axis, DataSetRef dsRef)
        {
            string measid = "";
            if (dsRef == null)
            {
                measid = axis.Description;
            }
            else
            {
                if (axis.IsValidForDataSet(dsRef))
                {
                    measid = axis.GetMeasurementForDataSet(dsRef).Description;
                }
                else
                {
                    measid = "";
                }
            }
            if (string.IsNullOrEmpty(measid))
            {
                return axis.Measurement;
            }

            if (string.Compare(axis.Measurement, measid, StringComparison.CurrentCulture) == 0)
            {
                return axis.Measurement;
            }

            return string.Format(
                System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Common_HeaderAndValue, axis.Measurement, measid);
        }


        /// <summary>
        /// Loads the parameters.
        /// </summary>
        private void LoadParameters()
        {
            var stat = (ParameterStatistic)StatisticComboBox.SelectedValue;
            // Maps each measurement name to the scales on which the chosen statistic is shown,
            // read from the view copy.
            Dictionary<string, List<Scale>> paramres = ViewParameterStatistics.GetParameterStatistics(stat);//get from the view model.


            SheetItem first = this.CurrentState.SheetItems[0].Item;
            DataSetRef dsRef = first.GetDataSetRef(); 
            Protocol protocol = first.Protocol;

            bool anystatshown = false;
            // Every measurement of the protocol, wrapped with Scale.Unknown. It is kept only if
            // valid for the item's dataset, or, when the item has no dataset, valid for all
            // datasets.
            foreach (CompositeAxisSettings menuAxis in
                    protocol
                        .GetAllMeasurementNames()
                        .Select(M => new CompositeAxisSettings(protocol, M, Scale.Unknown)) // Include all menu items.
                        .Where(A => dsRef == null ? A.IsValidAllDataSets : A.IsValidForDataSet(dsRef)))
            {
                // The default-scale axis is used as the tag, so a click on a plain or parent item
                // acts on the default scale.
                CompositeAxisSettings normalisedAxis = new CompositeAxisSettings(
                    protocol, menuAxis.Measurement, menuAxis.DefaultScale);
                
                // Time and sort-index measurements get a single checkable item with no scale
                // choice. It is checked when the map lists the measurement on any scale.
                if (dsRef != null &&                    
                   (normalisedAxis.IsTimeMeasurementForDataSet(dsRef) ||
                   normalisedAxis.IsSortIndexMeasurementForDataSet(dsRef))                   
                   )
                {
                    var menuItemChild = new MenuItem
                    {
                        Header = GenerateColumnHeader(menuAxis, dsRef),
                        StaysOpenOnClick = true,
                        Tag = normalisedAxis
                    }; 
                    if (paramres.ContainsKey(menuAxis.Measurement))
                    {
                        menuItemChild.IsChecked = true;
                        anystatshown = true;
                    }
                    this.Menu.Items.Add(menuItemChild);
                }

                else if (dsRef == null &&
                    (normalisedAxis.IsTimeMeasurementAnyDataSet 
                    || normalisedAxis.IsSortIndexMeasurementAnyDataSet)
                    )
                {
                    var menuItemChild = new MenuItem
                    {
                        Header = GenerateColumnHeader(menuAxis, dsRef),
                        StaysOpenOnClick = true,
                        Tag = normalisedAxis
                    };
                    if (paramres.ContainsKey(menuAxis.Measurement))
                    {
                        menuItemChild.IsChecked = true;
                        anystatshown = true;
                    }
                    this.Menu.Items.Add(menuItemChild);
                }
                
                else if (dsRef != null)
                {
                    var menuItemParent = new ClickableParentMenuItem
                    {
                        Header = GenerateColumnHeader(menuAxis, dsRef),
                        StaysOpenOnClick = true,
                        Tag = normalisedAxis
                    };
                    
                    this.Menu.Items.Add(menuItemParent);

                    var scales = new List<Scale>() { Scale.Linear, Scale.Log, Scale.Logicle };
                    foreach (var sc in scales)
                    {
                        MenuItem menuItemChild = new MenuItem();
                        CompositeAxisSettings scaled = new CompositeAxisSettings(protocol, menuAxis.Measurement, sc);

                        CompositeAxisSettings paramsplit = null;

                        // paramsplit stays null unless the map lists this exact scale. It is then
                        // compared with the child's axis, so only listed scales are checked.
                        if (paramres.ContainsKey(menuAxis.Measurement))
                        {
                            List<Scale> scale_list = paramres[menuAxis.Measurement];

                            if (scale_list.Contains(sc))
                            {
                                paramsplit = new CompositeAxisSettings(protocol, menuAxis.Measurement, sc);
                            }
                        }

                        menuItemChild.Header = LabelUtilities.GenerateLabel(scaled, true, false, true);

                        if (CompositeAxisSettings.MeasurementNameAndScaleComparer.Equals(scaled, paramsplit))
                        {
                            menuItemChild.IsChecked = true;
                            anystatshown = true;
                        }
                        menuItemChild.StaysOpenOnClick = true;
                        menuItemChild.Tag = scaled;
                        menuItemParent.Items.Add(menuItemChild);
                    }
                }        
            }

            if (!anystatshown)
            {
                paramres = null;
            }            

            // When no measurement passes the filters, a disabled hint item takes the place of the
            // list.
            if (this.Menu.Items.Count == 0)
            {
                this.AddInstructionMenuItem(Properties.Resources.Sheet_AxisMenu_NoParameters);
            }
        }

        private void AddInstructionMenuItem(string header)
        {
            // Disabled, so it does not raise a click to MenuItemClicked.
            MenuItem instructionMenuItem = new MenuItem { Header = header, IsEnabled = false };
            this.Menu.Items.Add(instructionMenuItem);
        }

        private bool InitializingStatistics = false;
        private void StatisticComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (InitializingStatistics)
                return;
        }

        private void StatsVisibleChanged(object sender, RoutedEventArgs e)
        {
            // Sends its own SetShowStatisticsAction instead of going through CommitAction. An
            // indeterminate (null) check sends nothing.
            if (StatsVisible.IsChecked != null)
                CurrentState.Host.Model.Execute(new SetShowStatisticsAction(CurrentState.SheetItemSelection, StatsVisible.IsChecked.Value));
        }

        bool _Updating = false;
        public void Update(SelectionState state)
        {
            try
            {
                // While set, checkbox handlers reach CommitAction and return, so loading the
                // controls does not write back to the model. The finally block clears it on early
                // return or exception.
                _Updating = true;
                this.CurrentState = state;

                // With a null state, or while the model is driving updates, only CurrentState is
                // stored; the controls and the view copy keep their old values.
                if (this.CurrentState == null || this.IsUpdatingFromModel)
                {
                    return;
                }
                // population statistics 
                PopulationStatistics stats = CurrentState.SheetItems[0].Item.GetPopulationStatistics();
                // parameter statistics
                ParameterStatisticsWrapper paramstats = CurrentState.SheetItems[0].Item.GetParameterStatistics();
                //clone data model into the view model.
                ViewParameterStatistics = paramstats.Clone();
                
                // The clone above now takes all parameter edits. The model changes only when
                // SetStatisticsAction runs.
                StatNumber.IsChecked = stats.ShowCount;
                StatPctGated.IsChecked = stats.ShowPercentGated;
                StatPctTotal.IsChecked = stats.ShowPercentTotal;
                StatPctPrtGated.IsChecked = stats.ShowGparentPercentGated;
                StatAbsCnt.IsChecked = stats.ShowAbsCnt;

                StatisticsSheetItem item = CurrentState.SheetItems[0].Item as StatisticsSheetItem;
                
                // The cast assumes the first item is a StatisticsSheetItem.
                StatsVisible.IsChecked = item.ShowStatistics;
            }
            finally
            {
                _Updating = false;
            }
        }

        public string Header
        {
            get { return Properties.Resources.Sheet_RadialStats; }
        }

        public string IconPath
        {
            get { return "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/percent.png"; }
        }

        #region IDelayUpdate implementation

        /// <summary>
        /// Set by the caller. While true, Update skips refreshing the controls.
        /// </summary>
        public bool IsUpdatingFromModel { get; set; }

        /// <summary>
        /// Intentionally empty; all refreshing happens in Update.
        /// </summary>
        public void UpdateAfterShown(SelectionState state)
        {
        }

        #endregion                                
                                             
        /// <summary>
        /// Every population checkbox handler funnels here. CommitAction sends all five flags
        /// together, so it does not matter which box changed.
        /// </summary>
        private void PopulationStatCheckedChanged()
        {
            this.CommitAction();            
        }

        private void CommitAction()
        {
            // Suppressed while Update is loading the controls.
            if (_Updating)
                return;
            // Only true or null is passed: an unchecked or indeterminate box sends null, not
            // false.
            bool? showstats = null;
            if (StatsVisible.IsChecked == true)
                showstats = true; 
            SetStatisticsAction.PopulationStatistics viewpopstat = GetViewPopulationStat();

            // Sends the population flags and the whole parameter copy in one action, so both are
            // saved together.
            this.CurrentState.Host.Model.Execute(new SetStatisticsAction(CurrentState.SheetItemSelection, showstats, false,
                viewpopstat, this.ViewParameterStatistics));
        }

        private SetStatisticsAction.PopulationStatistics GetViewPopulationStat()
        {
            // The nullable check states go into the action as they are, so an indeterminate box
            // passes null for its flag.
            return new SetStatisticsAction.PopulationStatistics
            {
                ShowCount = StatNumber.IsChecked,
                ShowPercentGated = StatPctGated.IsChecked,
                ShowPercentTotal = StatPctTotal.IsChecked,
                ShowGparentPercentGated = StatPctPrtGated.IsChecked,
                ShowAbsCnt = StatAbsCnt.IsChecked
            };
        }

        private void StatNumber_Checked(object sender, RoutedEventArgs e)
        {
            PopulationStatCheckedChanged();
        }

        private void StatPctTotal_Checked(object sender, RoutedEventArgs e)
        {
            PopulationStatCheckedChanged();
        }

        private void StatPctGated_Checked(object sender, RoutedEventArgs e)
        {
            PopulationStatCheckedChanged();
        }

        private void StatAbsCnt_Checked(object sender, RoutedEventArgs e)
        {
            PopulationStatCheckedChanged();
        }

        private void _SelectParameterButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the parameter menu below the button with an empty menu name.
            this.Display(_SelectParameterButton, System.Windows.Controls.Primitives.PlacementMode.Bottom);
        }

        private void StatPctPrtGated_Checked(object sender, RoutedEventArgs e)
        {
            PopulationStatCheckedChanged();
        }

        private void StatPctPrtGated_Unchecked(object sender, RoutedEventArgs e)
        {
            PopulationStatCheckedChanged();
        }
    }
}
