/*
 * Provides the edit page of the sheet's radial menu. Update stores the current selection, sets
 * which rows and export buttons are shown and enabled, and then EnableControls binds a view model
 * and adjusts the export data button for histogram or statistics selections. The export click
 * handlers build a file-name prefix from the exporting gate or data set, ask for a CSV path
 * through a save dialog, and write label/value rows plus optional table data with CsvWriter.
 * Histogram export fetches bin data from the compute engine by swapping in a completion handler,
 * waiting on the engine, and reading the stored Data property. The export handlers dereference
 * _CurrentState without a null check, so they depend on Update having stored a selection first.
 */
namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	using SELRODEX.Kaluza.Core;
	using SELRODEX.Kaluza.Compute;
	using SELRODEX.Kaluza.Model;
	using SELRODEX.Kaluza.Plot;
	using SELRODEX.Kaluza.UI.Common;
	using SELRODEX.Kaluza.UI.Common.Utilities;
	using SELRODEX.Kaluza.UI.Sheet.Output;
    using SELRODEX.Kaluza.UI.Properties;
    using SELRODEX.Kaluza.UI.Sheet.SheetItems;
	using System.Collections.Generic;

	/// <summary>
	/// Interaction logic for EditPage.xaml
	/// </summary>
	public partial class EditPage : System.Windows.Controls.UserControl, IRadialPage
	{
		/// <summary>
		/// Relative image paths for the two export icons; they are loaded once in the constructor
		/// and swapped onto ExportImage by EnableControls depending on the selection type.
		/// </summary>
		private const string ExportHistImagePath = "/Kaluza.UI;Component/Common/Images/32x32/exportHistogram.png";
		private const string ExportStatImagePath = "/Kaluza.UI;Component/Common/Images/32x32/exportSheet.png";

		/// <summary>
		/// Either field is null if its image failed to load, because LoadImage discards the
		/// exception; ExportImage then shows no image.
		/// </summary>
		private readonly ImageSource _exportHistImageSource;
		private readonly ImageSource _exportStatSource;
		/// <summary>
		/// The selection last passed to Update; it may be null, and most members below read it.
		/// </summary>
		private SelectionState _CurrentState;
		/// <summary>
		/// Created on the first EnableControls call that has a non-null state and kept as the
		/// DataContext; later calls only replace its CurrentState.
		/// </summary>
		private EditPageForInformationExVM InfoExViewModel
		{
			get;
			set;
		}

		#region Construction
		/// <summary>
		/// Initializes a new instance of the EditPage class
		/// </summary>
		public EditPage()
		{
			this.InitializeComponent();
			this._exportHistImageSource = LoadImage(ExportHistImagePath);
			this._exportStatSource = LoadImage(ExportStatImagePath);
		}

		/// <summary>
		/// Builds a BitmapImage from a relative or absolute URI; any exception from creating it is
		/// discarded and null is returned instead.
		/// </summary>
		private ImageSource LoadImage(string source)
		{
			ImageSource imageSource = null;
			try
			{
				imageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(source, UriKind.RelativeOrAbsolute));
			}
			catch
			{
			}
			return imageSource;
		}
		#endregion Construction

		#region IRadialMenuPage Methods
		/// <summary>
		/// Update the control with the new state.
		/// </summary>
		/// <param name="state">The current state of the application.</param>
		public void Update(SelectionState state)
		{
			this._CurrentState = state;
			// In acquisition mode the second row, the divider and paste-as-link are hidden, and
			// the export buttons keep whatever state they had; EnableControls still runs below.
			if (Common.ApplicationState.CurrentState.IsAcquisition)
			{
				this.Row2.Visibility = Visibility.Collapsed;
				this.Divider.Visibility = Visibility.Collapsed;
				this._PasteAsLinkButton.Visibility = Visibility.Collapsed;
			}
			else
			{
				// The second row and divider show only for exactly one selected sheet item; a null
				// state, no items or two items collapse them.
				Visibility visibility = (this._CurrentState == null || this._CurrentState.SheetItems.Count != 1) ? Visibility.Collapsed : Visibility.Visible;
				this.Row2.Visibility = visibility;
				this.Divider.Visibility = visibility;
				// Visibility and enabled state come from the properties further down, each of
				// which re-checks the single-item rule.
				this.ExportCompensationDataButton.IsEnabled = this.CanEnableExport;
				this.ExportDataButton.Visibility = this.CanVisibleExport ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
				this.ExportDataButton.IsEnabled = this.EnableDataExport;
				this.ExportStatisticsButton.Visibility = this.ExportStatisticsVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
				this.ExportStatisticsButton.IsEnabled = this.EnableStatisticExport;
				// Both paste buttons receive the mouse position as their command parameter, or
				// null when no state was given.
				this._PasteAsLinkButton.CommandParameter = (this._CurrentState == null) ? null : state.MousePosition;
				this._PasteButton.CommandParameter = this._PasteAsLinkButton.CommandParameter;
			}

			this.EnableControls();
		}

        /// <summary>
        /// Does nothing when no state is stored. Otherwise it binds the view model and, for
        /// histogram or statistics selections, relabels the shared export data button and switches
        /// its icon.
        /// </summary>
        private void EnableControls()
        {
            if (this._CurrentState != null)
            {
                if (InfoExViewModel == null)
                {
                    InfoExViewModel = new EditPageForInformationExVM(this._CurrentState);
                    this.DataContext = InfoExViewModel;
                }
                this.InfoExViewModel.CurrentState = this._CurrentState;
                if (this._CurrentState.SelectionType == SelectionType.Histogram)
                {
                    this.ExportDataText.Text = SELRODEX.Kaluza.UI.Properties.Resources.Common_ExportHistogramData;
                    this.ExportDataButton.ToolTip = SELRODEX.Kaluza.UI.Properties.Resources.Common_ExportHistogramData;
                    this.ExportImage.Source = this._exportHistImageSource;

                    // The histogram is reached through the view tree: the first selected wrapper,
                    // its element as an AdornerDecorator, whose child Decorator holds the
                    // PlotSheetItemView. Any of these casts throws InvalidCastException if the
                    // tree is shaped differently.
                    SheetItem item = this._CurrentState.SheetItems[0].Item;
                    ISheetItemHost sheetItemHost = this._CurrentState.Host;
                    SheetBaseView view = ((SELRODEX.Kaluza.UI.Sheet.SheetBasePresenter)sheetItemHost).View;

                    NodeWrapper nodeWrapper = view.SelectedItemWrappers[0];
                    RegularNodeWrapper regularNodeWrapper = (RegularNodeWrapper)nodeWrapper;
                    PlotSheetItemView itemView = (PlotSheetItemView)((Decorator)((System.Windows.Documents.AdornerDecorator)regularNodeWrapper.Element).Child).Child;
                    Histogram histogram = itemView.PlotDisplay.PlotSurface.PlotLayer as Histogram;
                    // Looks up the compute engine for the plotted histogram; ExportHistogramData
                    // makes the same lookup before fetching bin data.
                    IComputeEngineProtocolDataItem engine = ComputeEngineDataManager.Find(histogram);
                    // With no engine this overrides the IsEnabled value set from EnableDataExport
                    // in Update, because EnableControls runs after it.
                    if (engine == null)
                    {
                        this.ExportDataButton.IsEnabled = false;
                    }
                    else
                    {
                        this.ExportDataButton.IsEnabled = this.EnableDataExport;
                    }
                }
                else if (this._CurrentState.SelectionType == SelectionType.Statistics)
                {
                    this.ExportDataText.Text = SELRODEX.Kaluza.UI.Properties.Resources.Common_ExportStatisticsData;
                    this.ExportDataButton.ToolTip = SELRODEX.Kaluza.UI.Properties.Resources.Common_ExportStatisticsData;
                    this.ExportImage.Source = this._exportStatSource;
                }
            }
        }
		#endregion IRadialMenuPage Methods

		#region Methods
		/// <summary>
		/// Returns the selected gate when exactly one is selected, otherwise the input gate of the
		/// first sheet item, which callers treat as possibly null. Requires a stored state with at
		/// least one sheet item.
		/// </summary>
		private Gate ExportingGate
		{
			get
			{
				if (this._CurrentState.Gates.Count == 1)
				{
					return this._CurrentState.Gates[0];
				}
				return RadialMenuUtilities.GetInputGate(this._CurrentState.SheetItems[0].Item);
			}
		}

		/// <summary>
		/// Uses the exporting gate's data set when a gate exists, else the data set reference of
		/// the first sheet item.
		/// </summary>
		private DataSetRef ExportingDataSet
		{
			get
			{
				Gate exportingGate = this.ExportingGate;
				if (exportingGate != null)
				{
					return exportingGate.DataSetRef;
				}
				return ExtensionMethods.GetDataSetRef(this._CurrentState.SheetItems[0].Item);
			}
		}

		/// <summary>
		/// Enables compensated export for one sheet item with no annotations or markers in three
		/// cases: one gate and no constraints; one constraint, no gates, and a hinged, quadrant,
		/// staggered or vertical selection; or no gates and a histogram, radar, scatter or tree
		/// plot. Every other combination returns false.
		/// </summary>
		private bool CanEnableExport
		{
			get
			{
				if (this._CurrentState == null || this._CurrentState.SheetItems.Count != 1)
				{
					return false;
				}
				if (this._CurrentState.Annotations.Count > 0 || this._CurrentState.Markers.Count > 0)
				{
					return false;
				}
				if (this._CurrentState.Gates.Count == 1 && this._CurrentState.GateConstraints.Count == 0)
				{
					// True only when the gate's IsValid is null; for example, a single selected
					// gate whose IsValid is non-null disables the button.
					return (null != this.ExportingGate.IsValid) ? false : true;
				}
				if (this._CurrentState.GateConstraints.Count == 1 && this._CurrentState.Gates.Count == 0)
				{
					if (this._CurrentState.SelectionType == SelectionType.Hinged || this._CurrentState.SelectionType == SelectionType.Quadrant || this._CurrentState.SelectionType == SelectionType.Staggered || this._CurrentState.SelectionType == SelectionType.Vertical)
					{
						// With no selected gate, ExportingGate falls back to the sheet item's
						// input gate; an item with no input gate enables export.
						if (this.ExportingGate != null)
						{
							return (null != this.ExportingGate.IsValid) ? false : true;
						}
						return true;
					}
				}
				if (this._CurrentState.Gates.Count == 0 && (this._CurrentState.SelectionType == SelectionType.Histogram || this._CurrentState.SelectionType == SelectionType.Radar || this._CurrentState.SelectionType == SelectionType.Scatter || this._CurrentState.SelectionType == SelectionType.Tree))
				{
					// Same input-gate check as above: a non-null IsValid on the input gate
					// disables export, and a missing input gate enables it.
					if (this.ExportingGate != null)
					{
						return (null != this.ExportingGate.IsValid) ? false : true;
					}
					return true;
				}
				return false;
			}
		}

		#endregion Methods

		#region "IRadialMenuPage Implementation"
		#region IRadialMenuPage Properties

		/// <summary>
		/// Text to display on the tab.
		/// </summary>
		public string Header
		{
			get
			{
				return Properties.Resources.Sheet_EditTab;
			}
		}

		/// <summary>
		/// Path to the icon to display on the tab.
		/// </summary>
		public string IconPath
		{
			get
			{
				// An absolute pack URI, unlike the relative paths used for the export icons.
				return "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/edit.png";
			}
		}
		#endregion IRadialMenuPage Properties
		#endregion

		/// <summary>
		/// Saves the selected sheet item as an image; does nothing unless exactly one item is
		/// selected.
		/// </summary>
		private void SaveAsImageClick(object sender, RoutedEventArgs e)
		{
			if (this._CurrentState == null || this._CurrentState.SheetItems.Count != 1)
			{
				return;
			}

			if (this._CurrentState.SheetItems.Count == 1)
			{
				SheetItemImageUtilities.SaveImage(this._CurrentState.SheetItems[0]);
			}
		}

		/// <summary>
		/// Prefers the exporting gate; with no gate it falls back to the overload taking the data
		/// set from ExportingDataSet.
		/// </summary>
		private void ExportCompensationDataButton_Click(object sender, RoutedEventArgs e)
		{
			Gate exportingGate = this.ExportingGate;
			if (exportingGate != null)
			{
				ExportDataUtilities.ExportCompensatedEventData(exportingGate);
				return;
			}
			ExportDataUtilities.ExportCompensatedEventData(this.ExportingDataSet);
		}

		/// <summary>
		/// Only acts for cell cycle selections, which is the only case in which
		/// ExportStatisticsVisible shows this button.
		/// </summary>
		private void ExportStatisticsButton_Click(object sender, RoutedEventArgs e)
		{
			if (this._CurrentState.SelectionType == SelectionType.CellCycle)
			{
				String fileName = GenearateOutputFileName();
				ExportCellCycleStatistics(fileName);
			}
		}

		/// <summary>
		/// Writes one CSV of label/value rows for the selected cell cycle plot: data set, parameter
		/// and input gate, then counts, means, percentages, CV and G2/G1 ratio, with no table data.
		/// Any failure, including a null item from the cast, is rethrown as a KaluzaException that
		/// names the file.
		/// </summary>
		private void ExportCellCycleStatistics(String filename)
		{
			try
			{
				ISheetItemHost sheetItemHost = this._CurrentState.Host;
				CellCyclePlotSheetItem item = this._CurrentState.SheetItems[0].Item as CellCyclePlotSheetItem;
				string title = Properties.Resources.Common_CellCycle;
				// The resource suffix is appended to the prefix from GenearateOutputFileName to
				// form the dialog's suggested name; once this line has run, the catch reports the
				// extended name.
				filename += Properties.Resources.CellCycle_Export_StatData;
				FileDialogUtilities.Result result = FileDialogUtilities.ShowSaveDialog(title, filename, new List<FileType> { FileType.CSV }, string.Empty);
				// Cancelling the dialog ends the export without writing anything.
				if (!result.OK)
				{
					return;
				}
				string strDataSetCol = CsvFormatter.FormatExportString(PlotConstants.DataSetColumnTitle, true);
				string strDataSetName = CsvFormatter.FormatExportString(item.DataSetRef.DataSet.DisplayName, true);
				string strColName = CsvFormatter.FormatExportString(Properties.Resources.ExportHistogramData_ParameterName, true);
				string strFormattedDescription = CsvFormatter.FormatExportString(item.Axis.Measurement.Description, true);
				string strInputGate = CsvFormatter.FormatExportString(Properties.Resources.ExportHistogramData_InputGateName, true);
				string inputGateString;
				// Ungated selections write the Common_Ungated resource text as the gate value,
				// while a named gate goes through CsvFormatter.
				if (item.InputGate == null)
				{
					inputGateString = Properties.Resources.Common_Ungated;
				}
				else
				{
					inputGateString = CsvFormatter.FormatExportString(item.InputGate.Name, true);
				}
				string strTotalCellNum = CsvFormatter.FormatExportString(Properties.Resources.Export_CellCycleAllEvents, true);
				// Values are written with their parameterless ToString, unlike histogram bins,
				// which use two decimals.
				string totals = item.AllEvents.ToString();
				string strDiploid = CsvFormatter.FormatExportString(Properties.Resources.Export_CellDiploid, true);
				string diploid = item.Diploid.ToString();
				string strG1Mean = CsvFormatter.FormatExportString(Properties.Resources.Export_CellCycleG1Mean, true);
				string G1Mean = item.G1Mean.ToString();
				string strG2Mean = CsvFormatter.FormatExportString(Properties.Resources.Export_CellCycleG2Mean, true);
				string G2Mean = item.G2Mean.ToString();
				string strG1 = CsvFormatter.FormatExportString(Properties.Resources.Export_CellCycleG1Percentage, true);
				string G1 = item.G1Percentage.ToString();
				string strG2 = CsvFormatter.FormatExportString(Properties.Resources.Export_CellCycleG2Percentage, true);
				string G2 = item.G2Percentage.ToString();
				string strS = CsvFormatter.FormatExportString(Properties.Resources.Export_CellCycleSPercentage, true);
				string S = item.SPercentage.ToString();
				string strCV = CsvFormatter.FormatExportString(Properties.Resources.Export_CellCycleCV, true);
				string cv = item.CV.ToString();
				string strG2G1 = CsvFormatter.FormatExportString(Properties.Resources.Export_CellCycleG2G1Ratio, true);
				string g2g1 = item.G2G1Ratio.ToString();
				// Each inner pair is one label/value entry handed to CsvWriter as RowPerfixs, in
				// the order listed here.
				String[,] rowPrefixes = new string[,] { { strDataSetCol, strDataSetName }, { strColName, strFormattedDescription }, { strInputGate, inputGateString }, { strTotalCellNum, totals }, { strDiploid, diploid }, { strG1Mean, G1Mean }, { strG2Mean, G2Mean },
                                                        {strG1, G1},{strG2,G2},{strS,S},{strCV,cv},{strG2G1,g2g1}};
				CsvWriter writer = new CsvWriter
				{
					TableData = null,
					RowPerfixs = rowPrefixes
				};
				// Only the first chosen path is written.
				writer.Write(result.Paths[0]);
			}
			catch
			{
				throw new KaluzaException(CommonMessages.ExportDataFailedError(filename));
			}
		}
		/// <summary>
		/// Builds the shared name prefix first, then dispatches on selection type; other types do
		/// nothing, although the prefix is still computed.
		/// </summary>
		private void ExportDataButton_Click(object sender, RoutedEventArgs e)
		{
			String fileName;
			fileName = this.GenearateOutputFileName();

			if (this._CurrentState.SelectionType == SelectionType.Histogram)
			{
				this.ExportHistogramData(fileName);
			}
			else if (this._CurrentState.SelectionType == SelectionType.Statistics)
			{
				this.ExportStatisticsData(fileName);
			}
		}

		/// <summary>
		/// Exports the statistics legend table: three label/value rows for protocol, sheet and data
		/// set, followed by the table from LegendPlot.GetExportTableData. Failures, including a
		/// plot layer that is not a LegendPlot, surface as a KaluzaException.
		/// </summary>
		private void ExportStatisticsData(String fileName)
		{
			try
			{
				ISheetItemHost sheetItemHost = this._CurrentState.Host;
				StatisticsSheetItem item = this._CurrentState.SheetItems[0].Item as StatisticsSheetItem;
				// Casting the host to SheetBasePresenter and walking down to the PlotSheetItemView
				// follows the same path as EnableControls.
				SheetBaseView view = ((SheetBasePresenter)sheetItemHost).View;
				NodeWrapper nodeWrapper = view.SelectedItemWrappers[0];
				RegularNodeWrapper regularNodeWrapper = (RegularNodeWrapper)nodeWrapper;
				PlotSheetItemView itemView = (PlotSheetItemView)((Decorator)((System.Windows.Documents.AdornerDecorator)regularNodeWrapper.Element).Child).Child;
				LegendPlot legendPlot = itemView.PlotDisplay.PlotSurface.PlotLayer as LegendPlot;

				fileName += SELRODEX.Kaluza.UI.Properties.Resources.Common_StatisticsData;

				string title = SELRODEX.Kaluza.UI.Properties.Resources.Common_ExportData;
				SELRODEX.Kaluza.UI.Common.FileDialogUtilities.Result savePath = SELRODEX.Kaluza.UI.Common.FileDialogUtilities.ShowSaveDialog(title, fileName, new List<FileType> { FileType.CSV }, string.Empty);

				if (!savePath.OK)
				{
					return;
				}
				
				string strHeaderPrefix = CsvFormatter.FormatExportString(SELRODEX.Kaluza.UI.Properties.Resources.Sheet_StatsExportHeaderPrefix, true);
				string formattedTitle = CsvFormatter.FormatExportString(item.Protocol.Name, true);

				string strSheetHeader = CsvFormatter.FormatExportString(SELRODEX.Kaluza.UI.Properties.Resources.Sheet_StatsExportSheetHeader, true);
				string formattedSheetName = CsvFormatter.FormatExportString(sheetItemHost.Sheet.Name, true);

				string strDataSetCol = CsvFormatter.FormatExportString(PlotConstants.DataSetColumnTitle, true);
				string strDataSetName = CsvFormatter.FormatExportString(item.DataSetRef.DataSet.DisplayName, true);

				String[,] rowPrefixes = new string[,] { { strHeaderPrefix, formattedTitle }, { strSheetHeader, formattedSheetName }, { strDataSetCol, strDataSetName} };
				String[,] tableData = legendPlot.GetExportTableData();

				CsvWriter writer = new CsvWriter
				{
					TableData = tableData,
					RowPerfixs = rowPrefixes
				};
				writer.Write(savePath.Paths[0]);
			}
			catch
			{
				throw new KaluzaException(SELRODEX.Kaluza.UI.Common.CommonMessages.ExportDataFailedError(fileName));
			}
		}

		/// <summary>
		/// Asks for a CSV path, then pulls bin counts synchronously from the compute engine and
		/// writes them as a one-column table under four label/value rows.
		/// </summary>
		private void ExportHistogramData(String filename)
		{
			try
			{
				ISheetItemHost sheetItemHost = this._CurrentState.Host;
				HistogramPlotSheetItem item = this._CurrentState.SheetItems[0].Item as HistogramPlotSheetItem;
				SheetBaseView view = ((SheetBasePresenter)sheetItemHost).View;
				NodeWrapper nodeWrapper = view.SelectedItemWrappers[0];
				RegularNodeWrapper regularNodeWrapper = (RegularNodeWrapper)nodeWrapper;
				PlotSheetItemView itemView = (PlotSheetItemView)((Decorator)((System.Windows.Documents.AdornerDecorator)regularNodeWrapper.Element).Child).Child;
				string title = SELRODEX.Kaluza.UI.Properties.Resources.Common_ExportData;
				filename += SELRODEX.Kaluza.UI.Properties.Resources.Common_HistogramData;
				FileDialogUtilities.Result savePath = FileDialogUtilities.ShowSaveDialog(title, filename, new List<FileType> { FileType.CSV }, string.Empty);
				if (!savePath.OK)
				{
					return;
				}
				string strDataSetCol = CsvFormatter.FormatExportString(PlotConstants.DataSetColumnTitle, true);
				string strDataSetName = CsvFormatter.FormatExportString(item.DataSetRef.DataSet.DisplayName, true);
				string strColName = CsvFormatter.FormatExportString(SELRODEX.Kaluza.UI.Properties.Resources.ExportHistogramData_ParameterName, true);
				string formattedDescription = CsvFormatter.FormatExportString(item.Axis.Measurement.Description, true);
				// Joins the CSV-formatted parameter description and the axis scale description
				// with a space; the scale text itself is not passed through CsvFormatter.
				string strScale = String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}", formattedDescription, item.Axis.Scale.Description());
				string strInputGate = CsvFormatter.FormatExportString(Properties.Resources.ExportHistogramData_InputGateName, true);
				string inputGateString;
				if (item.InputGate != null)
				{
					inputGateString = CsvFormatter.FormatExportString(item.InputGate.Name, true);
				}
				else
				{
					inputGateString = CsvFormatter.FormatExportString(Properties.Resources.Common_Ungated, true);
				}
				string strBinRow = CsvFormatter.FormatExportString(Properties.Resources.ExportHistogramData_TotalBinData, true);
				// The total bin row has an empty value; the bin values follow as table data.
				String[,] rowPrefixes = new string[,] { { strDataSetCol, strDataSetName }, { strColName, strScale }, { strInputGate, inputGateString }, { strBinRow, string.Empty } };
				Histogram histogram = itemView.PlotDisplay.PlotSurface.PlotLayer as Histogram;
				IComputeEngineProtocolDataItem engine = ComputeEngineDataManager.Find(histogram);
				// With no engine the method returns after the dialog was accepted and writes no
				// file; EnableControls disables the button in this case.
				if (engine == null)
				{
					return;
				}
				// The completion handler is swapped in, the fetch started, and the call blocks on
				// the analysis engine's Wait before the handler is reset. Data is read only after
				// both steps and holds whatever arguments the handler last stored.
				ComputeEngineDataManager.ReplaceGetDataCompletedEvent(engine, this.ComputeEngineGetDataCompleted);
				engine.GetDataAsync();
				engine.Protocol.Analysis.Engine.Wait();
				ComputeEngineDataManager.ResetGetDataCompletedEvent(engine);
				ComputeEngineGetDataCompletedEventArgs data = this.Data;
				int[] histData = data.GetData();
				HistogramData newHist = new HistogramData
				{
					ClipChannels = histogram.ClipChannels,
					FilterWidth = histogram.FilterWidth,
					IsPercentScale = (histogram.AxisScale == BinScale.Percent),
					Smooth = histogram.Smooth,
					AxisScaleMargin = histogram.ScaleMargin,
					ColorMode = histogram.ColorMode,
					Opacity = histogram.Opacity
				};
				newHist.Load(histData);
				// One row per value of newHist.Data, one column. Each value gets two decimals in
				// the current culture, so 3.14159 becomes 3.14, or 3,14 in cultures that use a
				// comma separator.
				String[,] tableData = new String[newHist.Data.Count, 1];
				for (int i = 0; i < newHist.Data.Count; i++)
				{
					tableData[i, 0] = newHist.Data[i].ToString("F2");
				}
				CsvWriter writer = new CsvWriter
				{
					TableData = tableData,
					RowPerfixs = rowPrefixes
				};
				writer.Write(savePath.Paths[0]);
			}
			catch (Exception)
			{

				throw new KaluzaException(CommonMessages.ExportDataFailedError(filename));
			}
		}

		/// <summary>
		/// Builds a name prefix with a trailing space from the exporting gate's data set identifier
		/// and gate name, or from the data set identifier and the Common_Ungated text. For
		/// identifier DS1 and gate G1 the result is "DS1 G1 ", to which the export methods append
		/// their suffix.
		/// </summary>
		private String GenearateOutputFileName()
		{
			string fileName = String.Empty;
			Gate gate = this.ExportingGate;

			if (gate != null)
			{
				string ID = gate.DataSetRef.DataSet.GetFileSafeDataSetIdentifier();
				string GateName = gate.Name.GetFileSafeString();
				fileName = String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1} ", ID, GateName);
			}
			else
			{
				string ID = this.ExportingDataSet.DataSet.GetFileSafeDataSetIdentifier();
				string GateName = Properties.Resources.Common_Ungated;
				fileName = String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1} ", ID, GateName);
			}
			return fileName;
		}


		/// <summary>
		/// Stores the completed event's arguments in Data, ignoring senders that are not engines or
		/// whose engine is already disposed.
		/// </summary>
		private void ComputeEngineGetDataCompleted(object sender, ComputeEngineGetDataCompletedEventArgs e)
		{
			IComputeEngineProtocolDataItem dataItem = sender as IComputeEngineProtocolDataItem;
			if (dataItem == null)
			{
				return;
			}
			if (dataItem.IsDisposed)
			{
				return;
			}
			this.Data = e;
		}

		/// <summary>
		/// Shows the export data button for one selected sheet item with no annotations, markers or
		/// gates, and a histogram or statistics selection.
		/// </summary>
		public Boolean CanVisibleExport
		{
			get
			{
				if (this._CurrentState == null || this._CurrentState.SheetItems.Count != 1)
				{
					return false;
				}
				if (this._CurrentState.Annotations.Count > 0 || this._CurrentState.Markers.Count > 0)
				{
					return false;
				}
				if (this._CurrentState.Gates.Count == 0 && (this._CurrentState.SelectionType == SelectionType.Histogram || this._CurrentState.SelectionType == SelectionType.Statistics))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Same rule as CanVisibleExport, but true only for cell cycle selections.
		/// </summary>
		public Boolean ExportStatisticsVisible
		{
			get
			{
				if (this._CurrentState == null || this._CurrentState.SheetItems.Count != 1)
				{
					return false;
				}
				if (this._CurrentState.Annotations.Count > 0 || this._CurrentState.Markers.Count > 0)
				{
					return false;
				}

				if (this._CurrentState.Gates.Count == 0 && (this._CurrentState.SelectionType == SelectionType.CellCycle))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Enabled when the button is visible and the item is a cell cycle plot whose axis has a
		/// measurement.
		/// </summary>
		public Boolean EnableStatisticExport
		{
			get
			{
				if ((!this.ExportStatisticsVisible))
				{
					return false;
				}
				SheetItem sheetItem = this._CurrentState.SheetItems[0].Item;
				if (this._CurrentState.SelectionType == SelectionType.CellCycle)
				{
					CellCyclePlotSheetItem cycleItem = sheetItem as CellCyclePlotSheetItem;
					if (cycleItem == null || cycleItem.Axis.Measurement == null)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Histogram exports also need a HistogramPlotSheetItem with an axis measurement;
		/// statistics selections are enabled whenever the button is visible.
		/// </summary>
		public Boolean EnableDataExport
		{
			get
			{
				if (!this.CanVisibleExport)
				{
					return false;
				}
				SheetItem sheetItem = this._CurrentState.SheetItems[0].Item;
				if (this._CurrentState.Gates.Count == 0 && this._CurrentState.SelectionType == SelectionType.Histogram)
				{
					HistogramPlotSheetItem histItem = sheetItem as HistogramPlotSheetItem;
					if (histItem == null || histItem.Axis.Measurement == null)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Set by ComputeEngineGetDataCompleted and read by ExportHistogramData after it waits on
		/// the engine.
		/// </summary>
		public ComputeEngineGetDataCompletedEventArgs Data { get; set; }
	}
}
