using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot {
    /// <summary>
    /// An information plot shows as a table of text parameters
    /// </summary>
    [RegisterPlotType]
    public class InformationPlot : InformationPlotBase, IFormulaEditorHost {

        public SynchResults SynchResults {
            get { return _SynchResults; }
            set { _SynchResults = value; }
        }

        #region The PlotType Registration Code

        /// <summary>
        /// Register the InformationPlot PlotType with the plot factory
        /// </summary>
        internal static void RegisterPlotType() {
            PlotFactory.RegisterPlotType(PlotType.Information, new PlotConstructor(ConstructInformationPlot));
        }

        /// <summary>
        /// This little stub allows us to construct an information plot from an existing plot surface
        /// </summary>
        private static void ConstructInformationPlot(PlotSurface plotSurface) {
            TabularPlot.ConstructTabularPlot(plotSurface, new InformationPlot());
        }

        #endregion // the PlotType registration code

        #region Construction and Initialization

        /// <summary>
        /// The first X-axis label is relabelled and a second is added, so the axis shows exactly
        /// two link labels after base initialisation.
        /// </summary>
        internal override void InitializeAxes() {
            base.InitializeAxes();
            XAxis.Labels[0].Text = PlotConstants.InformationPlotAddKeywordsLink;
            XAxis.AddLabel(PlotConstants.InformationPlotAddStatisticsLink);
            XAxis.ShowLabels = true;
        }

        /// <summary>
        /// Initialize a new information plot and its dependency properties
        /// </summary>
        public InformationPlot() {
            // The property getters return these cached fields, and the change callbacks fire only
            // on a change, so the registered defaults must be copied in here or the fields would
            // stay at their type defaults.
            _HighlightRow = (int)GetValue(HighlightRowProperty);
            _HighlightBackground = (Brush)GetValue(HighlightBackgroundProperty);
            _HighlightForeground = (Brush)GetValue(HighlightForegroundProperty);
            _Context = (InterpreterContext)GetValue(ContextProperty);
            _InformationParameters = new PlotParameterCollection<InformationParameter>();
            // Membership changes on the collection trigger a remeasure; this subscription is
            // removed again in Dispose.
            _InformationParameters.Changed += ParametersCollectionChanged;
            SetValue(ParametersPropertyKey, _InformationParameters);
            // Callers get a read-only view; all inserts and removals must go through AddParameter
            // and RemoveParameter so that item Changed handlers are hooked and released.
            _Parameters = _InformationParameters.AsReadOnly();
            // -1 means no row is armed for editing.
            _EditRow = -1;
        }

        /// <summary>
        /// Dispose of unmanaged resources used by the plot
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            // The collection handler is only detached on an explicit dispose, not on the finaliser
            // path.
            if (!disposing) return;
            _InformationParameters.Changed -= ParametersCollectionChanged;
        }

        #endregion // construction and initialization

        #region Public Model Properties

        /// <summary>
        /// Get the SELRODEX.Kaluza.Plot.PlotType.Information kind of plot we are
        /// </summary>
        public override PlotType PlotType {
            get { return PlotType.Information; }
        }

        /// <summary>
        /// Get the list of parameters to display on our plot
        /// </summary>
        public IList<InformationParameter> Parameters {
            get { return _Parameters; }
        }

        #endregion // public model properties

        #region Dependency Properties

        /// <summary>
        /// Dependency property identifier for the read-only <see cref="Parameters"/> property.
        /// </summary>
        private static readonly DependencyPropertyKey ParametersPropertyKey = DependencyProperty.RegisterReadOnly("Parameters", typeof(IList<InformationParameter>), typeof(InformationPlot), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Dependency property identifier for the <see cref="HighlightRow"/> property.
        /// </summary>
        public static readonly DependencyProperty HighlightRowProperty = DependencyProperty.Register("HighlightRow", typeof(int), typeof(InformationPlot), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsRender, HighlightRowPropertyChangedCallback));
        /// <summary>
        /// Get or set the index of the row to highlight in the plot
        /// </summary>
        public int HighlightRow {
            get { return _HighlightRow; }
            set { SetValue(HighlightRowProperty, value); }
        }
        /// <summary>
        /// Handle changes to the HighlightRow dependency property by updating the cached value
        /// </summary>
        private static void HighlightRowPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            InformationPlot plot = (InformationPlot)d;
            // The cache is updated before OnHighlightRowChanged runs, so handlers and the
            // remeasure check read the new value through HighlightRow.
            plot._HighlightRow = (int)eventArgs.NewValue;
            plot.OnHighlightRowChanged((int)eventArgs.OldValue, plot.HighlightRow);
        }

        /// <summary>
        /// Dependency property identifier for the <see cref="HighlightBackground"/> property.
        /// </summary>
        public static readonly DependencyProperty HighlightBackgroundProperty = DependencyProperty.Register("HighlightBackground", typeof(Brush), typeof(InformationPlot), new FrameworkPropertyMetadata(PlotBrushes.HighlightBackground, FrameworkPropertyMetadataOptions.AffectsRender, HighlightBackgroundPropertyChangedCallback));
        /// <summary>
        /// Get or set the background brush of the highlighted row in the plot
        /// </summary>
        public Brush HighlightBackground {
            get { return _HighlightBackground; }
            set { SetValue(HighlightBackgroundProperty, value); }
        }
        /// <summary>
        /// Handle changes to the HighlightBackground dependency property by updating the cached value
        /// </summary>
        private static void HighlightBackgroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            InformationPlot plot = (InformationPlot)d;
            plot._HighlightBackground = (Brush)eventArgs.NewValue;
        }

        /// <summary>
        /// Dependency property identifier for the <see cref="HighlightForeground"/> property.
        /// </summary>
        public static readonly DependencyProperty HighlightForegroundProperty = DependencyProperty.Register("HighlightForeground", typeof(Brush), typeof(InformationPlot), new FrameworkPropertyMetadata(PlotBrushes.HighlightText, FrameworkPropertyMetadataOptions.AffectsRender, HighlightForegroundPropertyChangedCallback));
        /// <summary>
        /// Get or set the foreground brush of the highlighted row in the plot
        /// </summary>
        public Brush HighlightForeground {
            get { return _HighlightForeground; }
            set { SetValue(HighlightForegroundProperty, value); }
        }
        /// <summary>
        /// Handle changes to the HighlightForeground dependency property by updating the cached value
        /// </summary>
        private static void HighlightForegroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            InformationPlot plot = (InformationPlot)d;
            plot._HighlightForeground = (Brush)eventArgs.NewValue;
        }

        /// <summary>
        /// Dependency property identifier for the <see cref="Context"/> property.
        /// </summary>
        public static readonly DependencyProperty ContextProperty = DependencyProperty.Register("Context", typeof(InterpreterContext), typeof(InformationPlot), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, ContextPropertyChangedCallback));
        /// <summary>
        /// Get or set the interpreter context for this plot
        /// </summary>
        public override InterpreterContext Context {
            get { return _Context; }
            set { SetValue(ContextProperty, value); }
        }
        /// <summary>
        /// Handle changes to the Context dependency property by updating the cached value
        /// </summary>
        private static void ContextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            InformationPlot plot = (InformationPlot)d;
            // Definitions are deleted while _Context still holds the old context, before the new
            // one is stored.
            plot.DeleteComputeEngineDefinitions();
            plot._Context = (InterpreterContext)eventArgs.NewValue;
        }

        #endregion // Dependency Properties

        #region Public Methods

        /// <summary>
        /// Add a new parameter to the end of this plot's parameters collection.
        /// </summary>
        /// <returns>The new InformationParameter object.</returns>
        public InformationParameter AddParameter() {
            // Appends at index Count, which List-style Insert accepts as the end position.
            return AddParameter(_InformationParameters.Count);
        }

        /// <summary>
        /// Add a new parameter to the end of this plot's parameters collection with
        /// the specified arguments.
        /// </summary>
        /// <param name="description">The description for the information parameter.</param>
        /// <param name="value">The value for the information parameter.</param>
        /// <returns>The new InformationParameter object.</returns>
        public InformationParameter AddParameter(string description, string value) {
            return AddParameter(_InformationParameters.Count, description, value);
        }

        /// <summary>
        /// Add a new parameter at the specified index of this plot's parameters collection.
        /// </summary>
        /// <param name="index">The (zero-based) index to insert the parameter.</param>
        /// <returns>The new InformationParameter object.</returns>
        public InformationParameter AddParameter(int index) {
            InformationParameter p = new InformationParameter(this);
            InsertParameter(index, p);
            return p;
        }

        /// <summary>
        /// Add a new parameter at the specified index of this plot's parameters collection
        /// with the specified arguments.
        /// </summary>
        /// <param name="index">The (zero-based) index to insert the parameter.</param>
        /// <param name="description">The description for the information parameter.</param>
        /// <param name="value">The value for the information parameter.</param>
        /// <returns>The new InformationParameter object.</returns>
        public InformationParameter AddParameter(int index, string description, string value) {
            InformationParameter p = new InformationParameter(this, description, value);
            InsertParameter(index, p);
            return p;
        }

        /// <summary>
        /// Remove the parameter at the end of the parameters collection from this plot.
        /// </summary>
        /// <returns>True if the operation was successful; otherwise false if the parameter
        /// could not be removed.</returns>
        public bool RemoveParameter() {
            // On an empty collection this passes -1, which DeleteParameter rejects, so the result
            // is false rather than an exception.
            return RemoveParameter(_InformationParameters.Count - 1);
        }

        /// <summary>
        /// Remove the parameter at the specified index from the collection.
        /// </summary>
        /// <param name="index">The index of the parameter to remove.</param>
        /// <returns>True if the operation was successful; otherwise false if the parameter
        /// could not be removed.</returns>
        public bool RemoveParameter(int index) {
            return DeleteParameter(index);
        }

        /// <summary>
        /// Remove the specified parameter from the collection.
        /// </summary>
        /// <param name="parameter">The parameter to remove.</param>
        /// <returns>True if the operation was successful; otherwise false if the parameter
        /// could not be removed.</returns>
        public bool RemoveParameter(InformationParameter parameter) {
            if (parameter == null) throw new ArgumentNullException("parameter");
            int index = _InformationParameters.IndexOf(parameter);
            // Unlike the index overloads, a parameter that is not in the list throws instead of
            // returning false.
            if (index < 0) throw new ArgumentException(NotInParameterList, "parameter");
            return RemoveParameter(index);
        }
        private const string NotInParameterList = "Argument not in information plot parameters list!";

        /// <summary>
        /// called when the value of the HighlightRow dependency property changes
        /// </summary>
        protected void OnHighlightRowChanged(int oldSelectionRowIndex, int newSelectionRowIndex) {
            // A remeasure is only needed when the highlight crosses between an existing row and
            // the extra slot at index Count, because that decides Layout.HasExtraRow. With 3
            // parameters, moving from row 1 to row 3 remeasures; moving from row 0 to row 2 does
            // not. -1 counts as an existing-row index here.
            if ((oldSelectionRowIndex < _InformationParameters.Count) ^ (newSelectionRowIndex < _InformationParameters.Count))
                InvalidateAllMeasures();
            HighlightRowChangedEventArgs eventArgs = new HighlightRowChangedEventArgs(HighlightRowChangedEvent,
                oldSelectionRowIndex, newSelectionRowIndex, Tag);
            OnHighlightRowChanged(eventArgs);
        }

        /// <summary>
        /// Invoked from the Formula class when our formula text changes
        /// </summary>
        /// <remarks>
        /// This allows the editor for the text values to raise an event suitable for an undo service
        /// </remarks>
        internal void OnFormulaTextChanged(int rowIndex, int columnIndex, string text) {
            // Row and column identify the edited cell, and Tag is passed through so undo handlers
            // can find the owning plot.
            FormulaChangedEventArgs eventArgs = new FormulaChangedEventArgs(FormulaChangedEvent,
                rowIndex, columnIndex, text, Tag);
            OnFormulaChanged(eventArgs);
        }

        /// <summary>
        /// called when a row has been deleted from an information plot
        /// </summary>
        internal void OnRowDeleted(int rowIndex) {
            RowDeletedEventArgs eventArgs = new RowDeletedEventArgs(RowDeletedEvent, rowIndex, Tag);
            OnRowDeleted(eventArgs);
        }

        #endregion // public methods

        #region RoutedEvents

        #region HighlightRowChanged Event

        /// <summary>
        /// Raised to announce that the value of the HighlightRow property has changed.
        /// </summary>
        public event EventHandler<HighlightRowChangedEventArgs> HighlightRowChanged {
            add { AddHandler(HighlightRowChangedEvent, value); }
            remove { RemoveHandler(HighlightRowChangedEvent, value); }
        }
        /// <summary>
        /// Identifies the HighlightRowChanged routed event.
        /// </summary>
        public static readonly RoutedEvent HighlightRowChangedEvent = EventManager.RegisterRoutedEvent("HighlightRowChanged", RoutingStrategy.Bubble, typeof(EventHandler<HighlightRowChangedEventArgs>), typeof(InformationPlot));
        /// <summary>
        /// Raise the HighlightRowChanged event.
        /// </summary>
        protected virtual void OnHighlightRowChanged(HighlightRowChangedEventArgs e) {
            RaiseEvent(e);
        }

        #endregion // HighlightRowChanged Event

        #region FormulaChanged Event

        /// <summary>
        /// Announce that the text of a row formula has changed.
        /// </summary>
        public event EventHandler<FormulaChangedEventArgs> FormulaChanged {
            add { AddHandler(FormulaChangedEvent, value); }
            remove { RemoveHandler(FormulaChangedEvent, value); }
        }
        /// <summary>
        /// Identifies the FormulaChanged routed event.
        /// </summary>
        public static readonly RoutedEvent FormulaChangedEvent = EventManager.RegisterRoutedEvent("FormulaChanged", RoutingStrategy.Bubble, typeof(EventHandler<FormulaChangedEventArgs>), typeof(InformationPlot));
        /// <summary>
        /// Raise the FormulaChanged event.
        /// </summary>
        protected virtual void OnFormulaChanged(FormulaChangedEventArgs e) {
            RaiseEvent(e);
        }

        #endregion // FormulaChanged Event

        #region RowDeleted Event

        /// <summary>
        /// Announce that a row has been deleted from an information plot.
        /// </summary>
        public event EventHandler<RowDeletedEventArgs> RowDeleted {
            add { AddHandler(RowDeletedEvent, value); }
            remove { RemoveHandler(RowDeletedEvent, value); }
        }
        /// <summary>
        /// Identifies the RowDeleted routed event.
        /// </summary>
        public static readonly RoutedEvent RowDeletedEvent = EventManager.RegisterRoutedEvent("RowDeleted", RoutingStrategy.Bubble, typeof(EventHandler<RowDeletedEventArgs>), typeof(InformationPlot));
        /// <summary>
        /// Raise the RowDeleted event.
        /// </summary>
        protected virtual void OnRowDeleted(RowDeletedEventArgs e) {
            RaiseEvent(e);
        }

        #endregion // RowDeleted Event

        #endregion // RoutedEvents

        #region Layout Measure and Drawing

        /// <summary>
        /// Accept a visitor to this information plot
        /// </summary>
        public override void Accept(IPlotLayerVisitor visitor) {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.Visit(this);
        }

        /// <summary>
        /// Measure the information plot, saving computed preferred layout values
        /// for the drawing code.
        /// </summary>
        /// <remarks>
        /// We need to compute our preferred layout in order to correctly draw the
        /// tabular backgrounds behind information plot table cells.  Avoid computing
        /// a preferred size that is larger.  Compute according to the current
        /// container's size:
        /// 
        /// Measure the width of every string value in the table and find the width of
        /// the data column and the value column.  Run each column width through the layout
        /// width measurement to determine the row width itself.  Compare this row
        /// width to the width of the data plot layout component itself.
        /// 
        /// IF our row width is wider than the measured data plot in the horizontal direction,
        /// subtract the extra width from the data column and
        /// re-measure the layout width assuming the new layout.
        /// 
        /// So now we have new column widths and a row width that fits inside of our
        /// width.  The last step is to figure out the number of rows.
        /// </remarks>
        protected override void MeasureLayout(Size availableSize) {
            base.MeasureLayout(availableSize);
            // Once an infinite height has been seen, this stays true for the life of the plot; a
            // later finite measure does not reset it.
            _IsUnconstrained |= Double.IsInfinity(availableSize.Height);
            // The extra row is the empty slot just past the last parameter, where a new row can be
            // typed. It only exists while highlighting, in unconstrained height, with that slot
            // highlighted.
            Layout.HasExtraRow = Highlight && _IsUnconstrained && HighlightRow == _InformationParameters.Count;
            // Column widths are measured first because row layout and _ColumnLayout depend on
            // them.
            MeasureLayoutRows(availableSize, MeasureLayoutColumns());
        }

        /// <summary>
        /// Draw the content of this visual.
        /// </summary>
        protected override void DrawContent(DrawingContext dc) {
            base.DrawContent(dc);
            // The highlight is painted before the text so the text is drawn over it.
            DrawHighlightBackground(dc);

            int rowIndex = 0; Point topLeft = new Point(0, Layout.AxisMargin);
            List<InformationSheetItemRowResult> results = new List<InformationSheetItemRowResult>();
            foreach (InformationParameter infoParam in _InformationParameters) {
                // A row-level foreground; a coloured result only overrides it for its own cell.
                Brush foreground = Highlight && rowIndex == HighlightRow ? HighlightForeground : Foreground;
                topLeft.X = Layout.AxisMargin + Layout.ColumnMargin;
                int colIndex = 0;
                string dataValue = string.Empty, resultValue = string.Empty;
                Brush curForeground = foreground;
                foreach (InformationFormula formula in infoParam.Formulas) {
                    FormulaResult result = EvaluateFormula(formula);
                    // The first formula is reported as the data value; any later formula
                    // overwrites the result value.
                    if (colIndex == 0)
                        dataValue = result.Value;
                    else
                        resultValue = result.Value;
                    if (result.Result is ColorTextValue) {
                        ColorTextValue colorValue = result.Result as ColorTextValue;
                        curForeground = colorValue.Color;
                    }
                    // Reads the shared two-column layout from MeasureLayoutRows, so every row uses
                    // the same column widths.
                    double colWidth = _ColumnLayout[colIndex++];
                    // Error cells register a tooltip area covering the whole cell.
                    if (result.IsError)
                        ToolTipMonitor.Locations.Add(new ToolTipLocation(topLeft, colWidth, Layout.RowHeight, result.ToolTip));
                    DrawContentValue(dc, topLeft, result.Value, colWidth, (result.IsError) ? ErrorHighlight : curForeground);
                    topLeft.X += colWidth + Layout.ColumnMargin;
                    // Resets the colour so a ColorTextValue in one cell does not carry into the
                    // next.
                    curForeground = foreground;
                }

                results.Add(new InformationSheetItemRowResult(dataValue, resultValue));
                ++rowIndex;
                topLeft.Y += Layout.RowHeight;
            }
            // Results are handed to the callback on every render, one entry per parameter in
            // display order.
            if (_SynchResults != null) {
                _SynchResults(results);
            }
        }
        #endregion // layout measure and drawing

        #region Mouse Binding Code

        /// <summary>
        /// Check the mouse position on a mouse button down event on our information plot.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            DoMouseLeftButtonDown(e.GetPosition(this));
        }

        /// <summary>
        /// Check the mouse position on a mouse move on our information plot.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e) {
            base.OnMouseMove(e);
            DoMouseMove(e.GetPosition(this), e.LeftButton);
        }

        /// <summary>
        /// Check the mouse position on a mouse button up event on our information plot.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e) {
            base.OnMouseLeftButtonUp(e);
            // Handled is only set when an editor was actually opened.
            if (DoMouseLeftButtonUp(e.GetPosition(this), e.ClickCount)) e.Handled = true;
        }

        /// <summary>
        /// Handle a mouse leaving this plot.
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e) {
            base.OnMouseLeave(e);
            DoMouseLeave();
        }

        /// <summary>
        /// Handle a change in highlighting.
        /// </summary>
        protected override void OnHighlightChanged() {
            base.OnHighlightChanged();
            // Highlight affects HasExtraRow and editability, so layout must be recomputed.
            InvalidateAllMeasures();
        }

        #endregion // mouse binding code

        #region Compute Engine Integration

        /// <summary>
        /// Check our visibility condition in order to decide if we need to update or
        /// redraw our contained definitions.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e) {
            base.OnVisibleChanged(e);
            // Definitions are kept while exporting, or while both the compute engine and the UI
            // are visible; otherwise they are deleted.
            if (IsExport || (IsComputeEngineVisible && IsUserInterfaceVisible)) {
                UpdateComputeEngineDefinitions();
                InvalidateAllMeasures(); // need to recalculate, e.g., when deleting the first table
            } else
                DeleteComputeEngineDefinitions();
        }

        /// <summary>
        /// Update all of the compute engine definitions for the plot
        /// </summary>
        public override bool UpdateComputeEngineDefinitions() {
            foreach (InformationParameter parameter in _InformationParameters)
                parameter.UpdateComputeEngineDefinitions();
            // Parameters are updated first, then the base definitions, and the base result is
            // returned.
            return base.UpdateComputeEngineDefinitions();
        }

        /// <summary>
        /// Delete all of the compute engine definitions for the plot
        /// </summary>
        public override void DeleteComputeEngineDefinitions() {
            // no need to check if parameter's container is dirty, we just delete its definitions
            foreach (InformationParameter parameter in _InformationParameters)
                parameter.DeleteComputeEngineDefinitions();
        }

        #endregion // compute engine integration

        #region Helpers: structure, layout, and representation

        /// <summary>
        /// Insert a parameter at the given index into the collection.
        /// </summary>
        private void InsertParameter(int index, InformationParameter parameter) {
            _InformationParameters.Insert(index, parameter);
            // Each inserted parameter is subscribed here and unsubscribed in DeleteParameter; any
            // other route would leak or miss handlers.
            parameter.Changed += ParameterChanged;
            InvalidateAllMeasures();
            OnChanged();
        }

        /// <summary>
        /// Delete the indicated range if possible; do nothing if the indicated indexes don't fit
        /// </summary>
        /// <returns>True if the delete operation completed successfully; otherwise false</returns>
        private bool DeleteParameter(int index) {
            // handle small index invalid
            if (index < 0 || index >= _InformationParameters.Count) return false;
            InformationParameter parameter = _InformationParameters[index];
            // The item is removed before it is disposed, so any change it raises while disposing
            // no longer sees it in the collection.
            _InformationParameters.RemoveAt(index);
            // The handler is detached before Dispose, so a Changed raised during Dispose does not
            // remeasure.
            parameter.Changed -= ParameterChanged;
            parameter.Dispose();
            InvalidateAllMeasures();
            OnChanged();
            return true;
        }

        /// <summary>
        /// Calculate the maximum width of the combined data, results columns in the information
        /// plot.  The return value is an array of columns holding the layout of each column in
        /// the table.  Thus the array size is always twice the number of parameters we contain.
        /// </summary>
        private double[] MeasureLayoutColumns() {
            // This sizing assumes two formulas per parameter, data then result. Entries stay laid
            // out in pairs: [data0, result0, data1, result1, ...].
            double[] columns = new double[_InformationParameters.Count * 2];
            int columnIndex = 0; string value;
            foreach (InformationParameter parameter in _InformationParameters)
                foreach (InformationFormula formula in parameter.Formulas) {
                    value = EvaluateFormula(formula).Value;
                    // Null or empty values keep their slot at width 0.
                    if (!String.IsNullOrEmpty(value))
                        columns[columnIndex] = Layout.MeasureString(value, false).Width;
                    ++columnIndex;
                }
            return columns;
        }

        /// <summary>
        /// Use the data and value columns to layout rows.
        /// </summary>
        /// <param name="availableSize">The available size parameter in our measure.</param>
        /// <param name="columns">The column layout we are using to layout the component.</param>
        /// <remarks>
        /// Avoid computing a preferred size larger than the available space.  Layout the rows
        /// according to the current container's size.   Make sure that the final layout
        /// fits in the available space.
        /// </remarks>
        private void MeasureLayoutRows(Size availableSize, IList<double> columns) {
            // hack for formula editor to get around some layout problems with blank cells
            if (columns.Count == 2 && DoubleUtilities.IsZero(columns[0]))
                columns[0] = 0.5 * Math.Max(MeasuredSize.Width - 3 * ColumnMargin - 2 * Layout.AxisMargin, 0d);

            // handle one or both dimensions of available space infinite by assuming we are sizing
            // to content, except that we still make sure we fit our container's other dimension
            double width = availableSize.Width;
            // A finite width, or no parameters, uses the already measured width. Only an infinite
            // width sizes to content.
            if (!Double.IsInfinity(width) || columns.Count < 2)
                width = MeasuredSize.Width;
            else {
                // These hold the widest data and result cells. For columns [40,60,70,30], maxWidth
                // is 70 and maxValueWidth is 60.
                double maxWidth = columns[0], maxValueWidth = columns[1];
                for (int i = 2; i < columns.Count; i+=2) {
                    if (maxWidth < columns[i]) maxWidth = columns[i];
                    if (maxValueWidth < columns[i + 1]) maxValueWidth = columns[i + 1];
                }
                // The content width is never allowed below the measured width.
                width = Math.Max(Layout.MeasureWidthFromLayoutWidth(Layout.CalculateRowWidth(maxWidth, maxValueWidth)),
                    MeasuredSize.Width);
            }
            double layoutWidth = Layout.LayoutWidthFromMeasureWidth(width);
            // IF we have no values we are operating in compact format, so
            // just divide the width into halves; otherwise, do the aligned data, result
            // column analysis when there are two or more values.
            if (columns.Count < 2) {
                // With no parameters there is one blank row split into equal halves between three
                // margins.
                double colWidth = 0.5 * Math.Max(layoutWidth - 3 * ColumnMargin, 0d);
                _ColumnLayout = new double[] { colWidth, colWidth };
                Layout.RowWidth = layoutWidth;
                Layout.RowCount = 1;
            } else {
            // This layout does not take into account any slack width for word wrapping.
                // construct an array of [data, result] columns
                double[,] rowColumns = new double[columns.Count, 2]; 
                rowColumns.Initialize();

                int numRows = 0;
                for (int i = 0; i < columns.Count; ) {
                    rowColumns[numRows, 0] = columns[i++];
                    rowColumns[numRows, 1] = columns[i++];
                    ++numRows;
                }
                // Find the column layout for the widest parameter row
                for (int rowIndex = 1; rowIndex <= numRows; ++rowIndex) {
                    if (rowColumns[0, 0] < rowColumns[rowIndex, 0]) rowColumns[0, 0] = rowColumns[rowIndex, 0];
                    if (rowColumns[0, 1] < rowColumns[rowIndex, 1]) rowColumns[0, 1] = rowColumns[rowIndex, 1];
                }
                Layout.RowWidth = Layout.CalculateRowWidth(rowColumns[0, 0], rowColumns[0, 1]);
                _ColumnLayout = new double[] { rowColumns[0, 0], rowColumns[0, 1] };
                Layout.RowCount = numRows;

                // IF the row width is too wide for the current available size, we need
                // to apply a heuristic to squeeze in more space.  Adjust the data column first
                // to make up to the row width.
                if (Layout.RowWidth > layoutWidth) {
                    // Overflow is taken from the data column first. For example, with RowWidth
                    // 300, layoutWidth 250 and data 120, data becomes 70.
                    _ColumnLayout[0] -= Layout.RowWidth - layoutWidth;

                    // next, if the data width became less than the minimum, adjust the value column
                    if (_ColumnLayout[0] < Layout.MinColumnWidth) {
                        // If data fell below the minimum, the shortfall is taken from the value
                        // column, and neither column goes below the minimum. With a minimum of 80,
                        // data 70 and value 100, value becomes 90 and data becomes 80.
                        _ColumnLayout[1] = Math.Max(_ColumnLayout[1] - (Layout.MinColumnWidth - _ColumnLayout[0]),
                            Layout.MinColumnWidth);
                        _ColumnLayout[0] = Layout.MinColumnWidth;
                    }

                    // readjust the parameter grid total width to account for trimmed values
                    Layout.RowWidth = Layout.CalculateRowWidth(_ColumnLayout[0], _ColumnLayout[1]);
                }
            }
        }

        /// <summary>
        /// Draw the highlight background in our visual.
        /// </summary>
        private void DrawHighlightBackground(DrawingContext dc) {
            // HighlightRow may equal RowCount, which is the extra new-row slot.
            if (!Highlight || HighlightRow < 0 || HighlightRow > Layout.RowCount) return;
            Rect background = new Rect(Layout.AxisMargin, HighlightRow * Layout.RowHeight + Layout.AxisMargin,
                Layout.LayoutWidthFromMeasureWidth(MeasuredSize.Width), Layout.RowHeight);
            dc.DrawRectangle(HighlightBackground, null, background);
        }

        internal void DoMouseLeftButtonDown(Point mousePosition) {
            int newRowIndex = RowIndexFromMousePosition(mousePosition);
            // if mouse down is in the currently highlighted row, make ready to edit that row
            if (newRowIndex == HighlightRow)
                _EditRow = newRowIndex;
            // otherwise, make no row editable and update highlight row
            else {
                _EditRow = -1;
                HighlightRow = newRowIndex;
            }
        }

        internal void DoMouseMove(Point mousePosition, MouseButtonState leftButtonState) {
            // Only drags move the highlight; plain hovering does not.
            if (leftButtonState != MouseButtonState.Pressed) return;
            int newRowIndex = RowIndexFromMousePosition(mousePosition);
            if (newRowIndex == HighlightRow) return;
            else {
                // Dragging to another row disarms a pending edit.
                _EditRow = -1;
                HighlightRow = newRowIndex;
            }
        }

        /// <returns>True if the editor is ready to accept text input (e.g.) after a single click;
        /// otherwise false</returns>
        internal bool DoMouseLeftButtonUp(Point mousePosition, int clickCount) {
            bool result = false;
            // if the editable row is set and we generated a single click, we can begin to edit
            // after the highlight row is set
            if (clickCount == 1) {
                // The highlight is set first so a click in an unhighlighted row still highlights
                // it, while editing requires that _EditRow was armed on the same row.
                HighlightRow = RowIndexFromMousePosition(mousePosition);
                if (HighlightRow == _EditRow && BeginEditingRow(_EditRow, mousePosition))
                    result = true;
            }
            // Always disarmed after release, so an edit needs a fresh press in a highlighted row.
            _EditRow = -1;
            return result;
        }

        internal void DoMouseLeave() {
            // Leaving the plot disarms editing, so releasing the button after coming back does not
            // open an editor.
            _EditRow = -1;
        }

        /// <summary>
        /// Work out the index for the hit row given the position parameter
        /// </summary>
        private int RowIndexFromMousePosition(Point position) {
            // RowCount + 1 includes the extra new-row slot. With no parameters only row 0 is
            // hittable.
            int maxRows = _InformationParameters.Count == 0 ? 1 : Layout.RowCount + 1;
            // Positions above the top margin give negative indexes, and those are not clipped
            // here.
            int result = (int)Math.Floor((position.Y - Layout.AxisMargin) / Layout.RowHeight);
            if (result >= maxRows) result = -1;
            return result;
        }

        /// <summary>
        /// Take the mouse position parameter given and calculate a column index from it.
        /// </summary>
        private int ColumnIndexFromMousePosition(Point position) {
            // Rule 1. The mouse position must be at or to the right of the axis margin on the left
            // Rule 2. The mouse position must be within an existing column
            // Rule 3. The "last" column in the line extends over the right part of the line
            // Rule 4. Given a column c, that column's total width is equal to the column margin (c) +
            // the column layout value (v) at the column's index (i).  Column i starts at the sum of all columns
            // to the left of i plus one extra column margin.
            if (position.X < Layout.AxisMargin) return -1;
            // Each margin gap counts toward the column on its right. With AxisMargin 5,
            // ColumnMargin 4 and widths [50,80], X < 59 gives 0 and X from 59 up to 143 gives 1.
            double sum = Layout.AxisMargin + Layout.ColumnMargin;
            for (int i = 0; i < _ColumnLayout.Length; i++) {
                sum += _ColumnLayout[i];
                if (position.X < sum) return i;
                sum += Layout.ColumnMargin;
            }
            // Past the last column, the row's remaining width up to the right margin still hits
            // the last column.
            if (position.X < MeasuredSize.Width - Layout.AxisMargin) return _ColumnLayout.Length - 1;
            return -1;
        }

        /// <summary>
        /// Edit the plot given the mouse position- if there is an information parameter in that mouse position,
        /// open a text editing area associated with it.  Otherwise, exit.
        /// </summary>
        private bool BeginEditingRow(int rowIndex, Point position) {
            int columnIndex = ColumnIndexFromMousePosition(position);
            if (rowIndex >= 0 && columnIndex >= 0) {
                // With the two-entry layout this reduces to rowIndex, since (row*2 + col)/2 drops
                // the column.
                int parameterIndex = (rowIndex * _ColumnLayout.Length + columnIndex) / 2;
                // An index equal to Count is allowed, so the extra slot can open an editor for a
                // new parameter.
                if (parameterIndex >= 0 && parameterIndex <= _InformationParameters.Count && CanEditContent(parameterIndex, columnIndex)) {
                    InformationEditorContext context = new InformationEditorContext(this, parameterIndex, columnIndex);
                    return context.CreateEditor();
                }
            }
            return false;
        }

        internal bool CanEditContent(int parameterIndex, int columnIndex) {
            // A cell can be edited if it fits within the measured height. The extra slot is the
            // one exception, allowed in highlighted unconstrained mode.
            if (GetContentRectangle(parameterIndex, columnIndex).Bottom <= MeasuredSize.Height)
                return true;
            return (Highlight && parameterIndex == _InformationParameters.Count && _IsUnconstrained);
        }

        internal Rect GetContentRectangle(int parameterIndex, int columnIndex) {
            double left = Layout.AxisMargin + Layout.ColumnMargin;
            for (int i = 0; i < columnIndex; i++)
                left += _ColumnLayout[i] + Layout.ColumnMargin;
            // Non-last columns are at least MinColumnWidth wide. The last column stretches to the
            // measured right edge less 5.
            double width = (columnIndex < _ColumnLayout.Length - 1) ? Math.Max(MinColumnWidth, _ColumnLayout[columnIndex]) :
                MeasuredSize.Width - left - 5d;
            double height = Layout.RowHeight;
            double top = Layout.AxisMargin + parameterIndex * height;
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// Handles changes in collection memberships by invalidating this plot's measure.
        /// </summary>
        private void ParametersCollectionChanged(object sender, EventArgs e) {
            InvalidateAllMeasures(); // clearing collection
        }

        /// <summary>
        /// Handle property-level InformationParameter events by invalidating this visual.
        /// </summary>
        private void ParameterChanged(object sender, EventArgs e) {
            InvalidateAllMeasures(); // property change
        }

        #endregion // layout and representation helpers

        #region Private Fields

        private readonly PlotParameterCollection<InformationParameter> _InformationParameters;
        private readonly IList<InformationParameter> _Parameters;
        // only define non-dependency properties below
        private double[] _ColumnLayout;
        private int _HighlightRow;
        private Brush _HighlightBackground;
        private Brush _HighlightForeground;
        private InterpreterContext _Context;
        private int _EditRow;
        private bool _IsUnconstrained;
        private SynchResults _SynchResults;

        #endregion // private fields

        #region IFormulaEditorHost Members

        UIElementCollection IFormulaEditorHost.Children {
            get { return Children; }
        }

        event RoutedEventHandler IFormulaEditorHost.Unloaded {
            add { Unloaded += value; }
            remove { Unloaded -= value; }
        }

        event EventHandler IFormulaEditorHost.LayoutUpdated {
            add { LayoutUpdated += value; }
            remove { LayoutUpdated -= value; }
        }

        #endregion
    }
}
