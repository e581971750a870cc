#region Using directives

using System;
using System.Linq;
using System.Windows;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Sheet.Actions.InformationEx;
using SELRODEX.Kaluza.UI.Sheet.Output;

using Layers = SELRODEX.Kaluza.Plot.Layers;

#endregion Using directives

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
	/// <summary>
	/// <para>
	/// Displays an editable list of information corresponding to the rows and columns defined in an 
	/// <see cref="InformationExPlot"/>
	/// </para>
	/// </summary>
	/// <seealso cref="InformationExPlot"/>
	/// <seealso cref="InformationExSheetItem"/>
	internal class InformationExPlotSheetItemPresenter : PlotSheetItemPresenter
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="InformationExPlotSheetItemPresenter"/> class.
		/// </summary>
		/// <param name="host">
		/// The host that is given control of this instance.
		/// </param>
		/// <param name="node">
		/// The <see cref="SheetItemNode"/> to which this instance is linked.
		/// </param>
		public InformationExPlotSheetItemPresenter(ISheetItemHost host, SheetItemNode node)
			: base(host, node)
		{
			TitleSettings = new PlotTitleSettings();
		}

		#endregion Constructors

		#region Event Handlers

		/// <summary>
		/// Called when this instance gets unlinked from the model.
		/// </summary>
		protected override void OnUnlinked(EventArgs e)
		{
			// Detach every grid handler so an unlinked presenter no longer turns grid edits into
			// model actions; the Plot setter does the same when the layer is replaced.
			if (Plot != null)
			{
				Plot.CellEditing -= OnShowEditExpressionPage;
				Plot.CellTextChanged -= OnCellTextChanged;
				Plot.ColumnWidthChanged -= OnColumnWidthChanged;
				Plot.DeleteSelectedRows -= OnDeleteSelectedRows;
				Plot.AppendNewEmptyRow -= OnAppendNewEmptyRow;
				_Plot = null;
			}

			base.OnUnlinked(e);
		}

		#endregion Event Handlers

		#region Methods

		private void ApplyPlotBorderSettings(PlotControl plot)
		{
			var borderBrush = Item.ShowBorders ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.Transparent;

			plot.PlotSurface.XAxis1.Line.Stroke = borderBrush;
			plot.PlotSurface.XAxis2.Line.Stroke = borderBrush;
			plot.PlotSurface.YAxis1.Line.Stroke = borderBrush;
			plot.PlotSurface.YAxis2.Line.Stroke = borderBrush;

			plot.PlotSurface.Title.ApplyTitleTextFormat(Item.TitleFormat);

			var plotArea = (InformationExPlot)plot.PlotSurface.PlotLayer;
			plotArea.ShowDataGridBorder = Item.ShowBorders;

			var xAxis1 = (LabeledAxis)plot.PlotSurface.XAxis1;
			xAxis1.ShowLabels = false;
		}

		private static void ApplyPlotFormattingSettings(PlotControl plot)
		{
			StatisticsPlot statistics = plot.StatisticsSurface.Plot;

			var settings = Properties.Settings.Default;
			statistics.FractionalNumberDecimalDigits = settings.User_Options_Statistics_Float_NumberDecimalPlaces;
			statistics.PercentValueDecimalDigits = settings.User_Options_Statistics_Percent_NumberDecimalPlaces;
			statistics.UseFractionalNumberGroupSeparator = settings.User_Options_Statistics_Float_UseThousandsSeparator;
			statistics.UseWholeNumberGroupSeparator = settings.User_Options_Statistics_Integer_UseThousandsSeparator;
		}

		private void ApplyPlotContextSettings(PlotControl plot)
		{
			InformationExSheetItem item = Item;

			var plotArea = (InformationExPlot)plot.PlotSurface.PlotLayer;
			plotArea.Context = item.InterpreterContext;
			plotArea.IsComputeEngineVisible = IsSheetItemDisplayed;
			plotArea.Tag = this;
		}

		private void OnShowEditExpressionPage(object sender, Layers.InformationExPlot.EditExpressionRoutedEventArgs e)
		{
			var plot = sender as InformationExPlot;
			if (plot == null)
			{
				return;
			}

			// Marking the event handled before the dialog opens keeps other handlers from also
			// reacting to the same cell edit.
			e.Handled = true;
			
			var cellEditor = new Layers.InformationExPlot.InformationExFormula(plot, e.FormulaExpression);
			int focusedCellRowIndex = e.FocusedCellRowIndex;
			int focusedCellColumnIndex = e.FocusedCellColumnIndex;
			var editExpressionPage = new EditExpressionPage(cellEditor, Host) {Owner = Application.Current.MainWindow};
			bool? updateFormulaExpression = editExpressionPage.ShowDialog();
			// ShowDialog returns null or false when the dialog is cancelled; only an explicit true
			// commits the new formula.
			if (updateFormulaExpression.HasValue && (bool)updateFormulaExpression)
			{
				string newCellFormula = editExpressionPage.tbExpression.Text;
				string oldCellFormula = Item.GetCellValue(focusedCellRowIndex, focusedCellColumnIndex);
				// An unchanged formula creates no action, so no empty step is added to the undo
				// history.
				if (StringEx.EqualOrdinal(oldCellFormula, newCellFormula))
				{
					return;
				}

				// The selection comes from the dialog's own state rather than from this presenter,
				// so the action records what the page had selected.
				var selection = editExpressionPage.CurrentState.SheetItemSelection;
				var action = new ModifyCellValueAction(selection, focusedCellRowIndex, focusedCellColumnIndex, newCellFormula);
				Host.Model.Execute(action);
			}
		}

		private void OnCellTextChanged(object sender, Layers.InformationExPlot.EditExpressionRoutedEventArgs e)
		{
			// Inline text edits follow the same rule as the dialog: an ordinal comparison, and no
			// action when the text is identical.
			e.Handled = true;

			string oldCellFormula = Item.GetCellValue(e.FocusedCellRowIndex, e.FocusedCellColumnIndex);
			if (StringEx.EqualOrdinal(oldCellFormula, e.FormulaExpression))
			{
				return;
			}

			var selection = new SheetItemSelection(this);
			var action = new ModifyCellValueAction(selection, e.FocusedCellRowIndex, e.FocusedCellColumnIndex, e.FormulaExpression);
			Model.Execute(action);
			return;
		}

		private void OnColumnWidthChanged(object sender, Layers.InformationExPlot.ColumnWidthChangedRoutedEventArgs e)
		{
			e.Handled = true;

			var selection = new SheetItemSelection(this);
			// All changed widths go into one action, so a single undo restores every column at
			// once.
			var action = new ChangeColumnWidthAction(selection, e.ColumnsWidthDictionary);
			Model.Execute(action);
		}

		private void OnDeleteSelectedRows(object sender, Layers.InformationExPlot.DeleteSelectedRowsEventArgs eventArgs)
		{
			var selection = new SheetItemSelection(this);
			// Row deletion and appending are always sent to the model as actions and never change
			// the grid directly, which keeps them undoable.
			var action = new DeleteSelectedRowsAction(selection, eventArgs.SelectedRowsIndexList);
			Model.Execute(action);
		}

		private void OnAppendNewEmptyRow(object sender, EventArgs e)
		{
			var selection = new SheetItemSelection(this);
			var action = new AppendEmptyRowAction(selection);
			Model.Execute(action);
		}

		private void ApplyPlotDataSettings(PlotControl plot)
		{
			var plotArea = (InformationExPlot)plot.PlotSurface.PlotLayer;
			// Assigning Plot here is what attaches the edit handlers, so the grid's events reach
			// the model only after data settings have been applied at least once.
			Plot = plotArea;
			// The result of applying the column definitions is passed on so the row data can be
			// applied with knowledge of whether the columns were just rebuilt.
			bool bAppliedColumnsDef = plotArea.ApplyColumnsDefinition(Item.ColumnDefinitions);
			plotArea.ApplyRowsData(bAppliedColumnsDef, Item.RowDataList);
		}

		private void ApplyPlotSelectedRowsSettings(PlotControl plot)
		{
			var plotArea = (InformationExPlot)plot.PlotSurface.PlotLayer;
			plotArea.UpdateSelectedRows(Item.SelectedRowsIndexList);
		}

		#endregion Methods

		#region Private Properties

		private PlotTitleSettings TitleSettings;

		/// <summary>
		/// Gets or sets the Plot associated to this control.  
		/// </summary>
		private InformationExPlot _Plot;
		public InformationExPlot Plot
		{
			get
			{
				return _Plot;
			}
			private set
			{
				// Rewiring only on a real change keeps each handler subscribed exactly once, so
				// one grid edit never executes the same action twice.
				if (!ReferenceEquals(_Plot, value))
				{
					if (_Plot != null)
					{
						_Plot.CellEditing -= OnShowEditExpressionPage;
						_Plot.CellTextChanged -= OnCellTextChanged;
						_Plot.ColumnWidthChanged -= OnColumnWidthChanged;
						_Plot.DeleteSelectedRows -= OnDeleteSelectedRows;
						_Plot.AppendNewEmptyRow -= OnAppendNewEmptyRow;
					}

					_Plot = value;

					if (_Plot != null)
					{
						_Plot.CellEditing += OnShowEditExpressionPage;
						_Plot.CellTextChanged += OnCellTextChanged;
						_Plot.ColumnWidthChanged += OnColumnWidthChanged;
						_Plot.DeleteSelectedRows += OnDeleteSelectedRows;
						_Plot.AppendNewEmptyRow += OnAppendNewEmptyRow;
					}
				}
			}
		}

		#endregion Private Properties

		#region Protected Properties

		/// <summary>
		/// Gets the <see cref="InformationExSheetItem"/> to which this presenter is linked.
		/// </summary>
		/// <value>
		/// An instance of type <see cref="InformationExSheetItem"/> that represents the 
		/// <see cref="SheetItemNode"/> to which this presenter is linked.
		/// </value>
		public new InformationExSheetItem Item
		{
			get
			{
				return Node.Item as InformationExSheetItem;
			}
		}

		#endregion Protected Properties

		#region Presenter Members

		/// <summary>
		/// Creates the <see cref="BaseSheetItemView"/> that presents the model object to which
		/// this instance is linked.
		/// </summary>
		/// <returns>
		/// An instance of type <see cref="BaseSheetItemView"/> linked to this presenter 
		/// that displays the information it contains.
		/// </returns>
		protected internal override BaseSheetItemView CreateView()
		{
			return PlotSheetItemView.AcquireView();
		}

		/// <summary>
		/// Creates the primary interaction tool required by this instance.
		/// When an instance is created to print a sheet it returns a <c>null</c> reference.
		/// </summary>
		protected internal override Common.BaseTool CreateInteractionTool()
		{
			switch (Host.InteractionMode)
			{
				case InteractionMode.Interactive:
					return new InformationExPlotSheetItemInteractionTool(View);
				case InteractionMode.Print:
					return null;
				default:
					// Any interaction mode other than interactive or print is treated as an error.
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Gets a value that specifies whether the <see cref="SheetItemPresenter"/> 
		/// supports selection of the indicated tool type.
		/// </summary>
		/// <value>
		/// <c>true</c> if the <see cref="SheetItemPresenter"/> supports selection of the indicated tool 
		/// type; <c>false</c> otherwise.
		/// </value>
		public override bool SupportsActiveTool
		{
			get
			{
				return Host.CurrentSheetToolType == SheetTool.Selection;
			}
		}

		/// <summary>
		/// Updates the properties that characterize this instance from the model.
		/// </summary>
		protected override void UpdatePropertiesFromModel()
		{
			((SheetItem) Item).Accept(TitleSettings);
            base.UpdatePropertiesFromModel();

		}

		/// <summary>
		/// Applies sheet item settings to the specified <see cref="PlotControl"/>.
		/// </summary>
		/// <param name="plot">
		/// The <see cref="PlotControl"/> to which the settings are to be applied.
		/// </param>
		protected internal override void ApplyPlotSettings(PlotControl plot)
		{
			// The data grid should appear on this plot.
			plot.PlotType = PlotType.InformationEx;

			// Rollover and highlight apply only in interactive mode, so a printed sheet shows
			// neither.
			plot.IsRolloverEnabled = Host.InteractionMode == InteractionMode.Interactive; // Can't rollover when printing
			plot.Highlight = Item.IsSelected && (Host.InteractionMode == InteractionMode.Interactive); // Can't highlight when printing!

			// No-wrap titles are used only when the option is on and the host is a report sheet.
			var noWrap = Properties.Settings.Default.User_Options_Title_NoWrap_In_ReportSheet &&
				(Host as ReportSheetPresenter) != null;
			TitleSettings.ApplySettings(plot, noWrap); 

			// QC plot sheets show cell text raw; other sheets keep the layer's default text
			// handling.
			if (Host.Sheet.IsQCPlotSheet)
			{
				var plotArea = (InformationExPlot)plot.PlotSurface.PlotLayer;
				plotArea.TextHandlingMode = Layers.InformationExPlot.TextHandlingModes.PlainText;
			}

			// Data settings come after context settings so the rows are loaded while the
			// interpreter context and engine visibility are already set; the selected rows are
			// applied last because they index into those rows.
			ApplyPlotBorderSettings(plot);
			ApplyPlotFormattingSettings(plot);
			ApplyPlotContextSettings(plot);
			ApplyPlotDataSettings(plot);
			ApplyPlotSelectedRowsSettings(plot);

			base.ApplyPlotSettings(plot);
		}

		/// <summary>
		/// Applies statistics font settings to the specified <see cref="PlotControl"/>.
		/// </summary>
		/// <param name="plot">
		/// The <see cref="PlotControl"/> to which the statistics settings are to be applied.
		/// </param>
		protected internal override void ApplyStatisticsFontSetting(PlotControl plot)
		{}

		#endregion Presenter Members

		#region Exporting

		/// <summary>
		/// Exports the statistics data of the sheet item.
		/// </summary>
		/// <remarks>
		/// Do not use for this sheet item, which returns a null.
		/// </remarks>
		public override StatisticsAccumulationInput ExportStatistics()
		{
			return null;
		}

		/// <summary>
		/// Exports the information data of the sheet item.
		/// </summary>
		public override StatisticsAccumulationInput ExportInformation()
		{
			// The exported grid is copied cell by cell into a new array of the same size, so the
			// returned input does not share the layer's array.
			string[,] exportedGridValues = View.PlotDisplay.PlotSurface.PlotLayer.Export(true);
			int lengthRows = exportedGridValues.GetLength(0);
			int lengthColumns = exportedGridValues.GetLength(1);
			var exportedInformation = new string[lengthRows, lengthColumns];

			for (int row = 0; row < lengthRows; row++)
			{
				for (int col = 0; col < lengthColumns; col++)
				{
					exportedInformation[row, col] = exportedGridValues[row, col];
				}
			}

			// The statistics part is left null because this item exports only information.
			var exportedStatisticsAccumulation = new StatisticsAccumulationInput(exportedInformation, null);
			return exportedStatisticsAccumulation;
		}

		/// <summary>
		/// Exports the comparison data of the sheet item.
		/// </summary>
		/// <remarks>
		/// Do not use for this sheet item, which returns a null.
		/// </remarks>
		public override StatisticsAccumulationInput ExportComparison()
		{
			return null;
		}

		#endregion Exporting
	}
}
