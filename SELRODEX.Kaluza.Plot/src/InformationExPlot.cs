/*
 * Hosts an editable WPF DataGrid on the plot canvas whose cells hold formula text, evaluates those
 * formulas against an interpreter context, and reports user edits, width changes, selection and
 * row commands to listeners. Callers feed it through ApplyColumnsDefinition, whose Boolean result
 * is then passed to ApplyRowsData; both compare their input against cloned caches and rebuild only
 * when it differs. Each DataTable column is named from its definition's Guid and stores
 * InfoExCellUnit objects, which the XAML cell templates bind to by that name. During measurement
 * the formulas are re-evaluated, and the grid and its last column are sized to fill the canvas.
 * Static class handlers on InfoExFormulaEditor turn editor focus, blur and edit-expression events
 * into the CellEditing and CellTextChanged routed events and the IsEditingCell flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using DataColumn = System.Data.DataColumn;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot.Layers.InformationExPlot;
using SELRODEX.Kaluza.Plot.Utilities;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Represents a InformationExPlot <see cref="InformationPlotBase"/>.
    /// </summary>
    /// <remarks>
    /// DataGrid具有粘滞性，因此不能每次渲染 <see cref="PlotSurface"/> 都重新构造 <see cref="InformationExPlot"/> 对象，
    /// 必须保持同一个 <see cref="InformationExPlot"/> 对象。
    /// </remarks>
    [RegisterPlotType]
    public class InformationExPlot : InformationPlotBase, IFormulaEditorHost, IInformationExPlot
    {
        #region Internal Register

        /// <summary>
        /// Maps PlotType.InformationEx to ConstructInformationPlot in PlotFactory, so a surface
        /// that asks for that plot type is built through the method below.
        /// </summary>
        internal static void RegisterPlotType()
        {
            PlotFactory.RegisterPlotType(PlotType.InformationEx, ConstructInformationPlot);
        }

        private static void ConstructInformationPlot(PlotSurface plotSurface)
        {
            // Builds a fresh plot whose grid and table are already created, then hands it to
            // TabularPlot.ConstructTabularPlot together with the target surface.
            var newPlot = new InformationExPlot();
            TabularPlot.ConstructTabularPlot(plotSurface, newPlot);
        }

        #endregion

        #region Static

        /// <summary>
        /// Backing property for Context, registered in the static constructor with AffectsRender
        /// and a callback that keeps _Context in step with it.
        /// </summary>
        public static readonly DependencyProperty ContextProperty;

        public ShowEditExpressionPageDelegate ShowEditExpressionPage;
        /// <summary>
        /// Border width of every column header, applied through the header style that
        /// ApplyColumnsDefinition builds.
        /// </summary>
        private const double HeaderBorderThickness = 1;
        /// <summary>
        /// Border width restored when ShowDataGridBorder is switched back on.
        /// </summary>
        private const double DataGridDefaultBorderThickness = 1;
        /// <summary>
        /// Gap on each side of the grid: used as its Margin and subtracted twice from each canvas
        /// dimension in MeasureLayout, so a canvas 400 wide gives a grid 398 wide.
        /// </summary>
        private const double DataGridMargin = 1;

        public delegate void ShowEditExpressionPageDelegate(object paraPlot);

        #endregion

        #region Instance

        /// <summary>
        /// Mirror of the Context dependency property, read by the Context getter; it is written
        /// only by the constructor and by ContextPropertyChangedCallback.
        /// </summary>
        private InterpreterContext _Context;
        /// <summary>
        /// Copy of the last applied column definitions; new input is compared against it to skip
        /// rebuilding, and ApplyRowsData reads column order, ids and cell font colours from it.
        /// </summary>
        private List<InformationExColumnDefinition> _CachedColumnsDefinition;
        /// <summary>
        /// Copy of the last applied row data; ApplyRowsData returns early when the columns are
        /// unchanged and new data equals this.
        /// </summary>
        private List<Dictionary<Guid, string>> _CachedRowDataList;
        /// <summary>
        /// Row indexes of the grid's current selection in ascending order, rebuilt on every
        /// SelectionChanged.
        /// </summary>
        private List<int> _HighlightedRowsIndexList = new List<int>();
        private bool _ShowDataGridBorder = true;

        public InformationExPlot()
        {
            // Yields the registered default, null, because nothing has set the property on a new
            // instance yet.
            _Context = (InterpreterContext)GetValue(ContextProperty);
            InitializeDataGrid();
            // Both row brushes are transparent, so alternating rows are not striped.
            EvenRowBackground = Brushes.Transparent;
            OddRowBackground = Brushes.Transparent;
            // Formula mode makes ReEvaluateFormulas evaluate each cell and
            // UpdateComputeEngineDefinitions prepare formulas; no rows exist yet, so no cell unit
            // carries an older mode.
            TextHandlingMode = TextHandlingModes.Formula;
        }

        #endregion

        #region IFormulaEditorHost

        /// <summary>
        /// These explicit interface members forward the editor host's children and its Unloaded and
        /// LayoutUpdated events to this plot's own members.
        /// </summary>
        UIElementCollection IFormulaEditorHost.Children
        {
            get { return Children; }
        }

        event RoutedEventHandler IFormulaEditorHost.Unloaded
        {
            add { Unloaded += value; }
            remove { Unloaded -= value; }
        }

        event EventHandler IFormulaEditorHost.LayoutUpdated
        {
            add { LayoutUpdated += value; }
            remove { LayoutUpdated -= value; }
        }

        #endregion

        #region PlotLayerBase members

        public override PlotType PlotType
        {
            get { return PlotType.InformationEx; }
        }

        #endregion

        #region 内部状态属性

        /// <summary>
        /// Gets a value indicating whether the columns' width is changing.
        /// </summary>
        public bool IsColumnWidthChanging { get; private set; }

        /// <summary>
        /// Gets a value indicating whether editing cell.
        /// </summary>
        public bool IsEditingCell { get;  private set; }

        #endregion

        #region 用户属性

        /// <summary>
        /// Gets or sets a value indicating whether to show data grid's border.
        /// </summary>
        public bool ShowDataGridBorder
        {
            get { return _ShowDataGridBorder; }
            set
            {
                // Acts only on a real change, so assigning the same value again leaves the grid
                // alone.
                if (_ShowDataGridBorder != value)
                {
                    _ShowDataGridBorder = value;

                    if (!value)
                    {
                        InnerDataGrid.BorderThickness = new Thickness(0);
                    }
                    else
                    {
                        InnerDataGrid.BorderThickness = new Thickness(DataGridDefaultBorderThickness);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating how cell's text is handled.
        /// </summary>
        /// <remarks>
        /// 处理方式有两种：公式模式，纯文本模式。
        /// 公式模式是以 <see cref="Formula"/> 的方式来处理，如果是整数，小数，逻辑表达式，则解释为公式结果，否则为文本，文本以格式文本来解释；
        /// 纯文本模式是以函数参数处理方式来使用格式文本来处理。
        /// </remarks>
        public TextHandlingModes TextHandlingMode { get; set; }

        #endregion

        #region 绑定属性

        /// <summary>
        /// Gets or sets the interpreter context.
        /// </summary>
        public override InterpreterContext Context
        {
            get { return _Context; }
            // Goes through the dependency property, so the change callback clears old formula
            // definitions before _Context is replaced.
            set { SetValue(ContextProperty, value); }
        }

        #endregion

        #region DependencyProperty Changed Handlers

        static InformationExPlot()
        {
            // AffectsRender invalidates this element's rendering whenever Context is set to a new
            // value.
            const FrameworkPropertyMetadataOptions PropertyChangedOptions =
                FrameworkPropertyMetadataOptions.AffectsRender;

            ContextProperty = DependencyProperty.Register("Context",
                typeof(InterpreterContext), typeof(InformationExPlot),
                new FrameworkPropertyMetadata(null, PropertyChangedOptions, ContextPropertyChangedCallback));

            // All three routed events bubble; CellEditing and CellTextChanged are actually raised
            // on the inner DataGrid, so they reach handlers attached on this plot by bubbling up
            // from the grid.
            CellEditingEvent = EventManager.RegisterRoutedEvent("CellEditing",
                RoutingStrategy.Bubble, typeof(EditExpressionRoutedEventHandler), typeof(InformationExPlot));
            CellTextChangedEvent = EventManager.RegisterRoutedEvent("CellTextChanged",
                RoutingStrategy.Bubble, typeof(EditExpressionRoutedEventHandler), typeof(InformationExPlot));
            ColumnWidthChangedEvent = EventManager.RegisterRoutedEvent("ColumnWidthChanged",
                RoutingStrategy.Bubble, typeof(ColumnWidthChangedRoutedEventHandler), typeof(InformationExPlot));

            // Class handlers fire for every InfoExFormulaEditor in the application, not just one
            // plot's, so the static handlers find the owning grid or plot by walking up from the
            // event source. Passing false skips events that are already handled.
            EventManager.RegisterClassHandler(typeof(InfoExFormulaEditor), InfoExFormulaEditor.EditExpressionEvent,
                new EditExpressionRoutedEventHandler(OnEditExpression), false);
            EventManager.RegisterClassHandler(typeof(InfoExFormulaEditor), UIElement.GotFocusEvent,
                new RoutedEventHandler(OnEditorGotFocus), false);
            EventManager.RegisterClassHandler(typeof(InfoExFormulaEditor), UIElement.LostKeyboardFocusEvent,
                new RoutedEventHandler(OnEditorLostKeyboardFocus), false);
        }

        private static void ContextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            var plot = (InformationExPlot)d;
            // Formulas prepared under the outgoing context are cleared while _Context still holds
            // it; preparing them again happens later through UpdateComputeEngineDefinitions.
            plot.DeleteComputeEngineDefinitions();
            plot._Context = (InterpreterContext)eventArgs.NewValue;
        }

        /// <inheritdoc/>
        public override void Accept(IPlotLayerVisitor visitor)
        {
            // Visitor dispatch: rejects a null visitor, then calls the Visit overload that takes
            // this plot.
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
            visitor.Visit(this);
        }

        #endregion

        #region PlotLayerBase Overriden

        protected override void MeasureLayout(Size availableSize)
        {
            // Formulas are re-evaluated on every measure pass, so each layout refreshes every
            // cell's shown result, error tooltip and colour.
            base.MeasureLayout(availableSize);
            ReEvaluateFormulas();

            double canvasHeight = PlotLayerCanvas.MeasuredSize.Height;
            double canvasWidth = PlotLayerCanvas.MeasuredSize.Width;
            // A zero or negative canvas size skips resizing and leaves the grid at its previous
            // size.
            if (canvasHeight > 0 && canvasWidth > 0)
            {
                InnerDataGrid.Height = (canvasHeight - 2 * DataGridMargin);
                InnerDataGrid.Width = (canvasWidth - 2 * DataGridMargin);

                // The last column is stretched so that all columns together fill the grid's inner
                // width.
                MeasurementColumn(canvasWidth - 2 * DataGridMargin);
            }
        }

        /// <summary>
        /// Keeps every column but the last at its current width and gives the last one what remains
        /// inside the grid's border. Example: dataGridWidth 398, a border of 1 on each side and
        /// earlier absolute columns of 100 and 150 leave 396 - 250 = 146 for the last column.
        /// </summary>
        private void MeasurementColumn(double dataGridWidth)
        {
            double columnsWidth = 0;

            for (int i = 0; i < InnerDataGrid.Columns.Count; i++)
            {
                // Only the last column absorbs the remainder; with no columns the method does
                // nothing.
                if (i == InnerDataGrid.Columns.Count - 1)
                {
                    var borderThickness = InnerDataGrid.BorderThickness;
                    var left = borderThickness.Left;
                    var right = borderThickness.Right;
                    // Border widths come from the grid's current BorderThickness, so toggling
                    // ShowDataGridBorder changes the last column's width by 2 pixels on the next
                    // measure.
                    double width = dataGridWidth - left - right;

                    InnerDataGrid.Columns[i].Width = width - columnsWidth;
                }
                else
                {
                    // An absolute width is kept in pixels; a star or auto width is left as it is
                    // and its rendered width is counted instead.
                    if (InnerDataGrid.Columns[i].Width.IsAbsolute)
                    {
                        double currentColumnWidth = InnerDataGrid.Columns[i].Width.Value;
                        InnerDataGrid.Columns[i].Width = currentColumnWidth;
                        columnsWidth += currentColumnWidth;
                    }
                    else
                    {
                        columnsWidth += InnerDataGrid.Columns[i].ActualWidth;
                    }
                }
            }
        }

        /// <summary>
        /// Re-evaluates the formulas to get the result.
        /// </summary>
        private void ReEvaluateFormulas()
        {
            // Walks every cell; cells that are not an InfoExCellUnit or have no Formula yet are
            // skipped and keep whatever result they last showed.
            for (int colIdx = 0; colIdx < BindingTable.Columns.Count; colIdx++)
            {
                for (int rowIdx = 0; rowIdx < BindingTable.Rows.Count; rowIdx++)
                {
                    var cellUnit = BindingTable.Rows[rowIdx][BindingTable.Columns[colIdx].ColumnName] as InfoExCellUnit;
                    if (cellUnit == null)
                    {
                        continue;
                    }

                    var formula = cellUnit.Formula;
                    if (formula == null)
                    {
                        continue;
                    }

                    switch (TextHandlingMode)
                    {
                        case TextHandlingModes.Formula:
                            // The old tooltip and colour are cleared first, so a cell that no
                            // longer errs or no longer yields coloured text goes back to its plain
                            // look.
                            cellUnit.FormulaErrorTooltip = string.Empty;
                            cellUnit.EvaluatedTextColor = null;

                            var result = EvaluateFormula(formula);
                            // The evaluated value is stored even when the result turns out to be
                            // an error.
                            cellUnit.EvaluatedResult = result.Value;
                            if (result.Result is InterpreterError)
                            {
                                var err = result.Result as InterpreterError;
                                // The error's messages become the cell's tooltip, which both the
                                // display and the editing template bind to.
                                cellUnit.FormulaErrorTooltip = PlotExtensionMethods.ToolTip(err.Messages);
                                continue;
                            }

                            if (result.Result is ColorTextValue)
                            {
                                var colorText = result.Result as ColorTextValue;
                                var color = colorText.Color;
                                // A coloured text result sets the cell's colour override; any
                                // other result leaves it null.
                                cellUnit.EvaluatedTextColor = color;
                                continue;
                            }

                            break;
                        case TextHandlingModes.PlainText:
                            // Plain text mode shows the raw expression without evaluating it,
                            // whatever formula object the cell holds.
                            cellUnit.EvaluatedResult = cellUnit.RawFormulaExpression;
                            break;
                        default:
                            // Any other mode leaves the cell untouched.
                            continue;

                    }
                }
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // Definitions stay alive while exporting, or while the plot is visible both to the
            // compute engine and on screen; in every other case the formulas are cleared.
            if (IsExport || (IsComputeEngineVisible && IsUserInterfaceVisible))
            {
                UpdateComputeEngineDefinitions();
                // Measures are invalidated after preparing, so the grid is laid out again with the
                // fresh definitions.
                InvalidateAllMeasures();
            }
            else
            {
                DeleteComputeEngineDefinitions();
            }
        }

        /// <summary>
        /// Updates the compute engine definitions in this <see cref="InformationExPlot" />.
        /// </summary>
        /// <returns>
        /// A <c>Boolean</c> value indicating whether the definition successfully updated.
        /// </returns>
        public override bool UpdateComputeEngineDefinitions()
        {
            // 公式列
            foreach (DataColumn col in BindingTable.Columns)
            {
                foreach (DataRow row in BindingTable.Rows)
                {
                    // Each cell without a formula gets one built from its raw text and owned by
                    // this plot; in Formula mode every formula is also prepared, while plain text
                    // mode only creates it.
                    var cellUnit = row[col.ColumnName] as InfoExCellUnit;

                    
                    var formula = cellUnit.Formula;
                    if (formula == null)
                    {
                        formula = new InformationExFormula(this, cellUnit.RawFormulaExpression);
                        cellUnit.Formula = formula;
                    }
                    if (TextHandlingMode == TextHandlingModes.Formula)
                    {
                        formula.Prepare();
                    }
                }
            }

            // The base result is returned, so the Boolean reflects the base class's update and not
            // the per-cell work above.
            return base.UpdateComputeEngineDefinitions();
        }

        /// <summary>
        /// Deletes the compute engine definitions of this <see cref="InformationExPlot"/>, if it's visible.
        /// </summary>
        public override void DeleteComputeEngineDefinitions()
        {
            // 公式列
            foreach (DataColumn col in BindingTable.Columns)
            {
                foreach (DataRow row in BindingTable.Rows)
                {
                    // Formula objects stay attached to their cells after Clear, so a later
                    // UpdateComputeEngineDefinitions reuses them and only prepares them again.
                    var cellUnit = row[col.ColumnName] as InfoExCellUnit;
                    if (cellUnit == null)
                    {
                        continue;
                    }

                    var formula = cellUnit.Formula;
                    if (formula != null)
                    {
                        formula.Clear();
                    }
                }
            }
        }

        #endregion

        #region DataGrid Related

        /// <summary>
        /// Builds the grid with adding rows, sorting and column reordering by the user turned off,
        /// full-row extended selection and column headers only.
        /// </summary>
        private void InitializeDataGrid()
        {
            InnerDataGrid = new DataGrid
            {
                CanUserAddRows = false,
                CanUserDeleteRows = true,
                CanUserReorderColumns = false,
                CanUserResizeColumns = true,
                CanUserResizeRows = true,
                CanUserSortColumns = false,
                AutoGenerateColumns = false,
                SelectionUnit = DataGridSelectionUnit.FullRow,
                SelectionMode = DataGridSelectionMode.Extended,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(DataGridMargin)
            };

            // The grid lives on the plot layer canvas, whose measured size MeasureLayout uses to
            // size it.
            PlotLayerCanvas.Children.Add(InnerDataGrid);

            PassthroughMouseWheelAttachedProperty.SetPassthroughMouseWheel(InnerDataGrid, true);
            InnerDataGrid.SelectionChanged += InnerDataGrid_SelectionChanged;
            InnerDataGrid.PreviewKeyDown += InnerDataGrid_PreviewKeyDown;
            InnerDataGrid.KeyUp += InnerDataGrid_KeyUp;
            
            // Row and row header styles are set before ItemsSource, so rows are created with them
            // from the start.
            FixDataGridBindingErrors();
            BindingTable = new DataTable();
            // Grid items are DataRowViews of this table, which is what the bracketed column-name
            // binding paths in the cell templates index into.
            InnerDataGrid.ItemsSource = BindingTable.DefaultView;
        }

        private DataGrid InnerDataGrid { get; set; }

        /// <summary>
        /// Merges the plot's DataGrid resource dictionary into the application resources and takes
        /// the row and row header styles from there; this needs Application.Current to exist.
        /// InfoExGridCellHighlightedStyle is later looked up through the same application
        /// resources.
        /// </summary>
        private void FixDataGridBindingErrors()
        {
            // A generic parser for the pack scheme is registered only when none is known, so the
            // relative pack resource URI below can be used; an existing registration is left
            // alone.
            if (!UriParser.IsKnownScheme("pack"))
            {
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            }

            var dictionary = new ResourceDictionary();
            var source = new Uri("/Kaluza.Plot;component/Layers/InformationExPlot/InfoExDataGridTemplate.xaml", UriKind.Relative);
            dictionary.Source = source;
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
            var rowHeaderStyle = (Style)Application.Current.Resources["InfoExGridRowHeaderStyle"];
            InnerDataGrid.RowHeaderStyle = rowHeaderStyle;

            var rowStyle = (Style)Application.Current.Resources["InfoExGridRowStyle"];
            InnerDataGrid.RowStyle = rowStyle;
        }

        #endregion

        #region Package Private Methods

        /// <summary>
        /// Gets a list of indexes of highlighted rows in this <see cref="InformationExPlot"/>.
        /// </summary>
        public IReadOnlyList<int> HighlightedRowsIndexList
        {
            // Returns a read-only wrapper over the live list, so a held reference sees later
            // selection changes.
            get { return _HighlightedRowsIndexList.AsReadOnly(); }
        }

        /// <summary>
        /// Applies a specified columns' definition to this <see cref="InformationExPlot"/>.
        /// </summary>
        /// <param name="columnsDefinition">
        /// A specified columns' definition to apply to this <see cref="InformationExPlot"/>.
        /// </param>
        /// <returns>
        /// A <c>Boolean</c> value indicating whether the columns' definition successfully applied.
        /// </returns>
        public bool ApplyColumnsDefinition(List<InformationExColumnDefinition> columnsDefinition)
        {
            // Returns false and keeps the grid as it is when the definitions equal the cached
            // ones; ApplyRowsData takes this result as its isColumnsDefinitionChanged argument.
            bool isColumnsDefinitionChanged = !InformationExUtils.CollectionEquals(_CachedColumnsDefinition, columnsDefinition);
            if (!isColumnsDefinitionChanged)
            {
                return false;
            }

            // The copy from CloneNewCollection is what the next call compares against.
            _CachedColumnsDefinition = InformationExUtils.CloneNewCollection(columnsDefinition);
            var actualWidthDescriptor = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
            // ActualWidth listeners are removed from the outgoing columns first;
            // DependencyPropertyDescriptor.AddValueChanged holds a strong reference, so old
            // columns would otherwise keep calling ColumnWidthPropertyChanged.
            foreach (var oldColumn in InnerDataGrid.Columns)
            {
                actualWidthDescriptor.RemoveValueChanged(oldColumn, ColumnWidthPropertyChanged);
            }

            // Both collections are rebuilt together, so grid column j and table column j always
            // describe the same definition; ApplyRowsData relies on that index match.
            InnerDataGrid.Columns.Clear();
            BindingTable.Columns.Clear();

            foreach (var eachColumnDefinition in columnsDefinition)
            {
                // The Guid in "N" format, upper-cased, is 32 hex digits without hyphens, so it
                // serves both as a DataTable column name and inside the bracketed indexer binding
                // path.
                var columnName = ConvertGuidToUpperInvariant(eachColumnDefinition.Id);
                var newDataGridColumn = new DataGridTemplateColumn
                {
                    Header = eachColumnDefinition.Caption,
                    HeaderStyle = new Style(typeof(DataGridColumnHeader)),
                    CellStyle = new Style(typeof(DataGridCell))
                };

                // A NaN width leaves the column's Width unset, so it keeps the grid's default.
                if (!double.IsNaN(eachColumnDefinition.ColumnWidth))
                {
                    newDataGridColumn.Width = eachColumnDefinition.ColumnWidth;
                }

                // The style setters for header.
                var headerBackgroundColor = PlotUtilities.BrushFromPatternColor(eachColumnDefinition.HeaderBackgroundColor);
                var headerTextColor = PlotUtilities.BrushFromPatternColor(eachColumnDefinition.HeaderFontColor);
                newDataGridColumn.HeaderStyle.Setters.Add(new Setter(Panel.BackgroundProperty, headerBackgroundColor));
                newDataGridColumn.HeaderStyle.Setters.Add(new Setter(TabularPlot.ForegroundProperty, headerTextColor));
                newDataGridColumn.HeaderStyle.Setters.Add(new Setter(TabularPlot.FontFamilyProperty, new FontFamily(eachColumnDefinition.HeaderFontFamilyName)));
                newDataGridColumn.HeaderStyle.Setters.Add(new Setter(TabularPlot.FontSizeProperty, eachColumnDefinition.HeaderFontSize));
                newDataGridColumn.HeaderStyle.Setters.Add(new Setter(TabularPlot.FontWeightProperty, eachColumnDefinition.IsHeaderFontInBold ? FontWeights.Bold : FontWeights.Regular));
                var headerAlignment = ConvertCaptionAlignment(eachColumnDefinition.HeaderTextAlignment);
                newDataGridColumn.HeaderStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, headerAlignment));
                newDataGridColumn.HeaderStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(HeaderBorderThickness)));
                newDataGridColumn.HeaderStyle.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Black));
                // Double-clicking a header flags a width change, so the next mouse-up reports
                // every column width.
                newDataGridColumn.HeaderStyle.Setters.Add(new EventSetter(Control.MouseDoubleClickEvent, new MouseButtonEventHandler(ColumnHeader_MouseDoubleClick)));

                // The style setters for cell.
                // 对于 Cell 受 InfoExCellUnit 的Member影响的 Property，一定要放在Template里面来实现，否则无法触发绑定变化。
                var cellHightlightStyle = (Style)Application.Current.Resources["InfoExGridCellHighlightedStyle"];
                // The shared highlighted style from the application resources is the base; the
                // setters below add this column's own fixed colours and font.
                newDataGridColumn.CellStyle.BasedOn = cellHightlightStyle;
                var cellsBackgroundColor = PlotUtilities.BrushFromPatternColor(eachColumnDefinition.CellsBackgroundColor);
                var cellsForegroundColor = PlotUtilities.BrushFromPatternColor(eachColumnDefinition.CellsFontColor);
                newDataGridColumn.CellStyle.Setters.Add(new Setter(Panel.BackgroundProperty, cellsBackgroundColor));
                newDataGridColumn.CellStyle.Setters.Add(new Setter(TabularPlot.ForegroundProperty, cellsForegroundColor));
                newDataGridColumn.CellStyle.Setters.Add(new Setter(TabularPlot.FontFamilyProperty, new FontFamily(eachColumnDefinition.CellsFontFamilyName)));
                newDataGridColumn.CellStyle.Setters.Add(new Setter(TabularPlot.FontSizeProperty, eachColumnDefinition.CellsFontSize));
                newDataGridColumn.CellStyle.Setters.Add(new Setter(TabularPlot.FontWeightProperty, eachColumnDefinition.IsCellsFontInBold ? FontWeights.Bold : FontWeights.Regular));

                // The definition id is attached to the column so width reports can be keyed by id
                // rather than by position.
                DataGridColumnId.SetColumnId(newDataGridColumn, eachColumnDefinition.Id);
                // The path is the column name in brackets; the templates extend it with
                // .EvaluatedResult, .RawFormulaExpression and the other unit members.
                var bindingPath = string.Format("[{0}]", columnName);
                ApplyCellTemplate(newDataGridColumn, bindingPath);
                ApplyCellEditingTemplate(newDataGridColumn, bindingPath);

                var dependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
                // Each new column reports ActualWidth changes to ColumnWidthPropertyChanged; the
                // listener is removed again the next time the definitions change.
                dependencyPropertyDescriptor.AddValueChanged(newDataGridColumn, ColumnWidthPropertyChanged);

                InnerDataGrid.Columns.Add(newDataGridColumn);
                // The table column type is InfoExCellUnit, so each cell holds one unit object
                // rather than a raw string.
                BindingTable.Columns.Add(new DataColumn(columnName, typeof(InfoExCellUnit)));
            }

            return true;
        }

        private void ApplyCellTemplate(DataGridTemplateColumn column, string bindingPath)
        {
            // Builds the display template from XAML text: a wrapping TextBlock bound to the unit's
            // EvaluatedResult, ForegroundColor and FormulaErrorTooltip. Doubled braces in the
            // format string become single literal braces for the binding markup.
            var xaml = string.Format(
                "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' >"
                + "<TextBlock Text=\"{{Binding {0}.EvaluatedResult}}\" Foreground=\"{{Binding {0}.ForegroundColor}}\" ToolTip=\"{{Binding {0}.FormulaErrorTooltip}}\" TextWrapping=\"Wrap\">"
                + "<TextBlock.Style>"
                + "<Style TargetType=\"{{x:Type TextBlock}}\">"
                + "</Style>"
                + "</TextBlock.Style>"
                + "</TextBlock>"
                + "</DataTemplate>",
                bindingPath);

            var dataTemplate = (DataTemplate)XamlReader.Parse(xaml);
            column.CellTemplate = dataTemplate;
        }

        private void ApplyCellEditingTemplate(DataGridTemplateColumn column, string bindingPath)
        {
            // Builds the editing template: an InfoExFormulaEditor bound to the unit's raw
            // expression, tooltip and text mode, whose text and border turn to the
            // brErrorHighlight brush while the unit has an error. The assembly in this mapping
            // must be the one defining InfoExFormulaEditor, and brErrorHighlight must resolve as a
            // StaticResource, or parsing or loading fails.
            const string NameSpace = "clr-namespace:SELRODEX.Kaluza.Plot.Layers.InformationExPlot;assembly=Kaluza.Plot";
            const string Xmlns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            var xaml = string.Format(
                "<DataTemplate xmlns='{0}' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' "
                + "xmlns:plot='{1}' > "
                + "<plot:InfoExFormulaEditor Text=\"{{Binding {2}.RawFormulaExpression}}\" ToolTip=\"{{Binding {2}.FormulaErrorTooltip}}\" TextHandlingMode=\"{{Binding {2}.TextHandlingMode}}\">"
                + "<plot:InfoExFormulaEditor.Style>"
                + "<Style TargetType=\"{{x:Type plot:InfoExFormulaEditor}}\">"
                + "<Style.Triggers>"
                + "<MultiDataTrigger>"
                + "<MultiDataTrigger.Conditions>"
                + "<Condition Binding=\"{{Binding RelativeSource={{RelativeSource Self}}, Path=IsFocused}}\" Value=\"True\"/> "
                + "<Condition Binding=\"{{Binding {2}.HasError}}\" Value=\"True\"/>"
                + "</MultiDataTrigger.Conditions>"
                + "<Setter Property=\"BorderBrush\" Value=\"{{StaticResource brErrorHighlight}}\"/>"
                + "</MultiDataTrigger>"
                + "<DataTrigger Binding=\"{{Binding {2}.HasError}}\" Value=\"True\">"
                + "<Setter Property=\"Foreground\" Value=\"{{StaticResource brErrorHighlight}}\" />"
                + "<Setter Property=\"BorderBrush\" Value=\"{{StaticResource brErrorHighlight}}\"/>"
                + "</DataTrigger>"
                + "</Style.Triggers>"
                + "</Style>"
                + "</plot:InfoExFormulaEditor.Style>"
                + "</plot:InfoExFormulaEditor>"
                + "</DataTemplate>",
                Xmlns,
                NameSpace,
                bindingPath);
            var dataTemplate = (DataTemplate)XamlReader.Parse(xaml);
            column.CellEditingTemplate = dataTemplate;
        }

        /// <summary>
        /// Applies the row data.
        /// </summary>
        /// <param name="isColumnsDefinitionChanged">
        /// A boolean value indicating whether the columns' definition is changed since previous rendering iteration.
        /// </param>
        /// <param name="rowDataList">
        /// The row data list.
        /// </param>
        public void ApplyRowsData(bool isColumnsDefinitionChanged, IReadOnlyList<Dictionary<Guid, string>> rowDataList)
        {
            // With unchanged columns, identical row data does nothing; after a column change rows
            // are always rebuilt, because the table's columns were recreated.
            if (!isColumnsDefinitionChanged)
            {
                bool isRowDataIdentical = InformationExUtils.CollectionEquals(rowDataList, _CachedRowDataList);
                if (isRowDataIdentical)
                {
                    return;
                }
            }

            _CachedRowDataList = InformationExUtils.CloneNewCollection(rowDataList);
            // All rows are rebuilt from scratch, replacing every existing cell unit.
            BindingTable.Rows.Clear();

            for (int i = 0; i < rowDataList.Count; i++)
            {
                DataRow newRow = BindingTable.NewRow();
                // Cells are filled by column position from the cached definitions, so
                // ApplyColumnsDefinition must have run first; each row's dictionary needs an entry
                // for every column id, or the indexer throws KeyNotFoundException.
                for (int j = 0; j < _CachedColumnsDefinition.Count; j++)
                {
                    Dictionary<Guid, string> dataDictionary = rowDataList[i];
                    Guid columnId = _CachedColumnsDefinition[j].Id;
                    string eachRawData = dataDictionary[columnId];
                    Brush foregroundColor = PlotUtilities.BrushFromPatternColor(_CachedColumnsDefinition[j].CellsFontColor);
                    // Each unit captures the current TextHandlingMode and the column's cell font
                    // colour as its foreground.
                    newRow[j] = new InfoExCellUnit(eachRawData, foregroundColor, TextHandlingMode);
                }

                BindingTable.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// Updates the selected rows of this <see cref="InformationExPlot"/>.
        /// </summary>
        /// <param name="selectedRowsIndexList">
        /// The selected rows index list.
        /// </param>
        public void UpdateSelectedRows(IReadOnlyList<int> selectedRowsIndexList)
        {
            // Selection is replaced, not merged; indexes outside 0 to RowsCount - 1 are ignored.
            // The resulting SelectionChanged rebuilds HighlightedRowsIndexList.
            InnerDataGrid.SelectedItems.Clear();
            foreach (var eachIndex in selectedRowsIndexList)
            {
                if (eachIndex >= 0 && eachIndex < RowsCount)
                {
                    var selectedItem = InnerDataGrid.Items[eachIndex];
                    InnerDataGrid.SelectedItems.Add(selectedItem);
                }
            }
        }

        #endregion

        #region Helpers

        private DataTable BindingTable { get; set; }

        /// <summary>
        /// Maps the three caption alignments one to one; any other value throws
        /// NotImplementedException, which then also aborts ApplyColumnsDefinition.
        /// </summary>
        private static HorizontalAlignment ConvertCaptionAlignment(CaptionAlignment captionAlignment)
        {
            switch (captionAlignment)
            {
                case CaptionAlignment.Left:
                    return HorizontalAlignment.Left;
                case CaptionAlignment.Center:
                    return HorizontalAlignment.Center;
                case CaptionAlignment.Right:
                    return HorizontalAlignment.Right;
            }

            throw new NotImplementedException("New CaptionAlignment defined and needs to update the code.");
        }

        private static string ConvertGuidToUpperInvariant(Guid guid)
        {
            return guid.ToString("N").ToUpperInvariant();
        }

        #endregion Helpers

        #region Event Handlers

        /// <summary>
        /// Any double-click on a header marks a width change; the width report itself is sent on
        /// the next preview mouse-up over this plot.
        /// </summary>
        private void ColumnHeader_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var header = sender as DataGridColumnHeader;
            if (header != null)
            {
                IsColumnWidthChanging = true;
                Mouse.AddPreviewMouseUpHandler(this, InnerDataGrid_MouseLeftButtonUp);
            }
        }

        private void ColumnWidthPropertyChanged(object sender, EventArgs e)
        {
            // A width change counts as a user resize only while the mouse is captured inside the
            // grid, which excludes layout-driven changes such as MeasureLayout stretching the last
            // column; changes made while a report is being raised are ignored too.
            if (!InnerDataGrid.IsMouseCaptureWithin || HandlingColumnWidthChangeWork)
            {
                return;
            }

            IsColumnWidthChanging = true;

            if (sender != null)
            {
                // The handler is added on each qualifying change; because the first call clears
                // IsColumnWidthChanging, any further calls on the same mouse-up do nothing.
                Mouse.AddPreviewMouseUpHandler(this, InnerDataGrid_MouseLeftButtonUp);
            }
        }

        /// <summary>
        /// Collects every column's ActualWidth keyed by its id and raises ColumnWidthChanged once
        /// from this plot.
        /// </summary>
        private void InnerDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsColumnWidthChanging)
            {
                try
                {
                    // The guard is set before raising, so width changes caused by listeners do not
                    // restart the cycle, and the finally block clears it even if a listener
                    // throws.
                    HandlingColumnWidthChangeWork = true;
                    IsColumnWidthChanging = false;

                    var columnsId2Widths = new Dictionary<Guid, double>();
                    foreach (var eachColumn in InnerDataGrid.Columns)
                    {
                        double actualWidth = eachColumn.ActualWidth;
                        var id = DataGridColumnId.GetColumnId(eachColumn);
                        // Dictionary.Add throws on a duplicate id, so column definitions need
                        // distinct ids.
                        columnsId2Widths.Add(id, actualWidth);
                    }

                    var routedEventArgs = new ColumnWidthChangedRoutedEventArgs(ColumnWidthChangedEvent, this, columnsId2Widths);
                    RaiseEvent(routedEventArgs);
                }
                finally
                {
                    HandlingColumnWidthChangeWork = false;
                }
            }
        }

        /// <summary>
        /// True only while InnerDataGrid_MouseLeftButtonUp is raising ColumnWidthChanged.
        /// </summary>
        private bool HandlingColumnWidthChangeWork { get; set; }

        /// <summary>
        /// Indexes come from each item's position in Items and are sorted ascending; Handled stops
        /// this SelectionChanged from bubbling further.
        /// </summary>
        private void InnerDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _HighlightedRowsIndexList.Clear();
            foreach (var eachItem in InnerDataGrid.SelectedItems)
            {
                int rowIdx = InnerDataGrid.Items.IndexOf(eachItem);
                _HighlightedRowsIndexList.Add(rowIdx);
            }

            _HighlightedRowsIndexList.Sort();
            e.Handled = true;
        }

        private void InnerDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The original source tells keys typed inside a formula editor apart from keys pressed
            // on the grid itself.
            var formulaEditor = e.OriginalSource as InfoExFormulaEditor;
            if (formulaEditor != null)
            {
                // 编辑一个公式 Cell.
                bool isShiftKeyPressed = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
                // Tab is swallowed so the grid's own navigation does not run;
                // OnTabPressedInFormulaEditor moves editing instead, backwards when Shift is held.
                if (e.Key == Key.Tab)
                {
                    e.Handled = true;
                    OnTabPressedInFormulaEditor(isShiftKeyPressed);
                }
            }
            else
            {
                bool isCtrlKeyPressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

                // 未编辑的时候：Command
                switch (e.Key)
                {
                    case Key.Delete:
                        // Delete is handled in the preview phase, so the grid's own row deletion
                        // never runs; the request goes to DeleteSelectedRows listeners instead.
                        e.Handled = true;
                        TriggerDeleteSelectedRowsEvent();
                        break;
                    case Key.C:
                    case Key.V:
                    case Key.X:
                        if (isCtrlKeyPressed)
                        {
                            // Ctrl+C, Ctrl+V and Ctrl+X are swallowed, so the grid performs no
                            // clipboard copy, cut or paste of its own.
                            e.Handled = true;
                        }

                        break;
                }
            }
        }

        // KeyUp 用于检查编辑公式的 Sytax 是否正确。
        private void InnerDataGrid_KeyUp(object sender, KeyEventArgs e)
        {
            // No syntax check is made when the mode equals the enum's default value.
            if (TextHandlingMode == default(TextHandlingModes))
            {
                return;
            }

            var formulaEditor = e.OriginalSource as InfoExFormulaEditor;
            if (formulaEditor != null)
            {
                // The editor checks its text through PlotExtensionMethods.CheckSyntax with the
                // current Context; the returned message becomes the editing cell's tooltip.
                string errorMessage = formulaEditor.CheckSyntax(formulaText => PlotExtensionMethods.CheckSyntax(Context, formulaText));
             
                int rowIndex;
                int cellIndex;
                // The position of the cell being edited comes from DataGridUtilities; nothing is
                // written when it cannot be found.
                bool isValid = DataGridUtilities.GetEditingCellInfo(InnerDataGrid, out rowIndex, out cellIndex);

                if (isValid)
                {
                    var cellUnit = BindingTable.Rows[rowIndex][cellIndex] as InfoExCellUnit;
                    if (cellUnit == null)
                    {
                        return;
                    }

                    cellUnit.FormulaErrorTooltip = errorMessage;
                }
            }
        }

        /// <summary>
        /// Class handler for every editor's EditExpression event: it re-raises the event as
        /// CellEditing on the owning DataGrid with the edited cell's row and column index, so it
        /// bubbles from the grid to listeners on this plot.
        /// </summary>
        private static void OnEditExpression(object sender, EditExpressionRoutedEventArgs e)
        {
            var source = e.Source as InfoExFormulaEditor;
            if (source == null)
            {
                return;
            }

            var dataGrid = DataGridUtilities.GetParent<DataGrid>(e.Source as DependencyObject);

            // Handled is set before the cell lookup, so the original event stops even when no
            // editing cell is found.
            e.Handled = true;
            int rowIndex, cellIndex;
            bool isValid = DataGridUtilities.GetEditingCellInfo(dataGrid, out rowIndex, out cellIndex);

            if (!isValid)
            {
                return;
            }

            var editExpressionRoutedEventArgs = new EditExpressionRoutedEventArgs(CellEditingEvent, dataGrid, e.FormulaExpression)
            {
                FocusedCellRowIndex = rowIndex,
                FocusedCellColumnIndex = cellIndex
            };

            dataGrid.RaiseEvent(editExpressionRoutedEventArgs);
        }

        /// <summary>
        /// Moves editing to the next or previous cell using NextCellIndexFinder over the current
        /// row and column counts.
        /// </summary>
        private void OnTabPressedInFormulaEditor(bool isShiftKeyPressed)
        {
            int currentRowIndex, currentCellIndex; // Maybe -1, -1.
            bool isValid = DataGridUtilities.GetEditingCellInfo(InnerDataGrid, out currentRowIndex, out currentCellIndex);
            if (!isValid)
            {
                return;
            }

            int nextRowIndex, nextCellIndex; // The next unit to edit.
            bool needToAddNewEmptyRow = false;
            if (isShiftKeyPressed)
            {
                // Shift+Tab on the first cell of the first row does nothing; a forward Tab may
                // instead ask for a new row.
                if (currentRowIndex == 0 && currentCellIndex == 0)
                {
                    return;
                }

                NextCellIndexFinder.GetBackwardIndex(
                    RowsCount,
                    InnerDataGrid.Columns.Count,
                    currentRowIndex,
                    currentCellIndex,
                    out nextRowIndex,
                    out nextCellIndex);
            }
            else
            {
                NextCellIndexFinder.GetForwardIndex(
                    RowsCount,
                    InnerDataGrid.Columns.Count,
                    currentRowIndex,
                    currentCellIndex,
                    out nextRowIndex,
                    out nextCellIndex,
                    out needToAddNewEmptyRow);
            }

            // The current edit is committed before moving, so the left cell's text goes through
            // its binding first.
            InnerDataGrid.CommitEdit();

            if (needToAddNewEmptyRow)
            {
                // The lines below index Items with nextRowIndex, so when a new row is needed it
                // must exist by the time this event returns.
                TriggerAppendNewEmptyRowEvent();
            }

            // Columns are taken in display order to map the cell index to a column object.
            var columns = InnerDataGrid.Columns.OrderBy(c => c.DisplayIndex).ToArray();
            InnerDataGrid.CurrentCell = new DataGridCellInfo(InnerDataGrid.Items[nextRowIndex], columns[nextCellIndex]);
            // BeginEdit opens the editing template of the new current cell.
            InnerDataGrid.BeginEdit();
        }

        /// <summary>
        /// Sets IsEditingCell on the plot that contains the focused editor; editors outside an
        /// InformationExPlot are ignored.
        /// </summary>
        private static void OnEditorGotFocus(object sender, RoutedEventArgs e)
        {
            var source = e.Source as InfoExFormulaEditor;
            if (source == null)
            {
                return;
            }

            var plot = DataGridUtilities.GetParent<InformationExPlot>(e.Source as DependencyObject);
            if (plot == null)
            {
                return;
            }

            plot.IsEditingCell = true;
        }

        /// <summary>
        /// On blur, reports the editor's final text as CellTextChanged from the owning DataGrid
        /// with the cell position, then clears IsEditingCell. Handled is set before the lookups,
        /// and the flag is cleared only when both the cell position and the owning plot were found.
        /// </summary>
        private static void OnEditorLostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            var source = e.Source as InfoExFormulaEditor;
            if (source == null)
            {
                return;
            }

            e.Handled = true;
            var dataGrid = DataGridUtilities.GetParent<DataGrid>(e.Source as DependencyObject);
            if (dataGrid == null)
            {
                return;
            }

            var plot = DataGridUtilities.GetParent<InformationExPlot>(e.Source as DependencyObject);
            int rowIndex, cellIndex;
            bool isValid = DataGridUtilities.GetEditingCellInfo(dataGrid, out rowIndex, out cellIndex);

            if (!isValid)
            {
                return;
            }

            var editExpressionRoutedEventArgs = new EditExpressionRoutedEventArgs(CellTextChangedEvent, dataGrid, source.Text)
            {
                FocusedCellRowIndex = rowIndex,
                FocusedCellColumnIndex = cellIndex
            };
            dataGrid.RaiseEvent(editExpressionRoutedEventArgs);

            if (plot == null)
            {
                return;
            }

            plot.IsEditingCell = false;
        }

        #endregion

        #region Events Registration

        #region cell edit

        /// <summary>
        /// Registered in the static constructor; OnEditExpression raises it on the inner DataGrid,
        /// not on the plot.
        /// </summary>
        public static readonly RoutedEvent CellEditingEvent;

        /// <summary>
        /// Occurs when a cell editing.
        /// </summary>
        public event EditExpressionRoutedEventHandler CellEditing
        {
            add { AddHandler(CellEditingEvent, value); }
            remove { RemoveHandler(CellEditingEvent, value); }
        }

        #endregion

        #region cell text update

        /// <summary>
        /// Raised by OnEditorLostKeyboardFocus on the inner DataGrid with the editor's text.
        /// </summary>
        public static readonly RoutedEvent CellTextChangedEvent;

        /// <summary>
        /// Occurs when a cell's text changed.
        /// </summary>
        public event EditExpressionRoutedEventHandler CellTextChanged
        {
            add { AddHandler(CellTextChangedEvent, value); }
            remove { RemoveHandler(CellTextChangedEvent, value); }
        }

        #endregion

        #region ColumnWidthChanged

        // Expose the BubbleEvent event so that it can be used by other class.
        public static readonly RoutedEvent ColumnWidthChangedEvent;

        /// <summary>
        /// Occurs when a column width changed.
        /// </summary>
        public event ColumnWidthChangedRoutedEventHandler ColumnWidthChanged
        {
            add { AddHandler(ColumnWidthChangedEvent, value); }
            remove { RemoveHandler(ColumnWidthChangedEvent, value); }
        }

        #endregion

        #region DeleteSelectedRowsEvent

        /// <summary>
        /// Raised when Delete is pressed outside an editor, carrying the live read-only list of
        /// highlighted row indexes; nothing happens when no handler is attached.
        /// </summary>
        public event EventHandler<DeleteSelectedRowsEventArgs> DeleteSelectedRows;

        private void TriggerDeleteSelectedRowsEvent()
        {
            if (DeleteSelectedRows == null)
            {
                return;
            }

            var args = new DeleteSelectedRowsEventArgs(HighlightedRowsIndexList);
            DeleteSelectedRows(this, args);
        }

        #endregion DeleteSelectedRowsEvent

        #region AppendNewEmptyRow

        // The most common use cases:
        // 1. In the bottom row of a grid, when user starts a new row.
        // a. When a cell is editing, tap 'Tab' on the last cell of last row.
        // b. User removed all rows and only have an empty row display there.
        public event EventHandler AppendNewEmptyRow;

        /// <summary>
        /// Raised only from OnTabPressedInFormulaEditor when NextCellIndexFinder reports that a new
        /// row is needed; nothing happens without a handler.
        /// </summary>
        private void TriggerAppendNewEmptyRowEvent()
        {
            if (AppendNewEmptyRow == null)
            {
                return;
            }

            AppendNewEmptyRow(this, EventArgs.Empty);
        }

        #endregion AppendNewEmptyRow

        #endregion

        #region IInformationExPlot

        public int RowsCount
        {
            // Zero when no table is set; otherwise the table's row count, which UpdateSelectedRows
            // and the Tab navigation use as their row limit.
            get { return BindingTable == null ? 0 : BindingTable.Rows.Count; }
        }

        /// <summary>
        /// Header captions in grid column order, with an empty string for a column that has no
        /// header.
        /// </summary>
        public string[] GetColumnNameList()
        {
            var headerList = new List<string>();
            for (int i = 0; i < InnerDataGrid.Columns.Count; i++)
            {
                var headerObject = InnerDataGrid.Columns[i].Header;
                if (headerObject == null)
                {
                    headerList.Add(string.Empty);
                    continue;
                }
                headerList.Add(headerObject.ToString());
            }

            return headerList.ToArray();
        }

        #endregion IInformationExPlot

        /// <summary>
        /// Returns the live row collection, not a copy; it changes whenever ApplyRowsData rebuilds
        /// the rows.
        /// </summary>
        public IEnumerable GetRows()
        {
            return this.BindingTable.Rows;
        }

        /// <summary>
        /// Live column collection; the names are the upper-case Guid strings made by
        /// ConvertGuidToUpperInvariant.
        /// </summary>
        public DataColumnCollection GetColumnList()
        {
            return BindingTable.Columns;
        }
    }
}
