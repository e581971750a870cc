namespace SELRODEX.Kaluza.UI.Sheet {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Threading;
  using System.Globalization;
  using SELRODEX.Kaluza.Core;
  using SELRODEX.Kaluza.Model;
  using SELRODEX.Kaluza.Plot;
  using SELRODEX.Kaluza.UI.Common;
  using SELRODEX.Kaluza.UI.Common.Controls;
  using SELRODEX.Kaluza.UI.Common.Resources;
  using SELRODEX.Kaluza.UI.Properties;
  using SELRODEX.Kaluza.UI.Sheet.Actions;
  using SELRODEX.Kaluza.UI.Sheet.RadialMenu;
  using SELRODEX.Kaluza.UI.Sheet.SheetItems;
  using Grid = System.Windows.Controls.Grid;

	internal class QCStatisticsMenu {
		const string OpenBracket = "\"[\"";

		const string CloseBracket = "\"]\"";

		const string Space = "\" \"";

		/// <summary>
		/// The menu for this class.
		/// </summary>
		EnhancedContextMenu Menu;

		/// <summary>
		/// The combo box containing the data sets.
		/// </summary>
		ComboBox DataSetComboBox;

		/// <summary>
		/// The combo box containing the gates.
		/// </summary>
		ComboBox GateComboBox;

		/// <summary>
		/// The combo box containing the statistics.
		/// </summary>
		ComboBox StatisticComboBox;

		/// <summary>
		/// Whether or not the data set should be shown.
		/// </summary>
		CheckBox ShowDataSet;

		/// <summary>
		/// Whether or not the gate should be showm.
		/// </summary>
		CheckBox ShowGate;

		/// <summary>
		/// Whether or not the measurement name should be shown.
		/// </summary>
		CheckBox ShowName;

		/// <summary>
		/// Whether or not the measurement description should be shown.
		/// </summary>
		CheckBox ShowDescription;

		/// <summary>
		/// Whether or not the measurement scale should be shown.
		/// </summary>
		CheckBox ShowScale;

		/// <summary>
		/// The panel containing the gate and the data set check boxes.
		/// </summary>
		StackPanel DescriptionPanel;

		/// <summary>
		/// The panel containing the check boxes for the measurement options.
		/// </summary>
		StackPanel ParameterDescriptionPanel;

		/// <summary>
		/// Contains the worklist entry for the connection.
		/// </summary>
		WorklistEntry SourceEntry;

		/// <summary>
		/// The last item checked in the menu for the parameters.
		/// </summary>
		MenuItem LastCheckedItem;

		/// <summary>
		/// Whether or not to show the data set selection.
		/// </summary>
		bool ShowDataSetSelection;

		/// <summary>
		/// The original values object when the menu was opened.
		/// </summary>
        SheetItemSelection Selection;

		/// <summary>
		/// The currently selected data set.
		/// </summary>
		DataSetRef SelectedDataSet;
		
		/// <summary>
		/// The currently selected gate.
		/// </summary>
		Gate SelectedGate;

		/// <summary>
		/// The currently selected gate name.
		/// </summary>
		string SelectedGateName;
		
		/// <summary>
		/// The currently selected statistic.
		/// </summary>
		CorrelationStatistic? SelectedStatistic;

		/// <summary>
		/// The currently selected parameter.
		/// </summary>
		CompositeAxisSettings SelectedParameter;

        private static bool IsShowDataSetCheckedProtocol = false;

        private static bool IsShowDataSetCheckedComposite = true;

        private static bool IsShowNameChecked = false;

        private static bool IsShowScaleChecked = false;

        private static bool IsShowGateChecked = true;

        private static bool IsShowDescriptionChecked = true;

        AnalysisModel Model;

        int RowCount;

        bool InitializingStatistics;
        bool InitializingGates;
        bool InitializingDataSets;

      private readonly InformationResultCategory _resultCategory;

      /// <summary>
			/// Initializes a new instance of the <see cref="QCStatisticsMenu"/> class.
			/// </summary>
			/// <param name="state"></param>
			/// <param name="movable"></param>
			/// <param name="showDataSetSelection"></param>
      private QCStatisticsMenu(RadialMenu.SelectionState state, bool movable, bool showDataSetSelection) {
			if (state == null) {
				throw new ArgumentNullException("state");
			}
			Selection = state.SheetItemSelection;
			Model = state.Host.Model;
			SourceEntry = state.Host.WorklistEntry;
			ShowDataSetSelection = showDataSetSelection;
			// The initial selection is the first data set, not "all data sets".
			SelectedDataSet = SourceEntry.Protocol.DataSetRefs.Find(0);
			SelectedStatistic = null;

			Menu = new EnhancedContextMenu();
			Menu.AdditionalContent = SetupGrid();
			Menu.ShowAdditionalContent = true;
			Menu.IsMovable = movable;
			Menu.AdditionalContentTitle = Resources.Sheet_InformationAddStatisticMenuTitle;
			Menu.MenuTitle = "";
			Menu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(MenuItemClicked));
			Menu.Closed += new RoutedEventHandler(Menu_Closed);
			//settings saved from previous opening of "Add Statistic" menu
            if (SourceEntry.ContainerType == ContainerType.Protocol)
                ShowDataSet.IsChecked = IsShowDataSetCheckedProtocol;
            else
                ShowDataSet.IsChecked = IsShowDataSetCheckedComposite;
			ShowDescription.IsChecked = IsShowDescriptionChecked;
			ShowName.IsChecked = IsShowNameChecked;
			ShowScale.IsChecked = IsShowScaleChecked;
			ShowGate.IsChecked = IsShowGateChecked;
        _resultCategory = InformationResultCategory.Both;
        }

        public QCStatisticsMenu(RadialMenu.SelectionState state, bool movable, bool showDataSetSelection, InformationResultCategory resultCategory)
          : this(state, movable, showDataSetSelection)
        {
            _resultCategory = resultCategory;
        }



        void Menu_Closed(object sender, RoutedEventArgs e) {
        //remember setting for next opening of menu
        if (SourceEntry.ContainerType == ContainerType.Protocol)
                IsShowDataSetCheckedProtocol = (bool)ShowDataSet.IsChecked;
            else
                IsShowDataSetCheckedComposite = (bool)ShowDataSet.IsChecked;
			// The casts to bool assume the check boxes are two-state. A null IsChecked would throw
			// here.
			IsShowDescriptionChecked = (bool)ShowDescription.IsChecked;
			IsShowGateChecked = (bool)ShowGate.IsChecked;
			IsShowNameChecked = (bool)ShowName.IsChecked;
			IsShowScaleChecked = (bool)ShowScale.IsChecked;
            // The check boxes belong to this instance, but the static settings outlive it.
            // Unhooking stops later check changes from reaching UpdateModel on a closed menu.
            UnhookCheckBoxes();
            // RowCount 0 means the last action executed only removed rows, so the table ends as it
            // was before the removal. That final removal is undone here; rows still written stay,
            // and -1 (nothing executed) is left alone.
            if (RowCount == 0)
            {
                Model.Undo(false);
                
            }
		}

		/// <summary>
		/// Creates the data set box.
		/// </summary>
		void CreateDataSetBox() {
			DataSetComboBox = new ComboBox {Focusable = false};
			DataSetComboBox.SelectionChanged += new SelectionChangedEventHandler(DataSetComboBoxSelectionChanged);
			if (!ShowDataSetSelection) {
				DataSetComboBox.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Creates the statistic box.
		/// </summary>
		void CreateStatisticBox() {
			StatisticComboBox = new ComboBox {Focusable = false};
			StatisticComboBox.SelectionChanged += new SelectionChangedEventHandler(StatisticComboBoxSelectionChanged);
			StatisticComboBox.Items.Clear();
			StatisticComboBox.DisplayMemberPath = "Description";
			StatisticComboBox.SelectedValuePath = "Value";
			// Names that share a value (AbsoluteCount = AbsCnt) give one item.
			foreach (CorrelationStatistic item in Enum.GetValues(typeof(CorrelationStatistic)).Cast<CorrelationStatistic>().Distinct()) {
				// LinearFit is never offered as a statistic here.
				if (item != CorrelationStatistic.LinearFit) {
					StatisticComboBox.Items.Add(new EnumDescriptionWrapper(item, item.Description()));
				}
			}
		}

		/// <summary>
		/// Creates the gate box.
		/// </summary>
		void CreateGateBox() {
			GateComboBox = new ComboBox {Focusable = false};
			GateComboBox.SelectionChanged += new SelectionChangedEventHandler(GateComboBoxSelectionChanged);
		}
        
		static CheckBox SetupCheckBox(string content) {
			CheckBox check = new CheckBox();
			var textBlock = new TextBlock();
			textBlock.Text = content;
			textBlock.VerticalAlignment = VerticalAlignment.Center;
			check.Content = textBlock;
			return check;
		}

		/// <summary>
		/// Creates the description panel.
		/// </summary>
		void CreateDescriptionPanel() {
			ShowDataSet = SetupCheckBox(Resources.Sheet_ShowDataSet);
			ShowGate = SetupCheckBox(Resources.Sheet_ShowGate);
			DescriptionPanel = new StackPanel {Orientation = Orientation.Horizontal};
			DescriptionPanel.Children.Add(ShowDataSet);
			DescriptionPanel.Children.Add(ShowGate);
		}

		/// <summary>
		/// Creates the paramater description panel.
		/// </summary>
		void CreateParameterDescriptionPanel() {
			ShowName = SetupCheckBox(Resources.Sheet_ShowName);
			ShowDescription = SetupCheckBox(Resources.Sheet_ShowDescription);
			ShowScale = SetupCheckBox(Resources.Sheet_ShowScale);
			ParameterDescriptionPanel = new StackPanel {Orientation = Orientation.Horizontal};
		}

		/// <summary>
		/// Adds an element to the grid in the specified location.
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="element"></param>
		/// <param name="row"></param>
		/// <param name="column"></param>
		/// <param name="columnSpan"></param>
		static void AddToGrid(Grid grid, UIElement element, int row, int column, int columnSpan) {
			Grid.SetRow(element, row);
			Grid.SetColumn(element, column);
			Grid.SetColumnSpan(element, columnSpan);
			grid.Children.Add(element);
		}

		/// <summary>
		/// Setup the additional content grid.
		/// </summary>
		/// <returns></returns>
		System.Windows.Controls.Grid SetupGrid() {
			CreateDataSetBox();
			CreateGateBox();
			CreateStatisticBox();
			CreateDescriptionPanel();
			CreateParameterDescriptionPanel();
			HookCheckBoxes();
			var grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(0, GridUnitType.Auto)});
			grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
			for (int i = 0; i < 6; ++i) {
				grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)});
			}
			var dataSetDescription = new TextBlock {Text = Resources.Sheet_InputDataSet};
			if (!ShowDataSetSelection) {
				dataSetDescription.Visibility = Visibility.Hidden;
			}
			var gateDescription = new TextBlock {Text = Resources.Sheet_InputGate};
			var statisticDescription = new TextBlock {Text = Resources.Sheet_GateStatLabel};
			AddToGrid(grid, dataSetDescription, 1, 0, 1);
			AddToGrid(grid, gateDescription, 2, 0, 1);
			AddToGrid(grid, statisticDescription, 3, 0, 1);
			AddToGrid(grid, DataSetComboBox, 1, 1, 1);
			AddToGrid(grid, GateComboBox, 2, 1, 1);
			AddToGrid(grid, StatisticComboBox, 3, 1, 1);
			AddToGrid(grid, DescriptionPanel, 0, 0, 2);
			AddToGrid(grid, ParameterDescriptionPanel, 5, 0, 2);
			var paramAxisDescription = new TextBlock {Text = Resources.Sheet_Parameter};
			paramAxisDescription.Style = AllStyles.FindGlobalResource<Style>("TitleText");
			AddToGrid(grid, paramAxisDescription, 4, 0, 2);
			return grid;
		}

		/// <summary>
		/// Subscribes for the description checkbox changes.
		/// </summary>
		void HookCheckBoxes() {
			ShowDataSet.Checked += new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowDataSet.Unchecked += new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowDescription.Checked += new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowDescription.Unchecked += new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowName.Checked += new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowName.Unchecked += new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowGate.Checked += new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowGate.Unchecked += new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowScale.Checked += new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowScale.Unchecked += new RoutedEventHandler(CheckBox_CheckedChanged);
		}

		/// <summary>
		/// Unsubscribes for the description checkbox changes. 
		/// </summary>
		void UnhookCheckBoxes() {
			ShowDataSet.Checked -= new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowDataSet.Unchecked -= new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowDescription.Checked -= new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowDescription.Unchecked -= new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowName.Checked -= new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowName.Unchecked -= new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowGate.Checked -= new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowGate.Unchecked -= new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowScale.Checked -= new RoutedEventHandler(CheckBox_CheckedChanged);
			ShowScale.Unchecked -= new RoutedEventHandler(CheckBox_CheckedChanged);
		}

		/// <summary>
		/// Displays the menu.
		/// </summary>
		/// <param name="parent">The owner of the menu.</param>
		/// <param name="desiredPlacement">Where the menu would like to be displayed.</param>
		public void Display(FrameworkElement parent, PlacementMode desiredPlacement) {
			Display(parent, desiredPlacement, String.Empty);
		}

		/// <summary>
		/// Displays the menu.
		/// </summary>
		/// <param name="parent">The owner of the menu.</param>
		/// <param name="desiredPlacement">Where the menu would like to be displayed.</param>
		/// <param name="menuName">The name of the menu (so that the correct position can be used.</param>
		public void Display(FrameworkElement parent, PlacementMode desiredPlacement, string menuName) {
	    // Deferred at Input priority so the combo boxes, statistic and parameter items are rebuilt
	    // before the popup opens. RowCount is reset to -1 first, so no rows have been written yet
	    // for this opening and an unconfigured first change writes nothing.
	    Menu.Dispatcher.BeginInvoke(DispatcherPriority.Input,
	                                new System.Action(
	                                  () => {
	                                  	RowCount = -1;
	                                  	Menu.Name = menuName;
	                                  	PopulateDataSets();
	                                  	PopulateGates();
	                                  	SetupStatistics();
	                                    PopulateParameterMenuItems();
	                                    Menu.Placement = desiredPlacement;
	                                    Menu.PlacementTarget = parent;
	                                    Menu.IsOpen = true;
	                                  	
	                                  }));
	  }

		/// <summary>
		/// Generates the column header for a specific parameter and data set.
		/// </summary>
		/// <param name="axis">The axis to use.</param>
		/// <param name="dsRef">The data set to use.</param>
		/// <returns>The column header.</returns>
		static string GenerateColumnHeader(CompositeAxisSettings axis, DataSetRef dsRef) {
			string description="";
			
			if (dsRef == null) {				
				description = axis.Description;
			} else if (axis.IsValidForDataSet(dsRef)) {
				description = axis.GetMeasurementForDataSet(dsRef).Description;
			} else {
				description = "";
			}
			if (String.IsNullOrEmpty(description)) {
				return axis.Measurement;
			}
			// When the description equals the measurement name it is not repeated.
			if (String.Compare(axis.Measurement, description, StringComparison.CurrentCulture) == 0) {
				return axis.Measurement;
			}
			return String.Format(CultureInfo.CurrentCulture, Resources.Common_HeaderAndValue, axis.Measurement, description);
		}

		/// <summary>
		/// Adds an instructional message menu to the context menu.
		/// </summary>
		/// <param name="header">The message to add.</param>
		void AddInstructionMenuItem(string header) {
			MenuItem menuItem = new MenuItem {Header = header, IsEnabled = false};
			this.Menu.Items.Add(menuItem);
		}

		/// <summary>
		/// Populate the top menu items.
		/// </summary>
		void PopulateParameterMenuItems() {
			this.Menu.Items.Clear();
			ParameterDescriptionPanel.Visibility = Visibility.Hidden;
			if (StatisticComboBox.SelectedValue == null) {
				AddInstructionMenuItem(Resources.Sheet_ChooseStatisticInstructions);
				return;
			}
			// Population statistics take no parameter, so the parameter list and its label options
			// stay hidden.
			if (((CorrelationStatistic)StatisticComboBox.SelectedValue).IsPopulationStatistic()) {
				AddInstructionMenuItem(Resources.Sheet_PopulationStatisticNoParameter);
				return;
			}
			LoadParameters();
		}

		/// <summary>
		/// Returns the name of all measurements available in a protocol.
		/// </summary>
		/// <param name="protocol"></param>
		/// <returns></returns>
		IEnumerable<string> GetAllMeasurementNames(Protocol protocol) {
			// Measurement.NameComparer collapses the same measurement name across data sets into
			// one entry. Measurements that are not valid are excluded.
			HashSet<string> measurementSet = new HashSet<string>(Measurement.NameComparer);
			foreach (DataSetRef dsRef in protocol.DataSetRefs) {
				foreach (Measurement m in dsRef.Protocol.Measurements.Where(M => M.IsValid)) {
					measurementSet.Add(m.Name);
				}
			}
			return measurementSet;
		}

		/// <summary>
		/// Get the description for a measurement in a protocol.
		/// </summary>
		/// <param name="measurementName"></param>
		/// <param name="protocol"></param>
		/// <returns></returns>
		string Description(string measurementName, Protocol protocol) {
			if (string.IsNullOrEmpty(measurementName)) {
				return string.Empty;
			}
			Measurement outIvm = null;
			foreach (var dsRef in protocol.DataSetRefs) {
				var protocolMeasurements = dsRef.Protocol.Measurements;
				outIvm = protocolMeasurements.FirstOrDefault(m => m.Name == measurementName && m.IsValid);
				if (outIvm != null) {
					break;
				}
			}
			// A name with no valid measurement gives null, which Header treats like an empty
			// description and shows the bare name.
			return outIvm != null? outIvm.Description : null;
		}

		/// <summary>
		/// Gets the header for a specific measurement name using the protocol to get the description.
		/// </summary>
		/// <param name="measurement"></param>
		/// <param name="protocol"></param>
		/// <returns></returns>
		string Header(string measurement, Protocol protocol) {
			string description = Description(measurement, protocol);
			if (String.Compare(measurement, description, StringComparison.CurrentCulture) == 0 || String.IsNullOrEmpty(description)) {
				return measurement;
			}
			return String.Format(CultureInfo.CurrentCulture, Resources.Common_HeaderAndValue, measurement, description);
		}

		/// <summary>
		/// Loads the parameters into the menu.
		/// </summary>
		void LoadParameters() {
			// Measurements are read only from the first worklist entry's protocol. With an empty
			// worklist no items are added, so the menu is left empty.
			if (Model.Worklist.Count < 1) {
				return;
			}
			bool checkedParameterFound = false;
			Protocol protocol = Model.Worklist[0].Protocol;
			IEnumerable<string> measurementNames = GetAllMeasurementNames(protocol);
			IEnumerable<CompositeAxisSettings> list = measurementNames.Select(M => new CompositeAxisSettings(protocol, M, Scale.Logicle));
			foreach (CompositeAxisSettings axisCheck in list) {
				CompositeAxisSettings axisSettings = new CompositeAxisSettings(protocol, axisCheck.Measurement, axisCheck.DefaultScale);
				// Time and sort-index measurements get a single item with no scale choices. Other
				// measurements get linear, log and bilogarithmic children.
				if (axisSettings.IsTimeMeasurementAnyDataSet || axisSettings.IsSortIndexMeasurementAnyDataSet) {
					MenuItem item = new MenuItem {Header = Header(axisCheck.Measurement, protocol), StaysOpenOnClick = true, Tag = axisSettings};
					Menu.Items.Add(item);
				} else {
					ClickableParentMenuItem item = new ClickableParentMenuItem {Header = Header(axisCheck.Measurement, protocol), StaysOpenOnClick = true, Tag = axisSettings};
					Menu.Items.Add(item);
					var scales = new List<Scale>();
					scales.Add(Scale.Linear);
					scales.Add(Scale.Log);
					scales.Add(Scale.Logicle);
					foreach (Scale scale in scales) {
						MenuItem childItem = new MenuItem();
						CompositeAxisSettings localSettings = new CompositeAxisSettings(protocol, axisCheck.Measurement, scale);
						childItem.Header = LabelUtilities.GenerateLabel(localSettings, true, false, true);
						// The previous parameter stays checked if the same name and scale still
						// exist. Otherwise the selection is dropped below, so IsConfigured becomes
						// false.
						if (CompositeAxisSettings.MeasurementNameAndScaleComparer.Equals(localSettings, SelectedParameter)) {
							childItem.IsChecked = true;
							checkedParameterFound = true;
							LastCheckedItem = childItem;
						}
						childItem.StaysOpenOnClick = true;
						childItem.Tag = localSettings;
						item.Items.Add(childItem);
					}
				}
			}
			if (!checkedParameterFound) {
				SelectedParameter = null;
			}
			if (Menu.Items.Count == 0) {
				AddInstructionMenuItem(Resources.Sheet_AxisMenu_NoParameters);
			} else {
				ParameterDescriptionPanel.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Setup the statistics area.
		/// </summary>
		void SetupStatistics() {
			InitializingStatistics = true;
			try {
				if (SelectedStatistic != null) {
					StatisticComboBox.SelectedValue = SelectedStatistic.Value;
				} else {
					StatisticComboBox.SelectedValue = null;
				}
			}
			finally {
				InitializingStatistics = false;
			}
		}

		/// <summary>
		/// Populates the gate combo box, and setup the currently selected item.
		/// </summary>
		void PopulateGates() {
			InitializingGates = true;
			try {
				string currentSelection = Resources.Sheet_Ungated;
				GateComboBox.Items.Clear();
				GateComboBox.Items.Add(Resources.Sheet_Ungated);
				// Gates are listed by name and a duplicate name is added only once. The "Ungated"
				// entry always sits at index 0, which the gate handler treats as no gate.
				foreach (Gate gate in SourceEntry.Protocol.Gates.AllGates) {
					if (!GateComboBox.Items.Contains(gate.Name)) {
						GateComboBox.Items.Add(gate.Name);
						if (SelectedGateName != null && SelectedGateName.Equals(gate.Name)) {
							currentSelection = gate.Name;
						}
					}
				}
				GateComboBox.SelectedItem = currentSelection;
				// A selected gate that is not found under the current protocol falls back to
				// Ungated and is cleared.
				if (currentSelection == Resources.Sheet_Ungated && (SelectedGate != null || SelectedGateName != null)) {
					SelectedGate = null;
					SelectedGateName = null;
				}
			}
			finally {
				InitializingGates = false;
			}
		}

		/// <summary>
		/// Populates the data set combo box, and setup the current selection.
		/// </summary>
		void PopulateDataSets() {
			InitializingDataSets = true;
			try {

            DataSetComboBox.Items.Clear();
            
            if (this._resultCategory == InformationResultCategory.Both)
               DataSetComboBox.Items.Add( Resources.Sheet_Information_AllDataSets);
					
            foreach (DataSetRef dsRef in SourceEntry.Protocol.DataSetRefs) {
                DataSetComboBox.Items.Add(PlotTitleSettings.GenerateDataSetTitleText(dsRef));
            }
            // Index 0 is "all data sets" only when that entry was added, which happens only in
            // Both mode. In Value or Description mode data set indices are not offset.
            int indexOffset = this._resultCategory == InformationResultCategory.Both ? 1 : 0;
            DataSetComboBox.SelectedIndex = SelectedDataSet == null ? 0 : SelectedDataSet.Index + indexOffset;
			}
			finally {
				InitializingDataSets = false;
			}
		}

		/// <summary>
		/// Gets the flag that indicates whether the menu has been setup correctly.
		/// </summary>
		bool IsConfigured {
			// A population statistic needs no parameter. A parameter statistic also needs a chosen
			// measurement and scale before any formula can be built.
			get { return SelectedStatistic != null && (!SelectedStatistic.Value.IsParameterStatistic() || SelectedParameter != null); }
		}

		/// <summary>
		/// Remove all the rows and add them back.
		/// </summary>
		void UpdateModel() {
			bool shouldDelete = !IsConfigured;
			// RowCount -1 means nothing has been written since Display. An unconfigured state then
			// has no rows to remove, so the empty edit action is skipped.
			if (RowCount == -1) {
				if (shouldDelete) return;
			}
            // In Value or Description mode the formula text goes to ResultValueCalculated and the
            // information table is never edited, so RowCount stays -1 for the whole opening.
            if (_resultCategory == InformationResultCategory.Value || _resultCategory == InformationResultCategory.Description)
            {
                if (shouldDelete) return;
                GetStatisticValue(_resultCategory);
                return;
            }

			// The configuration became incomplete after rows were written. Replacing RowCount rows
			// with empty lists removes them, and RowCount 0 records that an action ran but left no
			// rows.
			if (shouldDelete) {
				var act=new EditMultipleInformationTableRowsAction(Selection, new List<string>(), new List<string>(), RowCount);
				Model.Execute(act);
				RowCount = 0;
				return;
			}
			if (SelectedDataSet != null) {
				// One data set gives exactly one label/value row. Passing the previous RowCount
				// lets the action replace the rows written by the last change instead of
				// appending.
				var act = new EditMultipleInformationTableRowsAction(Selection, new List<string> {GetNameFormula(SelectedDataSet)}, new List<string> {GetValueFormula(SelectedDataSet)}, RowCount);
				Model.Execute(act);
				RowCount = 1;
			}
			else {
				//Gate accross all data sets
				List<string> ndc = new List<string>();
				List<string> vdc = new List<string>();
				// All data sets gives one row per data set, in DataSetRefs order, so RowCount
				// equals DataSetRefs.Count. For example, 3 data sets write 3 label rows and 3
				// value rows.
				for (int i = 0; i < SourceEntry.Protocol.DataSetRefs.Count; i++) {
					ndc.Add(GetNameFormula(SourceEntry.Protocol.DataSetRefs.Find(i)));
					vdc.Add(GetValueFormula(SourceEntry.Protocol.DataSetRefs.Find(i)));
				}
				EditMultipleInformationTableRowsAction act = new EditMultipleInformationTableRowsAction(Selection, ndc, vdc, RowCount);
				Model.Execute(act);
				RowCount = ndc.Count;
			}
		}

		/// <summary>
		/// Gets the name formula for the given parameters.
		/// </summary>
		/// <param name="dsRef"></param>
		/// <returns></returns>
		string GetNameFormula(DataSetRef dsRef) {
			bool showName = (bool)ShowName.IsChecked;

			bool showDescription = (bool)ShowDescription.IsChecked;
			bool showScale = (bool)ShowScale.IsChecked;
			bool showDataSet = (bool)ShowDataSet.IsChecked;
			bool showGate = (bool)ShowGate.IsChecked;
			string formula = "";
			// The label is built right to left by prepending: statistic, then scale, description,
			// name, gate, data set. With every option on, the result reads "[data set n] [gate]
			// name description scale statistic".
			formula = "\"" + SelectedStatistic.Value.Description() + "\"" + formula;
			if (SelectedStatistic.Value.IsParameterStatistic()) {
				if (showName || showDescription || showScale) {
					if (showScale) {
						formula = "\"" + SelectedParameter.Scale.Description() + "\" & \" \" & " + formula;
					}
					if (showDescription) {
						// Data set numbers in formulas are 1-based, so Index 0 is written as 1.
						// InvariantCulture keeps the digits independent of the locale.
						formula = "PARAMETERDESCRIPTION(\"" + SelectedParameter.Measurement + "\", " + (dsRef.Index + 1).ToString(CultureInfo.InvariantCulture) + ") & \" \" & " + formula;
					}
					if (showName) {
						formula = "PARAMETERNAME(\"" + SelectedParameter.Measurement + "\", " + (dsRef.Index + 1).ToString(CultureInfo.InvariantCulture) + ") & \" \" & " + formula;
					}
				}
			}
			if (showGate) {
				if (string.IsNullOrEmpty(SelectedGateName)) {
					// With no gate selected, the localized Ungated text is embedded literally
					// rather than through GATENAME.
					formula = "\"[\" & \"" + Resources.Sheet_Ungated + "\" & \"]\" & \" \" & " + formula;
				} else {
                    formula = "\"[\" & GATENAME(\"" + SelectedGateName + "\", " + (dsRef.Index + 1).ToString(CultureInfo.InvariantCulture) + ") & \"]\" & \" \" & " + formula;
				}
			}
			if (showDataSet) {
				formula = "\"[\" & \"" + string.Format(CultureInfo.CurrentCulture, Resources.Common_HeaderAndIndex, Resources.Common_DataSet, dsRef.Index + 1) + "\" & \"]\" & \" \" & " + formula;
			}
			formula = "=" + formula;
			return formula;
		}

		/// <summary>
		/// Gets the value formula for the given parameters.
		/// </summary>
		/// <param name="dsRef"></param>
		/// <returns></returns>
		string GetValueFormula(DataSetRef dsRef) {
			string formula = "=";
			formula += SelectedStatistic.Value.FunctionName() + "(";
			// The empty string stands for ungated in the value formula.
			formula += "\"" + (String.IsNullOrEmpty(SelectedGateName) ? "" : SelectedGateName) + "\", ";
			if (SelectedStatistic.Value.IsParameterStatistic()) {
				// The scale is written through Scale's ToString, unquoted, between the measurement
				// name and the data set number.
				formula += "\"" + SelectedParameter.Measurement + "\", " + SelectedParameter.Scale + ", ";
			}
			formula += (dsRef.Index + 1).ToString(CultureInfo.InvariantCulture) + ")";
			return formula;
		}

		/// <summary>
		/// Causes the grid to be updated when a check box is changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void CheckBox_CheckedChanged(object sender, RoutedEventArgs e) {
			// Option changes rewrite the label rows only after rows exist. Before that they are
			// applied on the next write.
			if (RowCount > 0) {
				UpdateModel();
			}
		}
		


		/// <summary>
		/// Called when the statistic combo box changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void StatisticComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (InitializingStatistics) {
				return;
			}
			SelectedStatistic = (CorrelationStatistic)((EnumDescriptionWrapper)StatisticComboBox.SelectedItem).Value;
			PopulateParameterMenuItems();
			UpdateModel();
		}

		/// <summary>
		/// Called when the gate changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void GateComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (InitializingGates) {
				return;
			}
			// Index 0 is the Ungated entry, so a null gate name makes the value formula pass an
			// empty gate string.
			SelectedGateName = GateComboBox.SelectedIndex == 0 ? null : GateComboBox.SelectedItem.ToString();
			UpdateModel();
		}

		/// <summary>
		/// Called when the data set is changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void DataSetComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (InitializingDataSets) {
				return;
			}
			// In Both mode index 0 maps to null, meaning every data set, and other indices map to
			// DataSetRefs at index - 1. For example, index 2 maps to Find(1), the second data set.
			// In Value or Description mode indices map to DataSetRefs directly.
			if (this._resultCategory == InformationResultCategory.Both) {
				this.SelectedDataSet = DataSetComboBox.SelectedIndex == 0 ? null : this.SourceEntry.Protocol.DataSetRefs.Find(DataSetComboBox.SelectedIndex - 1);
			} else {
				this.SelectedDataSet = this.SourceEntry.Protocol.DataSetRefs.Find(DataSetComboBox.SelectedIndex);
			}
			// The gate and parameter lists are rebuilt before the model update so that a selection
			// that no longer exists is cleared before formulas are generated.
			PopulateGates();
			PopulateParameterMenuItems();
			UpdateModel();
		}

		/// <summary>
		/// Called when the user clicks a "child" item, in other words a setting item underneath the parameter.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void MenuItemClicked(object sender, RoutedEventArgs e) {
			var parent = e.Source as ClickableParentMenuItem;
			MenuItem clicked = e.Source as MenuItem;
			SelectedParameter = clicked.Tag as CompositeAxisSettings;
			if (parent != null) {
				DataSetRef dsRef = SelectedDataSet;
				// The parent was clicked directly. For a time measurement its own check is
				// toggled; otherwise the child matching its settings is checked.
				bool isTimeMeasurement = SelectedParameter.IsTimeMeasurementForDataSet(dsRef);
				if (!isTimeMeasurement) {
					foreach (MenuItem item in parent.Items) {
						CompositeAxisSettings i = item.Tag as CompositeAxisSettings;
						if (CompositeAxisSettings.MeasurementNameAndScaleComparer.Equals(i, SelectedParameter)) {
							CheckMenuItem(item);
							break;
						}
					}
				}
				else {
					parent.IsChecked = !parent.IsChecked;
				}
			}
			else {
				CheckMenuItem(clicked);
			}
			// Handled stops this click from also reaching outer handlers as a routed event.
			e.Handled = true;
			
			UpdateModel();
		}

        public void DisableCombo()
        {
            ShowDataSet.Visibility = Visibility.Hidden;
            ShowGate.Visibility = Visibility.Hidden;
            StatisticComboBox.Items.RemoveAt(3);
        }


        void GetStatisticValue(InformationResultCategory ivType)
        {
            string text = string.Empty;


            if (SelectedDataSet != null)
            {
                if (ivType == InformationResultCategory.Description)
                {
                    text = GetNameFormula(SelectedDataSet);
                }
                else if (ivType == InformationResultCategory.Value)
                {
                    text = GetValueFormula(SelectedDataSet);
                }

                if (ResultValueCalculated != null)
                    ResultValueCalculated(text);
            }
            else
            {
                List<string> formula = new List<string>();

                if (ivType == InformationResultCategory.Description)
                {
                    for (int i = 0; i < SourceEntry.Protocol.DataSetRefs.Count; i++)
                    {
                        formula.Add(GetNameFormula(SourceEntry.Protocol.DataSetRefs.Find(i)));
                    }
                }
                else if (ivType == InformationResultCategory.Value)
                {
                    for (int i = 0; i < SourceEntry.Protocol.DataSetRefs.Count; i++)
                    {
                        formula.Add(GetValueFormula(SourceEntry.Protocol.DataSetRefs.Find(i)));
                    }
                }

                text = string.Concat(formula);
                if (ResultValueCalculated != null)
                    ResultValueCalculated(text);
            }
        }


        public event Action<string> ResultValueCalculated;






		/// <summary>
		/// The method unchecks the last item checked before checking the current item.
		/// </summary>
		/// <param name="item">The item to twitch the check.</param>
		void CheckMenuItem(MenuItem item) {
			// Only one parameter item is checked at a time across all parent items.
			if (LastCheckedItem != null && item != LastCheckedItem) {
				LastCheckedItem.IsChecked = false;
			}
			item.IsChecked = true;
			LastCheckedItem = item;
		}
	}
}
