/*
 * Builds a context menu where the user picks a data set (or all data sets), a gate, a statistic
 * and, for parameter statistics, a measurement and scale. It turns that choice into
 * spreadsheet-style label and value formulas for Information table rows. Display fills the combos
 * and parameter items in dependency order and then opens the menu; each later change to a combo,
 * checkbox or parameter item calls UpdateModel. In the Both category UpdateModel executes
 * EditMultipleInformationTableRowsAction and records in RowCount how many rows that action wrote.
 * In the Description and Value categories it only raises ResultValueCalculated with the formula.
 * Checkbox states are saved to static fields when the menu closes and copied back by the next
 * instance's constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using System.Windows.Threading;
using SELRODEX.Kaluza.Compute;
using System.Globalization;
using Grid = System.Windows.Controls.Grid;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Handles the menu for the Information sheet fields that contain statistic items.
    /// </summary>
    internal class InformationStatisticsMenu
    {
        /// <summary>
        /// Each constant holds a quoted literal in the formula language, e.g. OpenBracket is the
        /// three characters "[" including quotes, which GetNameFormula joins to other pieces with
        /// the formula's &amp; operator.
        /// </summary>
        private const String OpenBracket = "\"[\"";
        private const String CloseBracket = "\"]\"";
        private const String Space = "\" \"";

        private EnhancedContextMenu Menu;
        private ComboBox DataSetComboBox;
        private ComboBox GateComboBox;
        private ComboBox StatisticComboBox;
        private CheckBox ShowDataSet;
        private CheckBox ShowGate;
        private CheckBox ShowName;
        private CheckBox ShowDescription;
        private CheckBox ShowScale;
        private StackPanel DescriptionPanel;
        private StackPanel ParameterDescriptionPanel;
        /// <summary>
        /// Worklist entry hosting the sheet; its Protocol supplies the data sets, gates and
        /// measurement names for every list in this menu.
        /// </summary>
        private WorklistEntry SourceEntry;
        /// <summary>
        /// The scale item currently shown checked; CheckMenuItem unchecks it when another item is
        /// chosen.
        /// </summary>
        private MenuItem LastCheckedItem;
        /// <summary>
        /// When false, the data set combo and its label are collapsed.
        /// </summary>
        private Boolean ShowDataSetSelection;

        private SheetItemSelection Selection;
        /// <summary>
        /// Null means all data sets, reachable only in the Both category through the first combo
        /// item; otherwise it is the single data set the formulas refer to.
        /// </summary>
        private DataSetRef SelectedDataSet;
        /// <summary>
        /// Null means ungated; GetValueFormula then passes an empty gate name.
        /// </summary>
        private Gate SelectedGate;
        /// <summary>
        /// Null until a statistic is chosen; SetupStatistics restores the combo selection from it
        /// each time the menu is displayed.
        /// </summary>
        private CorrelationStatistic? SelectedStatistic;
        /// <summary>
        /// Measurement and scale picked from the parameter items; LoadParameters clears it when no
        /// listed scale item matches it.
        /// </summary>
        private CompositeAxisSettings SelectedParameter;
        /// <summary>
        /// Remembers whether the data set is shown when editing Protocols.
        /// </summary>
        private static Boolean IsShowDataSetCheckedProtocol;
        /// <summary>
        /// Tracks individual Informaton elements that the use may or may
        /// not wish to see.
        /// </summary>
        private static Boolean IsShowNameChecked;
        /// <summary>
        /// These static fields are shared by all instances: Menu_Closed stores the checkbox states
        /// here and the next constructor copies them back, so the choices carry over between
        /// openings.
        /// </summary>
        private static Boolean IsShowScaleChecked;
        /// <summary>
        /// Data set display is remembered separately for protocol and composite entries.
        /// </summary>
        private static Boolean IsShowDataSetCheckedComposite = true;
        private static Boolean IsShowGateChecked = true;
        private static Boolean IsShowDescriptionChecked = true;


        private AnalysisModel Model;

        /// <summary>
        /// Set to -1 by Display until an action is executed; afterwards it is the number of rows
        /// the last action wrote (0, 1 or the data set count). That count is passed to the next
        /// action, and Menu_Closed checks it for 0.
        /// </summary>
        private int RowCount;
        /// <summary>
        /// These flags are set while code fills or selects in a combo, so the matching
        /// SelectionChanged handler returns at once instead of treating the change as a user
        /// choice.
        /// </summary>
        private Boolean InitializingStatistics = false;
        private Boolean InitializingGates = false;
        private Boolean InitializingDataSets = false;

        /// <summary>
        /// The IV ResultCategory field allows the statistics calculations
        /// to be included either in the name (Description) or the value field, or
        /// empty, ie. ResultCategory.Both. This creates 3 modes for this sheet.
        /// </summary>
        private readonly InformationResultCategory _resultCategory;

        public InformationStatisticsMenu( RadialMenu.SelectionState state, Boolean movable, Boolean showDataSetSelection )
        {
            if ( state == null )
            {
                throw new ArgumentNullException( "state" );
            }

            Selection = state.SheetItemSelection;
            Model = state.Host.Model;
            SourceEntry = state.Host.WorklistEntry;
            this.ShowDataSetSelection = showDataSetSelection;
            // Starts on the first data set; in the Both category PopulateDataSets then selects
            // combo index 1 for it rather than the all-data-sets item.
            this.SelectedDataSet = SourceEntry.Protocol.DataSetRefs.Find( 0 );
            this.SelectedStatistic = null;
            
            this.Menu = new EnhancedContextMenu();
            // SetupGrid must run before the checkbox lines below, because it creates ShowDataSet
            // and the other controls and hooks their events.
            this.Menu.AdditionalContent = this.SetupGrid();
            this.Menu.ShowAdditionalContent = true;
            this.Menu.IsMovable = movable;
            this.Menu.AdditionalContentTitle = Properties.Resources.Sheet_InformationAddStatisticMenuTitle;
            this.Menu.MenuTitle = "";
            Menu.AddHandler( MenuItem.ClickEvent, new RoutedEventHandler( MenuItemClicked ) );
            Menu.Closed += new RoutedEventHandler( Menu_Closed );

            // Protocol entries and composite entries each restore their own remembered data set
            // choice.
            ShowDataSet.IsChecked = SourceEntry.ContainerType == ContainerType.Protocol
                ? IsShowDataSetCheckedProtocol
                : IsShowDataSetCheckedComposite;
            ShowDescription.IsChecked = IsShowDescriptionChecked;
            ShowName.IsChecked = IsShowNameChecked;
            ShowScale.IsChecked = IsShowScaleChecked;
            ShowGate.IsChecked = IsShowGateChecked;
            _resultCategory = InformationResultCategory.Both;

            // In QC mode - pre-select the entry that the cell is on and
            // lock the data set selection.
            if( ( DataSetComboBox.Visibility == Visibility.Visible ) && Model.IsQCMode )
            {
                if( Model.Worklist.Count > 0 )
                {
                    // Uses the selected child index of the first worklist entry as the data set
                    // index, e.g. SelectedEntryIndex 2 selects Find(2), the third data set; with
                    // an empty worklist the first data set stays selected.
                    SelectedDataSet = SourceEntry.Protocol.DataSetRefs.Find( Model.Worklist[ 0 ].Children.SelectedEntryIndex );
                }

                DataSetComboBox.IsEnabled = false;
            }
        }

        public InformationStatisticsMenu( RadialMenu.SelectionState state, Boolean movable, Boolean showDataSetSelection, InformationResultCategory resultCategory )
            : this( state, movable, showDataSetSelection )
        {
            // Replaces the Both category set by the chained constructor;
            // UpdateUiForInformationSheet then hides the label checkboxes for the Value category.
            _resultCategory = resultCategory;
            UpdateUiForInformationSheet();
        }

        private void Menu_Closed( Object sender, RoutedEventArgs e )
        {
            // Stores the current states so the next menu opens with the same choices.
            if ( SourceEntry.ContainerType == ContainerType.Protocol )
            {
                IsShowDataSetCheckedProtocol = ShowDataSet.IsChecked.Value;
            }
            else
            {
                IsShowDataSetCheckedComposite = ShowDataSet.IsChecked.Value;
            }

            IsShowDescriptionChecked = ShowDescription.IsChecked.Value;
            IsShowGateChecked = ShowGate.IsChecked.Value;
            IsShowNameChecked = ShowName.IsChecked.Value;
            IsShowScaleChecked = ShowScale.IsChecked.Value;

            // Detaches the handlers so later changes to these checkboxes no longer call
            // UpdateModel.
            UnhookCheckBoxes();

            // RowCount is 0 only after UpdateModel executed an action with empty row lists because
            // the choice became incomplete, so Model.Undo is called when the menu closes. With -1
            // nothing was executed, and with a positive count the written rows stay.
            if( RowCount == 0 )
            {
                Model.Undo( false );
            }
        }

        private void CreateDataSetBox()
        {
            DataSetComboBox = new ComboBox()
            {
                Focusable = false
            };
            DataSetComboBox.SelectionChanged += DataSetComboBoxSelectionChanged;

            if( !ShowDataSetSelection )
            {
                DataSetComboBox.Visibility = Visibility.Collapsed;
            }
        }

        private void CreateStatisticBox()
        {
            StatisticComboBox = new ComboBox()
            {
                Focusable = false
            };
            StatisticComboBox.SelectionChanged += new SelectionChangedEventHandler( StatisticComboBoxSelectionChanged );
            StatisticComboBox.Items.Clear();
            StatisticComboBox.DisplayMemberPath = "Description";
            StatisticComboBox.SelectedValuePath = "Value";

            // Every other CorrelationStatistic value is offered, in enum declaration order, and
            // shown by its Description.
            // Names that share a value (AbsoluteCount = AbsCnt) give one item.
            foreach ( CorrelationStatistic value in Enum.GetValues( typeof( CorrelationStatistic ) ).Cast<CorrelationStatistic>().Distinct() )
            {
                // CorrelationStatistic.Correlation is not available as
                // it is meant for Pearson's CC and Spearman's RCC, which are pairs of statistics
                // to be provided in the two half plots of a Scatter plot.
                if ( value != CorrelationStatistic.Correlation )
                {
                    // The wrapper pairs each enum value with its text; together with
                    // DisplayMemberPath and SelectedValuePath above, the combo shows Description
                    // and selects by Value, which SetupStatistics relies on.
                    StatisticComboBox.Items.Add( new EnumDescriptionWrapper( value, value.Description() ) );
                }
            }
        }

        private void CreateGateBox()
        {
            GateComboBox = new ComboBox()
            {
                Focusable = false
            };
            GateComboBox.SelectionChanged += GateComboBoxSelectionChanged;
        }

        private static CheckBox SetupCheckBox( String content )
        {
            // The text goes in a vertically centred TextBlock used as the checkbox content.
            CheckBox result = new CheckBox();
            TextBlock text = new TextBlock();
            text.Text = content;
            text.VerticalAlignment = VerticalAlignment.Center;
            result.Content = text;

            return result;
        }

        private void CreateDescriptionPanel()
        {
            ShowDataSet = SetupCheckBox( Properties.Resources.Sheet_ShowDataSet );
            ShowGate = SetupCheckBox( Properties.Resources.Sheet_ShowGate );
            DescriptionPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            DescriptionPanel.Children.Add( ShowDataSet );
            DescriptionPanel.Children.Add( ShowGate );
        }

        private void CreateParameterDescriptionPanel()
        {
            ShowName = SetupCheckBox( Properties.Resources.Sheet_ShowName );
            ShowDescription = SetupCheckBox( Properties.Resources.Sheet_ShowDescription );
            ShowScale = SetupCheckBox( Properties.Resources.Sheet_ShowScale );
            ParameterDescriptionPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            ParameterDescriptionPanel.Children.Add( ShowName );
            ParameterDescriptionPanel.Children.Add( ShowDescription );
            ParameterDescriptionPanel.Children.Add( ShowScale );
        }

        private static void AddToGrid( Grid grid, UIElement element, Int32 row, Int32 column, Int32 columnSpan )
        {
            // Sets the attached Grid properties before adding, e.g. (DescriptionPanel, 0, 0, 2)
            // places the panel in the top row across both columns.
            element.SetValue( Grid.RowProperty, row );
            element.SetValue( Grid.ColumnProperty, column );
            element.SetValue( Grid.ColumnSpanProperty, columnSpan );

            grid.Children.Add( element );
        }

        private Grid SetupGrid()
        {
            // The controls are created first because the layout below and HookCheckBoxes both use
            // them.
            CreateDataSetBox();
            CreateGateBox();
            CreateStatisticBox();
            CreateDescriptionPanel();
            CreateParameterDescriptionPanel();
            HookCheckBoxes();

            Grid content = new Grid();
            // Column 0 sizes to the labels; column 1 takes the remaining width for the combos.
            content.ColumnDefinitions.Add( new ColumnDefinition() { Width = new GridLength( 0.0, GridUnitType.Auto ) } );
            content.ColumnDefinitions.Add( new ColumnDefinition() { Width = new GridLength( 1.0, GridUnitType.Star ) } );

            // Six auto rows: 0 holds the data set and gate checkboxes, 1 to 3 the label and combo
            // pairs, 4 the parameter title and 5 the name, description and scale checkboxes.
            for ( Int32 i = 0; i < 6; i++ )
            {
                content.RowDefinitions.Add( new RowDefinition() { Height = new GridLength( 0.0, GridUnitType.Auto ) } );
            }

            TextBlock dataSetText = new TextBlock { Text = Properties.Resources.Sheet_InputDataSet };
            if ( !ShowDataSetSelection )
            {
                dataSetText.Visibility = Visibility.Collapsed;
            }
            TextBlock gateText = new TextBlock { Text = Properties.Resources.Sheet_InputGate };
            TextBlock statisticText = new TextBlock { Text = Properties.Resources.Sheet_GateStatLabel };
            TextBlock parameterText = new TextBlock { Text = Properties.Resources.Sheet_Parameter };
            parameterText.Style = AllStyles.FindGlobalResource<Style>( "TitleText" );

            AddToGrid( content, dataSetText, 1, 0, 1 );
            AddToGrid( content, gateText, 2, 0, 1 );
            AddToGrid( content, statisticText, 3, 0, 1 );
            AddToGrid( content, DataSetComboBox, 1, 1, 1 );
            AddToGrid( content, GateComboBox, 2, 1, 1 );
            AddToGrid( content, StatisticComboBox, 3, 1, 1 );
            AddToGrid( content, DescriptionPanel, 0, 0, 2 );
            AddToGrid( content, ParameterDescriptionPanel, 5, 0, 2 );
            AddToGrid( content, parameterText, 4, 0, 2 );

            return content;
        }

        private void HookCheckBoxes()
        {
            // Checked and Unchecked both go to one handler, which reads the current states rather
            // than the event.
            ShowDataSet.Checked += CheckBox_CheckedChanged;
            ShowDataSet.Unchecked += CheckBox_CheckedChanged;
            ShowDescription.Checked += CheckBox_CheckedChanged;
            ShowDescription.Unchecked += CheckBox_CheckedChanged;
            ShowName.Checked += CheckBox_CheckedChanged;
            ShowName.Unchecked += CheckBox_CheckedChanged;
            ShowGate.Checked += CheckBox_CheckedChanged;
            ShowGate.Unchecked += CheckBox_CheckedChanged;
            ShowScale.Checked += CheckBox_CheckedChanged;
            ShowScale.Unchecked += CheckBox_CheckedChanged;
        }

        private void UnhookCheckBoxes()
        {
            ShowDataSet.Checked -= CheckBox_CheckedChanged;
            ShowDataSet.Unchecked -= CheckBox_CheckedChanged;
            ShowDescription.Checked -= CheckBox_CheckedChanged;
            ShowDescription.Unchecked -= CheckBox_CheckedChanged;
            ShowName.Checked -= CheckBox_CheckedChanged;
            ShowName.Unchecked -= CheckBox_CheckedChanged;
            ShowGate.Checked -= CheckBox_CheckedChanged;
            ShowGate.Unchecked -= CheckBox_CheckedChanged;
            ShowScale.Checked -= CheckBox_CheckedChanged;
            ShowScale.Unchecked -= CheckBox_CheckedChanged;
        }

        public void Display( FrameworkElement parent, PlacementMode desiredPlacement )
        {
            // Same as the overload below, with an empty menu name.
            Display( parent, desiredPlacement, String.Empty );
        }

        public void Display( FrameworkElement parent, PlacementMode desiredPlacement, String menuName )
        {
            // BeginInvoke at Input priority defers this work, so the lists are built and the menu
            // opened later on the dispatcher rather than during this call.
            Menu.Dispatcher.BeginInvoke( DispatcherPriority.Input, new Action( () =>
            {
                // Marks that no action has run yet for this opening, so UpdateModel stays idle
                // until the choice is complete.
                this.RowCount = -1;
                this.Menu.Name = menuName;
                // Order matters: gates depend on SelectedDataSet, and parameter items depend on
                // both the data set and the statistic that SetupStatistics selects.
                PopulateDataSets();
                PopulateGates();
                SetupStatistics();
                PopulateParameterMenuItems();
                Menu.Placement = desiredPlacement;
                Menu.PlacementTarget = parent;
                Menu.IsOpen = true;
            } ) );
        }

        private static String GenerateColumnHeader( CompositeAxisSettings axis, DataSetRef dsRef )
        {
            String description = "";

            // No data set means all data sets are chosen, so the axis's own description is used.
            if ( dsRef == null )
            {
                description = axis.Description;
            }
            else
            {
                if ( axis.IsValidForDataSet(dsRef) )
                {
                    description = axis.GetMeasurementForDataSet( dsRef ).Description;
                }
                else
                {
                    description = "";
                }
            }

            // Example: Measurement FL1 with description CD4 gives Common_HeaderAndValue formatted
            // with both values; an empty description, or one equal to FL1, gives just FL1.
            if ( String.IsNullOrEmpty( description ) )
            {
                return axis.Measurement;
            }

            if (String.Compare(axis.Measurement, description, System.StringComparison.CurrentCulture) == 0)
            {
                return axis.Measurement;
            }

            return String.Format( CultureInfo.CurrentCulture, Properties.Resources.Common_HeaderAndValue, axis.Measurement, description );
        }

        private void AddInstructionMenuItem( String header )
        {
            // The item is disabled, so it shows text but cannot be clicked to set
            // SelectedParameter.
            MenuItem instructions = new MenuItem() { Header = header, IsEnabled = false };
            Menu.Items.Add( instructions );
        }

        private void PopulateParameterMenuItems()
        {
            Menu.Items.Clear();
            // Stays hidden unless LoadParameters lists at least one parameter, since name,
            // description and scale only apply to parameter statistics.
            ParameterDescriptionPanel.Visibility = Visibility.Collapsed;

            if ( StatisticComboBox.SelectedValue == null )
            {
                AddInstructionMenuItem( Properties.Resources.Sheet_ChooseStatisticInstructions );
                return;
            }

            CorrelationStatistic selected = ( CorrelationStatistic ) StatisticComboBox.SelectedValue;

            // Population statistics take no measurement, so the menu shows a note instead;
            // SelectedParameter is kept, and IsConfigured ignores it.
            if ( selected.IsPopulationStatistic() )
            {
                AddInstructionMenuItem( Properties.Resources.Sheet_PopulationStatisticNoParameter );
                return;
            }

            LoadParameters();
        }

        private void LoadParameters()
        {
            DataSetRef dsRef = SelectedDataSet;
            Boolean selectedValid = false;

            // Measurements are filtered by validity for the chosen data set, or for every data set
            // when all are chosen; the Logicle axis built here is used for this check and for the
            // header.
            foreach ( CompositeAxisSettings measurement in SourceEntry.Protocol.GetAllMeasurementNames().Select(
                M => new CompositeAxisSettings( SourceEntry.Protocol, M, Scale.Logicle ) ).Where( A => dsRef == null ? A.IsValidAllDataSets : A.IsValidForDataSet( dsRef ) ) )
            {
                // The parent item's Tag uses the measurement's default scale; MenuItemClicked
                // matches it against the scale items to pick one.
                var axis = new CompositeAxisSettings( SourceEntry.Protocol, measurement.Measurement, measurement.DefaultScale );
                var item = new ClickableParentMenuItem()
                {
                    Header = GenerateColumnHeader( measurement, dsRef ),
                    StaysOpenOnClick = true,
                    Tag = axis
                };
                // The parent is added before the time and sort-index checks, so such measurements
                // still appear but get no scale items.
                Menu.Items.Add( item );

                if ( dsRef != null )
                {
                    // Time and Event Index are only valid for specific datasets
                    // when two datasets have the same measurement name e.g. FILTER,
                    // it is expected that both appear in this menu, but only valid ones are enabled.
                    if ( axis.IsTimeMeasurementForDataSet( dsRef ) || axis.IsSortIndexMeasurementForDataSet( dsRef ) )
                    {
                        continue;
                    }
                }
                // In Composition mode :
                // Time and Event Index parameters are not yet supported, so they are excluded from the drop
                // down list when editing IV in compositions
                else if ( axis.IsTimeMeasurementAnyDataSet || axis.IsSortIndexMeasurementAnyDataSet )
                {
                    continue;
                }

                // Each remaining measurement gets one item per scale, and the item equal in name
                // and scale to SelectedParameter is shown checked.
                var scales = new List<Scale>()
                {
                    Scale.Linear,
                    Scale.Logarithmic,
                    Scale.Logicle
                };
                foreach ( Scale scale in scales )
                {
                    var subItem = new MenuItem();
                    var subAxis = new CompositeAxisSettings( SourceEntry.Protocol, measurement.Measurement, scale );
                    subItem.Header = LabelUtilities.GenerateLabel( subAxis, true, false, true );
                    if ( CompositeAxisSettings.MeasurementNameAndScaleComparer.Equals( subAxis, SelectedParameter ) )
                    {
                        subItem.IsChecked = true;
                        selectedValid = true;
                        LastCheckedItem = subItem;
                    }
                    subItem.StaysOpenOnClick = true;
                    subItem.Tag = subAxis;

                    item.Items.Add( subItem );
                }

            }

            // A parameter not offered for the current data set is dropped, so IsConfigured stays
            // false until a new one is picked.
            if ( !selectedValid )
            {
                SelectedParameter = null;
            }

            // A count of 0 means no measurement passed the filter.
            if ( Menu.Items.Count == 0 )
            {
                AddInstructionMenuItem( Properties.Resources.Sheet_AxisMenu_NoParameters );
            }
            else
            {
                ParameterDescriptionPanel.Visibility = Visibility.Visible;
            }
        }

        private void SetupStatistics()
        {
            // The flag stops StatisticComboBoxSelectionChanged from reacting to this programmatic
            // selection; the finally block clears it even if an exception is thrown.
            InitializingStatistics = true;

            try
            {
                if ( this.SelectedStatistic.HasValue )
                {
                    StatisticComboBox.SelectedValue = SelectedStatistic.Value;
                }
                else
                {
                    // With no selection, PopulateParameterMenuItems shows the choose-statistic
                    // note.
                    StatisticComboBox.SelectedValue = null;
                }
            }
            finally
            {
                InitializingStatistics = false;
            }
        }

        private void PopulateGates()
        {
            InitializingGates = true;

            try
            {
                // Falls back to the Ungated entry when the previous gate is not in the rebuilt
                // list.
                String selectedItem = Properties.Resources.Sheet_Ungated;
                {
                    this.GateComboBox.Items.Clear();

                    // Ungated is always index 0; GateComboBoxSelectionChanged maps index 0 to no
                    // gate.
                    this.GateComboBox.Items.Add( Properties.Resources.Sheet_Ungated );

                    if ( SelectedDataSet == null )
                    {
                        // With all data sets chosen, only gate names that occur as many times as
                        // there are data sets are offered, e.g. with 3 data sets a name found on 3
                        // gates is listed and one found on 2 is not.
                        foreach ( Gate gate in SourceEntry.Protocol.Gates.AllGates.Where( G =>
                            SourceEntry.Protocol.Gates.AllGates.Count( A =>
                                A.Name.Equals( G.Name ) ) ==
                                    SourceEntry.Protocol.DataSetRefs.Count ) )
                        {
                            // The Contains check adds each shared name once, and the previous gate
                            // is matched by name because it belongs to only one data set.
                            if ( !this.GateComboBox.Items.Contains( gate.Name ) )
                            {
                                this.GateComboBox.Items.Add( gate.Name );
                                if ( SelectedGate != null && SelectedGate.Name.Equals( gate.Name ) )
                                {
                                    selectedItem = gate.Name;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach ( Gate gate in this.SourceEntry.Protocol.Gates.GetGatesIn( this.SelectedDataSet ) )
                        {
                            this.GateComboBox.Items.Add( gate.Name );
                            // With a single data set, the previous gate is matched by reference.
                            if ( gate == SelectedGate )
                            {
                                selectedItem = gate.Name;
                            }
                        }
                    }

                    this.GateComboBox.SelectedItem = selectedItem;

                    // Clears a gate that no longer appears, so the formulas fall back to ungated.
                    if ( selectedItem == Properties.Resources.Sheet_Ungated && this.SelectedGate != null )
                    {
                        this.SelectedGate = null;
                    }
                }
            }
            finally
            {
                InitializingGates = false;
            }
        }

        private void PopulateDataSets()
        {
            InitializingDataSets = true;

            try
            {
                DataSetComboBox.Items.Clear();
                
                // Only the Both category offers the all-data-sets item, which moves every data set
                // one place down in the combo.
                if (this._resultCategory == InformationResultCategory.Both)
                {
                    DataSetComboBox.Items.Add( Properties.Resources.Sheet_Information_AllDataSets );
                }

                foreach ( DataSetRef dsRef in SourceEntry.Protocol.DataSetRefs )
                {
                    DataSetComboBox.Items.Add( PlotTitleSettings.GenerateDataSetTitleText( dsRef ) );
                }

                if ( Model.IsQCMode )
                {
                    if (this._resultCategory == InformationResultCategory.Both)
                    {
                        // Example in the Both category: null selects index 0 (all data sets), and
                        // a data set with Index 1 selects index 2.
                        DataSetComboBox.SelectedIndex = ( SelectedDataSet == null ) ? 0 : SelectedDataSet.Index + 1;
                    }
                    else
                    {
                        DataSetComboBox.SelectedIndex = ( SelectedDataSet == null ) ? 0 : SelectedDataSet.Index;
                    }
                }
                else
                {
                    if ( this._resultCategory == InformationResultCategory.Both )
                    {
                        DataSetComboBox.SelectedIndex = ( SelectedDataSet == null ) ? 0 : SelectedDataSet.Index + 1;
                    }
                    else
                    {
                        // Outside QC mode, the Description and Value categories always show the
                        // first data set.
                        DataSetComboBox.SelectedIndex = 0;
                    }
                }
            }
            finally
            {
                InitializingDataSets = false;
            }
        }

        private Boolean IsConfigured
        {
            get
            {
                // The choice is complete when a statistic is chosen and, for a parameter
                // statistic, a parameter as well.
                return this.SelectedStatistic.HasValue &&
                    (
                        !this.SelectedStatistic.Value.IsParameterStatistic() ||
                        this.SelectedParameter != null
                    );
            }
        }

        private void UpdateModel()
        {
            Boolean notConfigured = !IsConfigured;

            // Nothing has been written since Display and the choice is incomplete, so no action is
            // needed.
            if ( ( RowCount == -1 ) && notConfigured )
            {
                return;
            }

            // If the IV should include the newly calculated - but incomplete - statistic
            // in the menu configuration, then the whole operation might fail.
            // Do the transition validity check only
            if ( this._resultCategory == InformationResultCategory.Description ||
                this._resultCategory == InformationResultCategory.Value )
            {
                // In these categories the formula is only passed on through ResultValueCalculated;
                // no table action runs and RowCount is left unchanged.
                if ( !notConfigured )
                {
                    this.GetStatisticValue( _resultCategory );
                }

                return;
            }

            // Reaching this point with an incomplete choice means rows were written earlier; an
            // action with empty lists replaces them, and RowCount becomes 0.
            if ( notConfigured )
            {
                EditMultipleInformationTableRowsAction action = new EditMultipleInformationTableRowsAction( Selection, new List<String>(), new List<String>(), RowCount );
                Model.Execute( action );
                RowCount = 0;
                return;
            }


            // A single data set writes one row; the code below writes one row per data set, in
            // data set order.
            if ( SelectedDataSet != null )
            {
                EditMultipleInformationTableRowsAction action = new EditMultipleInformationTableRowsAction(
                    Selection,
                    new List<String>() { GetNameFormula( SelectedDataSet ) },
                    new List<String>() { GetValueFormula( SelectedDataSet ) },
                    RowCount );
                Model.Execute( action );
                RowCount = 1;
                return;
            }

            var names = new List<String>();
            var values = new List<String>();

            for ( Int32 index = 0; index < SourceEntry.Protocol.DataSetRefs.Count; index++ )
            {
                // Example: 3 data sets give 3 name formulas and 3 value formulas, and RowCount
                // becomes 3.
                names.Add( GetNameFormula( SourceEntry.Protocol.DataSetRefs.Find( index ) ) );
                values.Add( GetValueFormula( SourceEntry.Protocol.DataSetRefs.Find( index ) ) );
            }

            EditMultipleInformationTableRowsAction allAction = new EditMultipleInformationTableRowsAction( Selection, names, values, RowCount );
            Model.Execute( allAction );
            RowCount = names.Count;
        }

        private String GetNameFormula( DataSetRef dsRef )
        {
            Boolean name = ShowName.IsChecked.Value;
            Boolean description = ShowDescription.IsChecked.Value;
            Boolean scale = ShowScale.IsChecked.Value;
            Boolean dataSet = ShowDataSet.IsChecked.Value;
            Boolean gate = ShowGate.IsChecked.Value;

            // Each piece is prepended to the statistic text, so the finished order is data set,
            // gate, name, description, scale and then statistic, each joined by & and a space
            // literal.
            String formula = "";

            formula = "\"" + SelectedStatistic.Value.Description() + "\"" + formula;
            if ( this.SelectedStatistic.Value.IsParameterStatistic() )
            {
                if ( name || description || scale )
                {
                    if ( scale )
                    {
                        formula = "\"" + this.SelectedParameter.Scale.Description() +"\" & " + Space + " & " + formula;
                    }

                    if ( description )
                    {
                        // Data set numbers in formulas are 1-based, e.g. Index 0 is written as 1.
                        formula = "PARAMETERDESCRIPTION(\"" + this.SelectedParameter.Measurement + "\", " + ( dsRef.Index + 1 ).ToString( CultureInfo.InvariantCulture ) + ") & " + Space + " & " + formula;
                    }

                    if ( name )
                    {
                        formula = "PARAMETERNAME(\"" + this.SelectedParameter.Measurement + "\", " + ( dsRef.Index + 1 ).ToString( CultureInfo.InvariantCulture ) + ") & " + Space + " & " + formula;
                    }
                }
            }

            // Example with data set and gate checked, gate G1 and Index 0: =, then "[" & quoted
            // data set label & "]" & " " & "[" & GATENAME("G1", 1) & "]" & " " & quoted statistic
            // description.
            if ( gate )
            {
                if ( SelectedGate != null )
                {
                    formula = OpenBracket + " & GATENAME(\"" + SelectedGate.Name + "\", " + ( dsRef.Index + 1 ).ToString( CultureInfo.InvariantCulture ) + ") & " + CloseBracket + " & " + Space + " & " + formula;
                }
                else
                {
                    formula = OpenBracket + " & \"" + Properties.Resources.Sheet_Ungated + "\" & " + CloseBracket + " & " + Space + " & " + formula;
                }
            }

            if ( dataSet )
            {
                formula = OpenBracket + " & \"" + String.Format( CultureInfo.CurrentCulture, Properties.Resources.Common_HeaderAndIndex, Properties.Resources.Common_DataSet, ( dsRef.Index + 1 ) ) + "\" & " + CloseBracket + " & " + Space + " & " + formula;
            }

            // The leading = marks the text as a formula, as in GetValueFormula.
            formula = "=" + formula;

            return formula;
        }

        private String GetValueFormula( DataSetRef dsRef )
        {
            // Builds the statistic's FunctionName followed by ("gate", "measurement", Scale, n);
            // e.g. no gate, a population statistic and Index 2 give the function name followed by
            // ("", 3).
            String formula = "=";
            formula += SelectedStatistic.Value.FunctionName();

            formula += "(";
            formula += "\"" + ( SelectedGate != null ? SelectedGate.Name : "" ) + "\", ";

            if ( SelectedStatistic.Value.IsParameterStatistic() )
            {
                // The scale is written as its enum name, not its Description as in GetNameFormula.
                formula += "\"" + SelectedParameter.Measurement + "\", " + SelectedParameter.Scale.ToString() + ", ";
            }

            formula += ( dsRef.Index + 1 ).ToString( CultureInfo.InvariantCulture ) + ")";

            return formula;
        }

        private void CheckBox_CheckedChanged( Object sender, RoutedEventArgs e )
        {
            // In the Both category a checkbox change only rewrites rows that already exist; in the
            // other categories UpdateModel regenerates the formula once the choice is complete.
            if ( this._resultCategory == InformationResultCategory.Both )
            {
                if ( RowCount > 0 )
                {
                    UpdateModel();
                }
            }
            else
            {
                UpdateModel();
            }
        }

        private void StatisticComboBoxSelectionChanged( Object sender, SelectionChangedEventArgs e )
        {
            if ( InitializingStatistics )
            {
                return;
            }

            // Reads the wrapper's enum value; the parameter items are rebuilt first because the
            // statistic decides whether parameters are offered.
            this.SelectedStatistic = ( CorrelationStatistic ) ( ( EnumDescriptionWrapper ) StatisticComboBox.SelectedItem ).Value;
            PopulateParameterMenuItems();
            UpdateModel();
        }

        private void GateComboBoxSelectionChanged( Object sender, SelectionChangedEventArgs e )
        {
            if ( InitializingGates )
            {
                return;
            }

            if ( GateComboBox.SelectedIndex == 0 )
            {
                SelectedGate = null;
            }
            else
            {
                // With all data sets chosen, the listed gate names are shared by every data set,
                // so the gate is looked up by name in the first one.
                DataSetRef dsRef = ( SelectedDataSet == null ) ? SourceEntry.Protocol.DataSetRefs.Find( 0 ) : SelectedDataSet;
                SelectedGate = GateComboBox.SelectedIndex == 0 ?
                    null :
                    SourceEntry.Protocol.Gates.Find( dsRef, GateComboBox.SelectedItem.ToString() );
            }

            UpdateModel();
        }

        private void DataSetComboBoxSelectionChanged( Object sender, SelectionChangedEventArgs e )
        {
            if ( InitializingDataSets )
            {
                return;
            }

            // Reverses the index mapping of PopulateDataSets: in the Both category index 0 means
            // all data sets and index n means the data set at n-1.
            if ( this._resultCategory == InformationResultCategory.Both )
            {
                SelectedDataSet = DataSetComboBox.SelectedIndex == 0 ? null : SourceEntry.Protocol.DataSetRefs.Find( DataSetComboBox.SelectedIndex - 1 );
            }
            else
            {
                SelectedDataSet = SourceEntry.Protocol.DataSetRefs.Find( DataSetComboBox.SelectedIndex );
            }

            // Gates and parameters are rebuilt before UpdateModel, so a gate or parameter missing
            // from the new data set is cleared before the formulas are built.
            PopulateGates();
            PopulateParameterMenuItems();
            UpdateModel();
        }

        private void MenuItemClicked( Object sender, RoutedEventArgs e )
        {
            // The handler is attached to the whole menu, so clicks from parent measurement items
            // and from scale items both arrive here, identified by e.Source.
            ClickableParentMenuItem item = e.Source as ClickableParentMenuItem;
            MenuItem menuItem = e.Source as MenuItem;
            // Both kinds of item carry a CompositeAxisSettings in Tag.
            SelectedParameter = menuItem.Tag as CompositeAxisSettings;

            // Clicking a parent selects its default-scale axis and checks the scale item with the
            // same name and scale, if there is one.
            if ( item != null )
            {
                foreach ( MenuItem subItem in item.Items )
                {
                    CompositeAxisSettings axis = subItem.Tag as CompositeAxisSettings;

                    if ( CompositeAxisSettings.MeasurementNameAndScaleComparer.Equals( axis, SelectedParameter ) )
                    {
                        CheckMenuItem( subItem );
                        break;
                    }
                }
            }
            else
            {
                CheckMenuItem( menuItem );
            }

            UpdateModel();

            // Marks the click handled so it goes no further.
            e.Handled = true;
        }

        /// <summary>
        /// Called via InformationSheet SelectionStateHandler for the specific
        /// case of IV being edited inside a Composition.
        /// </summary>
        public void DisableCombo()
        {
            this.ShowDataSet.Visibility = Visibility.Collapsed;
            this.ShowGate.Visibility = Visibility.Collapsed;
            // Removes the fourth item of the list built in CreateStatisticBox; the items after it
            // move up one place.
            this.StatisticComboBox.Items.RemoveAt( 3 );
        }

        private void UpdateUiForInformationSheet()
        {
            // The Value category produces only value formulas, so the label checkboxes have no
            // effect and are hidden.
            if ( this._resultCategory == InformationResultCategory.Value )
            {
                this.ShowDataSet.Visibility = Visibility.Collapsed;
                this.ShowGate.Visibility = Visibility.Collapsed;
                this.ShowDescription.Visibility = Visibility.Collapsed;
                this.ShowName.Visibility = Visibility.Collapsed;
                this.ShowScale.Visibility = Visibility.Collapsed;
            }
        }

        // This method extends to support 'Calculate On Statistic'. A new
        // event handler has been added so that the calling class can obtain
        // the generated formula.
        private void GetStatisticValue( InformationResultCategory ivType )
        {
            String formula = String.Empty;

            // One data set gives one formula; with all data sets, the per-data-set formulas below
            // are joined with no separator.
            if ( SelectedDataSet != null )
            {
                if ( ivType == InformationResultCategory.Description )
                {
                    formula = GetNameFormula( SelectedDataSet );
                }
                else if ( ivType == InformationResultCategory.Value )
                {
                    formula = GetValueFormula( SelectedDataSet );
                }

                // Notify any listeners that a formula has been generated.
                if ( this.ResultValueCalculated != null )
                {
                    this.ResultValueCalculated( formula );
                }
                return;
            }
           
            List<String> names = new List<String>();

            // Any other category leaves the list empty, so the event receives an empty string.
            if ( ivType == InformationResultCategory.Description )
            {
                for ( Int32 index = 0; index < SourceEntry.Protocol.DataSetRefs.Count; index++ )
                {
                    names.Add( GetNameFormula( SourceEntry.Protocol.DataSetRefs.Find( index ) ) );
                }
            }
            else if ( ivType == InformationResultCategory.Value )
            {
                for ( Int32 index = 0; index < SourceEntry.Protocol.DataSetRefs.Count; index++ )
                {
                    names.Add( GetValueFormula( SourceEntry.Protocol.DataSetRefs.Find( index ) ) );
                }
            }

            formula = String.Concat( names );

            // Notify any listeners that a formula has been generated.
            if ( this.ResultValueCalculated != null )
            {
                this.ResultValueCalculated( formula );
            }
        }

        /// <summary>
        /// Raised with the generated formula text for the Description and Value categories.
        /// </summary>
        public event Action<String> ResultValueCalculated;

        private void CheckMenuItem( MenuItem item )
        {
            // Keeps one scale item checked: the previous item is unchecked unless it is the same
            // item.
            if ( LastCheckedItem != null )
            {
                if ( item != LastCheckedItem )
                {
                    LastCheckedItem.IsChecked = false;
                }
            }
            item.IsChecked = true;
            LastCheckedItem = item;
        }
    }
}
