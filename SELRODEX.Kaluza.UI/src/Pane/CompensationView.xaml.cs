/*
 * Shows and edits a spillover matrix and a companion autofluorescence column for the presenter's
 * current data set, and lets the user copy values to other data sets through a popup pane. Linking
 * calls LoadFromModel, and every model change calls it again. It sets visibility and read-only
 * state, rebuilds the spillover grid's columns and bindings when their count changes, refreshes
 * the headers, and briefly outlines a cell that another presenter changed. Edits are checked as
 * the user types and again on commit, and only values that parse and don't validate as Error reach
 * the presenter, after which a fading snapshot of the edited box is shown. The copy pane opens and
 * closes through width animations, window-level mouse and deactivation events also close it, and
 * two scroll viewers mirror each other's horizontal offset.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using UIPropertyPath = System.Windows.PropertyPath;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Keyboard = System.Windows.Input.Keyboard;
using TextAlignment = System.Windows.TextAlignment;
using TextWrapping = System.Windows.TextWrapping;
using Color = System.Windows.Media.Color;
using UIPoint = System.Windows.Point;
using Binding = System.Windows.Data.Binding;
using BindingMode = System.Windows.Data.BindingMode;
using Duration = System.Windows.Duration;
using Timer = System.Timers.Timer;
using ProgressBar = System.Windows.Controls.ProgressBar;
using UIApplication = System.Windows.Application;
using UserControl = System.Windows.Controls.UserControl;
using UIPath = System.IO.Path;
using Brush = System.Windows.Media.Brush;
using DoubleAnimation = System.Windows.Media.Animation.DoubleAnimation;
using Brushes = System.Windows.Media.Brushes;
using Localization = SELRODEX.Kaluza.UI.Properties.Resources;
using ComboBox = System.Windows.Controls.ComboBox;
using Rectangle = System.Windows.Shapes.Rectangle;
using AllStyles = SELRODEX.Kaluza.UI.Common.Resources.AllStyles;
using FontToWidthConverter = SELRODEX.Kaluza.UI.Common.Resources.FontToWidthConverter;
using DataGrid = Microsoft.Windows.Controls.DataGrid;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using DataGridTextColumn = Microsoft.Windows.Controls.DataGridTextColumn;
using DataGridBoundColumn = System.Windows.Controls.DataGridBoundColumn;
using DataGridRowHeader = Microsoft.Windows.Controls.DataGridRowHeader;
using DataGridEndingEditEventArgs = Microsoft.Windows.Controls.DataGridEndingEditEventArgs;
using DataGridBeginningEditEventArgs = Microsoft.Windows.Controls.DataGridBeginningEditEventArgs;
using System.Windows.Input;
using System.Reflection;
using System.Windows.Documents;

namespace SELRODEX.Kaluza.UI.Pane
{
    public partial class CompensationView : BaseView
    {
        /// <summary>
        /// Width of the autofluorescence grid's column, and the end or start width of its show and
        /// hide animations. It holds 71 only until UpdateCellWidths measures the real text.
        /// </summary>
        private double AutofluorescenceWidth = 71.0;

        /// <summary>
        /// Popup taken from the resources in the constructor. Its Child is cast to CopyPane
        /// everywhere, so the resource must hold a CopyPane as its child.
        /// </summary>
        private Popup CopyPanePopup;

        /// <summary>
        /// Created lazily by DoChangeHighlight and detached in OnUnlinked. Each Tick clears the
        /// outline and stops the timer, so it acts as a one-shot 300 ms delay.
        /// </summary>
        private DispatcherTimer HighlightTimer = null;

        /// <summary>
        /// Cell whose border is currently outlined. Timer_Tick clears its BorderBrush, so it has to
        /// be set before the timer first starts.
        /// </summary>
        private DataGridCell HighlightCell = null;


        public CompensationView()
        {
            InitializeComponent();

            // Window-level handlers are attached on Loaded, because Window.GetWindow needs the
            // control to already sit in a window's tree.
            Loaded += CompensationView_Loaded;

            CopyPanePopup = AllStyles.FindResource<Popup>(this, "popupCopyToDataSets");
            CopyPane copyPane = (CopyPane)CopyPanePopup.Child;
            // HideClick and CancelCopyClick both go to ButtonHide_Click, so hiding and cancelling
            // close the pane the same way without copying.
            copyPane.HideClick += ButtonHide_Click;
            copyPane.SelectAllClick += SelectAll_Click;
            copyPane.SelectNoneClick += SelectNone_Click;
            copyPane.DoCopyClick += DoCopy_Click;
            copyPane.CancelCopyClick += ButtonHide_Click;
        }


        /// <summary>
        /// Typed view of the base model. The cast throws InvalidCastException if the base holds any
        /// other model type.
        /// </summary>
        public new AnalysisModel Model
        {
            get { return (AnalysisModel)base.Model; }
        }

        /// <summary>
        /// Typed view of the base presenter; every presenter call in this view goes through this
        /// cast.
        /// </summary>
        public new CompensationPresenter Presenter
        {
            get { return (CompensationPresenter)base.Presenter; }
        }

        internal DataGrid Grid
        {
            get { return grid; }
        }

        internal DataGrid GridAuto
        {
            get { return gridAuto; }
        }


        protected override void OnLinked(EventArgs e)
        {
            SheetCommands.AddPlotSliderBindings(this);
            base.OnLinked(e);

            // Data context is set after linked to avoid binding before ready.
            DataContext = this;

            DataSetBox.AttributesPresenter = Presenter;

            // LoadFromModel runs last, after DataContext and AttributesPresenter are set. Passing
            // null skips the change-highlight step at its end.
            LoadFromModel(null);
        }

        protected override void OnUnlinked(EventArgs e)
        {
            // Undoes the AddPlotSliderBindings call made in OnLinked.
            SheetCommands.RemovePlotSliderBindings(this);

            base.OnUnlinked(e);

            // Detaching Tick lets the timer be dropped. A later DoChangeHighlight builds a fresh
            // one because the field is null again.
            if (HighlightTimer != null)
            {
                HighlightTimer.Tick -= Timer_Tick;

                HighlightTimer = null;
            }
        }

        /// <summary>
        /// Passes the event on so LoadFromModel can tell an outside change, which carries a
        /// selection, from the initial link, which passes null.
        /// </summary>
        protected override void ModelChanged(ModelChangedEventArgs e)
        {
            base.ModelChanged(e);

            LoadFromModel(e);
        }

        /// <summary>
        /// Refreshes visibility, read-only state, the link button and the columns on every call;
        /// only the final highlight step uses e.
        /// </summary>
        internal void LoadFromModel(ModelChangedEventArgs e)
        {
            // Example: with no data set selected (index -1) and not in compensation mode, the
            // method returns before touching any control, so all of them keep their previous
            // state.
            if (Presenter.CurrentDataSetIndex == -1 && !Presenter.IsCompensation)
            {	// Nothing to show.
                return;
            }
            
            // Setting Data sets.
            if ((Presenter.IsComposite && Presenter.IsCompensationLinked) || Presenter.IsCompensation || ApplicationState.CurrentState.IsAcquisition)
            {
                // The data set picker is hidden for linked composites, in compensation mode and
                // during acquisition; in every other case it is shown.
                DataSetBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                DataSetBox.Visibility = Visibility.Visible;
            }

            // Only load the data grid and show the toolbar if there is a spillover matrix to be seen
            if(Presenter.Spillover.Count == 0 || Presenter.InAssignmentMode)
            {
                // With no spillover values, or in assignment mode, the grids and toolbar are
                // hidden. The instruction text appears only outside assignment mode, so assignment
                // mode shows none of these.
                grid.Visibility = Visibility.Collapsed;
                gridAuto.Visibility = Visibility.Collapsed;
                spToolBar.Visibility = Visibility.Collapsed;
                tbInstruction.Visibility = Presenter.InAssignmentMode ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                grid.Visibility = Visibility.Visible;
                // The autofluorescence grid follows its toggle button, so its shown or hidden
                // state survives a reload.
                gridAuto.Visibility = btnAutoFl.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                spToolBar.Visibility = Visibility.Visible;
                tbInstruction.Visibility = Visibility.Collapsed;

                if(Presenter.IsCompensation && !Presenter.InAssignmentMode && !Presenter.HasVerification)
                {
                    // Compensation results without assignment mode and without verification are
                    // read-only. Every other combination allows editing in both grids.
                    gridAuto.IsReadOnly = true;
                    grid.IsReadOnly = true;
                }
                else
                {
                    gridAuto.IsReadOnly = false;
                    grid.IsReadOnly = false;
                }
				// Update the window with respect to number of decimal places
                UpdateCellWidths();
            }

            
            // Only the selected sheet of the first selected worklist entry is checked. With no
            // selection, or no selected sheet, the link button falls back to CanLinkCompensation.
            var IsQCPlotSheet = false;
            // QC - disable Link button on QC plot sheet
            if (Model.Worklist.SelectedEntries.Count() > 0)
            {
                var wl = Model.Worklist.SelectedEntries.First();
                if (wl.Protocol.Sheets.SelectedSheet != null)
                { 
                    IsQCPlotSheet = wl.Protocol.Sheets.SelectedSheet.IsQCTemplatePlotSheet || wl.Protocol.Sheets.SelectedSheet.IsQCPlotSheet;
                }
            }

            if (IsQCPlotSheet)
            {
                btnLink.IsEnabled = false;
            }
            else
            {
                btnLink.IsEnabled = Presenter.CanLinkCompensation();
            }
            // Runs on every load. It rebuilds columns only when the spillover count has changed,
            // but it always refreshes the header names.
            UpdateColumns();

            // If we're the source of this change, don't bother highlighting the cell that changed.
            if (e != null)
            {
                DetectorSpilloverSelection selection = e.Selection as DetectorSpilloverSelection;

                // We won't need to reconnect if the model was changed from another function/sheet.
                if (selection != null)
                {
                    // Reconnect is given this view's model before the selection's Presenter,
                    // Source and Protocol are compared.
                    selection.Reconnect(Model);

                    bool sheetChanged = !ReferenceEquals(selection.Presenter, Presenter);
                    bool detectorChanged = !ReferenceEquals(selection.Source, selection.Contributor);
                    bool appropriateProtocol = Presenter.IsCompensationLinked || ReferenceEquals(selection.Protocol, Presenter.SelectedProtocol);
                    
                    // All three tests must pass: the change came from a different presenter, it
                    // touched a cell whose source and contributor differ, and it belongs to this
                    // protocol or compensation is linked. Example: an edit in another sheet to one
                    // detector's spillover onto a second detector of the same protocol outlines
                    // that cell here.
                    if (sheetChanged && detectorChanged && appropriateProtocol)
                    {
                        DoChangeHighlight(selection);
                    }
                }
            }
        }

        /// <summary>
        /// Measures text in the view's own font through FontToWidthConverter and fixes every
        /// spillover column to the width of a formatted -500. All cells therefore share one width,
        /// and that width grows with the user's decimal-place setting.
        /// </summary>
        private void UpdateCellWidths()
        {
            // Calculate fixed column widths
            int decimalNum = Properties.Settings.Default.User_Options_Compensation_NumberDecimalPlaces;
            string input = CommonUtilities.FormatNumberWithDecimalPlaces(-500,decimalNum);

            FontToWidthConverter converter = new FontToWidthConverter();
            object[] param = new object[] {this.FontFamily, this.FontSize, this.FontStretch, this.FontStyle, this.FontWeight};

            double columnWidth = (double)converter.Convert(param, typeof(double), input, System.Globalization.CultureInfo.CurrentCulture);
            // Setting Min and Max to the same value pins the column width. SetupColumnHeaders
            // reads MaxColumnWidth to cap the header text.
            grid.MinColumnWidth = grid.MaxColumnWidth = columnWidth;

            // Calculate AF column width
            string afInput = CommonUtilities.FormatNumberWithDecimalPlaces(5,decimalNum);
            string afOtherInput = Localization.Compensation_AutoFluorescenceHeader;

            double afWidth = (double)converter.Convert(param, typeof(double), afInput, System.Globalization.CultureInfo.CurrentCulture);
            double afOtherWidth = (double)converter.Convert(param, typeof(double), afOtherInput, System.Globalization.CultureInfo.CurrentCulture);

            // The autofluorescence column must fit both a formatted value and its header text, so
            // the wider of the two is used. Example: a value measuring 40 and a header measuring
            // 65 make the column 65 wide.
            AutofluorescenceWidth = Math.Max(afWidth, afOtherWidth);
            gridAuto.MinColumnWidth = gridAuto.MaxColumnWidth = AutofluorescenceWidth;
            if (btnAutoFl.IsChecked == true)
            {
                // A finished show animation still holds Width at its old end value. Setting Width
                // and then removing the animation with null lets the new width take effect.
                gridAuto.Width = AutofluorescenceWidth;
                gridAuto.BeginAnimation(WidthProperty, null);
            }
        }

        // Source cell/row don't change, so we won't bother doing the virtualized row/cell lookups unless we change sets.
        private void DoChangeHighlight(DetectorSpilloverSelection selection)
        {
            // Outlines the changed cell for 300 ms. Nothing happens while the view is hidden, when
            // the selection lacks a source or contributor, or when no data set is selected.
            if (!IsVisible)
            {
                return;
            }

            if (selection == null || selection.Source == null || selection.Contributor == null)
            {
                return;
            }

            // With no data set selected there are no detector rows to locate.
            if (Presenter.CurrentDataSetIndex < 0)
            {
                return;
            }

            // The timer is created once and then reused. OnUnlinked clears the field, so a
            // relinked view makes a new one.
            if (HighlightTimer == null)
            {
                HighlightTimer = new DispatcherTimer();

                HighlightTimer.Interval = TimeSpan.FromMilliseconds(300);
                HighlightTimer.Tick += Timer_Tick;
            }

            // The row is found from the source detector's position in the current data set's
            // detector list, and the column from the contributor's position. Example: detectors A,
            // B, C with source C and contributor A give row 2, column 0.
            int rowIndex = Presenter.DataSets[Presenter.CurrentDataSetIndex].Detectors.IndexOf(selection.Source.Name);

            // Rows are virtualized, so a row that is off screen has no container and the method
            // returns without a highlight.
            DataGridRow row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(rowIndex);

            if (row == null)
            {
                return;
            }

            int columnIndex = Presenter.DataSets[Presenter.CurrentDataSetIndex].Detectors.IndexOf(selection.Contributor.Name);
            DataGridColumn column = grid.Columns[columnIndex];

            FrameworkElement element = column.GetCellContent(row);

            if (element == null)
            {
                return;
            }

            // GetCellContent returns the element inside the cell, so the DataGridCell is found by
            // walking up the visual tree.
            var cell = element.FindVisualParent<DataGridCell>();

            if (cell == null)
            {
                return;
            }

            // If the same cell is outlined again while the timer runs, stopping it before the
            // Start below restarts the full 300 ms. A different cell replaces HighlightCell.
            if (ReferenceEquals(cell, HighlightCell))
            {
                HighlightTimer.Stop();
            }
            else
            {
                HighlightCell = cell;
            }

            // Highlight the cell.
            var br = AllStyles.FindResource<Brush>(this, SystemColors.HotTrackBrushKey);
            HighlightCell.BorderBrush = br;

            HighlightTimer.Start();
        }

        /// <summary>
        /// ClearValue removes the local BorderBrush so the cell's style brush shows again. Stopping
        /// the timer makes each highlight last a single tick.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            HighlightCell.ClearValue(Control.BorderBrushProperty);
            HighlightTimer.Stop();
        }

        /// <summary>
        /// Rebuilds all spillover columns only when their count differs from the spillover count. A
        /// reload with the same size keeps the existing columns and their headers.
        /// </summary>
        private void UpdateColumns()
        {
            if (grid.Columns.Count != Presenter.Spillover.Count)
            {
                grid.Columns.Clear();

                for (int i = 0; i < Presenter.Spillover.Count; i++)
                {
                    var dg = new DataGridTextColumn();
                    dg.CanUserReorder = false;
                    dg.CanUserSort = false;

                    // Each cell shows item [i].Value through DoubleToPercentConverter, with the
                    // presenter's NumberOfDecimalPlaces as a second input. Changing the decimal
                    // setting therefore reformats every cell without rebuilding the columns.
                    MultiBinding mb = new MultiBinding();
                    mb.Converter = new DoubleToPercentConverter();

                    Binding b1 = new Binding();
                    b1.Path = new UIPropertyPath("[" + i + "].Value");

                    Binding b2 = new Binding();
                    b2.Source = Presenter;
                    b2.Mode = BindingMode.OneWay;
                    b2.Path = new UIPropertyPath("NumberOfDecimalPlaces");

                    mb.Bindings.Add(b1);
                    mb.Bindings.Add(b2);

                    // The Explicit trigger means typing does not push values through this binding
                    // as the text changes.
                    mb.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;

                    dg.DataFieldBinding = mb;

                    Binding p1 = new Binding();
                    // Parameter1 and Parameter2 of item [i] are compared as strings, and equal
                    // values switch on the gray triggers for the text box, the text block and the
                    // cell.
                    p1.Path = new UIPropertyPath("[" + i + "].Parameter1");

                    Binding p2 = new Binding();
                    p2.Path = new UIPropertyPath("[" + i + "].Parameter2");

                    MultiBinding mbp = new MultiBinding();
                    mbp.Bindings.Add(p1);
                    mbp.Bindings.Add(p2);

                    mbp.Converter = new StringEqualityConverter();

                    DataTrigger grayTextBoxTrigger = DataGridSetupUtilities.CreateGrayTextBoxTrigger(mbp, true);
                    DataTrigger grayTextBlockTrigger = DataGridSetupUtilities.CreateGrayTextBlockTrigger(mbp, true);

                    // A separate binding maps each value to an InputState, which drives the
                    // warning and error color triggers.
                    Binding valueBind = new Binding();
                    valueBind.Path = new UIPropertyPath("[" + i + "].Value");
                    valueBind.Converter = new SpilloverValidationConverter();

                    SetupTriggersAndStyles(valueBind, mbp, dg, grayTextBoxTrigger, grayTextBlockTrigger);

                    grid.Columns.Add(dg);
                }

                // NOTE: this is only because otherwise the row header resizes the column widths after they've been set.
                Style rowHeaderStyle = new Style(typeof(DataGridRowHeader), AllStyles.FindResource<Style>(this, typeof(DataGridRowHeader)));
                // Each row header shows Parameter1 of the row's first item, which gives the row
                // its label.
                rowHeaderStyle.Setters.Add(new Setter(DataGridRowHeader.ContentProperty, new Binding("[0].Parameter1")));
                grid.RowHeaderStyle = rowHeaderStyle;

                // Resizing is turned off after the columns are rebuilt; Grid_Loaded also toggles
                // the same property when the grid loads.
                grid.CanUserResizeColumns = false;
            }

            // Headers are refreshed on every call, not only after a rebuild, because detector
            // names can change while the column count stays the same.
            SetupColumnHeaders();

            // NB: so the headers are sized properly when they change.
            grid.RowHeaderWidth = 0;
            // Setting the header width to 0 and then back to NaN (auto) makes the row headers
            // measure again for new labels.
            grid.RowHeaderWidth = double.NaN;

            grid.InvalidateVisual();
        }

        /// <summary>
        /// Names each spillover column from a detector list and binds the autofluorescence header's
        /// height to the tallest spillover header through MaxConverter, so both header rows line
        /// up. It expects the grid to hold at least Spillover.Count columns and the list to hold at
        /// least as many names.
        /// </summary>
        internal void SetupColumnHeaders()
        {
            if (Presenter.Spillover.Count == 0)
            {
                return;
            }

            List<string> names = new List<string>();

            // Compensation data without verification takes names from the parent data set. Every
            // other case uses the current data set, which needs a valid CurrentDataSetIndex.
            if (Presenter.IsCompensation && !Presenter.HasVerification)
            {	// Display Names from Parent DataSet, Has to deal with this, when adding verification in DataSets
                names.AddRange(Presenter.ParentDataSet.Detectors);
            }
            else
            {	// Normal Colored DataSets and verification stains
                names.AddRange(Presenter.DataSets[Presenter.CurrentDataSetIndex].Detectors);	
            }


            MultiBinding heightBinding = new MultiBinding();
            heightBinding.Converter = new MaxConverter();

            for (int i = 0; i < Presenter.Spillover.Count; i++)
            {
                // Need to make sure the column will not accidentally rebind to another textblock (with eg. a different height)
                TextBlock col = grid.Columns[i].Header as TextBlock;

                if (col == null) col = new TextBlock();
                col.Text = names[i];
                col.TextTrimming = TextTrimming.CharacterEllipsis;
                col.Margin = new Thickness(0);
                col.HorizontalAlignment = HorizontalAlignment.Stretch;
                // The header text stops 2 units short of the fixed column width, so a long name is
                // cut with an ellipsis before it reaches the edge.
                col.MaxWidth = grid.MaxColumnWidth - 2;
                // Assigning only when the header differs keeps the same TextBlock in place from
                // one call to the next.
                if(grid.Columns[i].Header != col) grid.Columns[i].Header = col;

                Binding heightToMatch = new Binding();
                heightToMatch.Source = col;
                heightToMatch.Path = new UIPropertyPath(TextBlock.ActualHeightProperty);

                heightBinding.Bindings.Add(heightToMatch);
            }

            // The autofluorescence header must already be a TextBlock. Each call replaces its
            // Height binding with one built over the current headers.
            TextBlock afCol = gridAuto.Columns[0].Header as TextBlock;
            afCol.SetBinding(HeightProperty, heightBinding);
        }

        /// <summary>
        /// Builds a trigger that fires when the value binding yields the given InputState and
        /// colors the foreground with the warning or error brush. Any other state throws, so only
        /// Warning and Error may be passed.
        /// </summary>
        private DataTrigger CreateValidationTrigger(BindingBase valueBinding, InputState state)
        {
            DataTrigger trigger = new DataTrigger();
            trigger.Binding = valueBinding;
            trigger.Value = state;

            switch (state)
            {
                case InputState.Warning:
                    var warningBrush = AllStyles.FindResource<Brush>(this, "brWarningHighlight");
                    trigger.Setters.Add(new Setter(ForegroundProperty, warningBrush));
                    break;

                case InputState.Error:
                    var borderBrush = AllStyles.FindResource<Brush>(this, "brErrorHighlight");
                    trigger.Setters.Add(new Setter(ForegroundProperty, borderBrush));
                    break;

                default:
                    throw new ArgumentOutOfRangeException("state");
            }

            return trigger;
        }

        /// <summary>
        /// Editing style for spillover cells. It is right-aligned, checked on every keystroke
        /// through SpilloverTextChanged, and carries the shared context menu and the given gray
        /// trigger.
        /// </summary>
        private Style CreateTextBoxStyle(DataTrigger trigger)
        {
            Style txtStyleFromGrid = AllStyles.FindResource<Style>(this, "txtMarginlessPadlessStyle");
            
            Style textBoxStyle = new Style(typeof(TextBox), txtStyleFromGrid);
            textBoxStyle.Setters.Add(new Setter(TextBox.TextAlignmentProperty, TextAlignment.Right));
            textBoxStyle.Setters.Add(new Setter(VerticalContentAlignmentProperty, VerticalAlignment.Center));
            textBoxStyle.Setters.Add(new EventSetter(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(SpilloverTextChanged)));
            textBoxStyle.Setters.Add(new Setter(FrameworkElement.ContextMenuProperty, AllStyles.FindResource<ContextMenu>(this, "tbContextMenu")));
            textBoxStyle.Triggers.Add(trigger);

            return textBoxStyle;
        }

        /// <summary>
        /// Display style for spillover cells. Where triggers set the same property, the later one
        /// wins, so diagonalTrigger, added last, takes precedence over the two validation triggers.
        /// </summary>
        private Style CreateTextBlockStyle(DataTrigger diagonalTrigger, DataTrigger validationWarningTrigger, DataTrigger validationErrorTrigger)
        {
            Style txtBlockStyleFromGrid = AllStyles.FindResource<Style>(this, "tbMarginlessPadlessStyle");
            
            Style textBlockStyle = new Style(typeof(TextBlock), txtBlockStyleFromGrid);
            textBlockStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            textBlockStyle.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));
            textBlockStyle.Triggers.Add(validationWarningTrigger);
            textBlockStyle.Triggers.Add(validationErrorTrigger);
            textBlockStyle.Triggers.Add(diagonalTrigger);

            return textBlockStyle;
        }

        /// <summary>
        /// Attaches the editing, display and cell styles to one column. valueBinding feeds the
        /// validation triggers, and mb, the equality binding, feeds the cell's gray trigger.
        /// </summary>
        private void SetupTriggersAndStyles(BindingBase valueBinding, BindingBase mb, DataGridBoundColumn col,
            DataTrigger trig, DataTrigger textBlockTrigger)
        {
            DataTrigger validationWarningTrigger = CreateValidationTrigger(valueBinding, InputState.Warning);
            DataTrigger validationErrorTrigger = CreateValidationTrigger(valueBinding, InputState.Error);

            Style cellEditStyle = CreateTextBoxStyle(trig);
            Style cellDisplayStyle = CreateTextBlockStyle(textBlockTrigger, validationWarningTrigger, validationErrorTrigger);

			// Style is explicitly setup here, so ThemeResources end up loosing the actual style
            Style cellStyle = new Style(typeof(DataGridCell));
            // BasedOn keeps the themed DataGridCell look while adding the gray trigger.
            cellStyle.BasedOn = AllStyles.FindResource<Style>(this, typeof(DataGridCell));

            DataTrigger cellGrayTrigger = DataGridSetupUtilities.CreateGrayDataGridCellTrigger(mb, true);
            cellStyle.Triggers.Add(cellGrayTrigger);
            
            col.CellStyle = cellStyle;

            col.EditingElementStyle = cellEditStyle;
            col.ElementStyle = cellDisplayStyle;
        }

        /// <summary>
        /// Recolors the box on each keystroke from CheckAutofluorescenceValid. Okay gives a
        /// hot-track border with normal text, Warning gives the warning brush on border and text,
        /// and text that doesn't parse or validates as Error gets the error brush. Parsing uses the
        /// current culture.
        /// </summary>
        private void AutofluorescenceTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;

            // Convert % to double, and get input type.
            double value;
            bool isParsed = double.TryParse(txt.Text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out value);

            if (isParsed)
                value = UnitConverter.PercentToDouble(value);

            InputState state = InputState.Error;
            if (isParsed)
            {   										
                state = CompensationPresenter.CheckAutofluorescenceValid(value);
            }

            if (state == InputState.Okay)
            {
                Brush br = AllStyles.FindResource<Brush>(this, SystemColors.HotTrackBrushKey);
                txt.BorderBrush = br;

                Brush tbbr = AllStyles.FindResource<Brush>(this, SystemColors.ControlTextBrushKey);
                txt.SetValue(TextBox.ForegroundProperty, tbbr);
            }
            else if (state == InputState.Warning)
            {
                Brush br = AllStyles.FindResource<Brush>(this, "brWarningHighlight");
                txt.BorderBrush = br;
                txt.Foreground = br;
            }
            else
            {
                Brush br = AllStyles.FindResource<Brush>(this, "brErrorHighlight");
                txt.BorderBrush = br;
                txt.Foreground = br;
            }
        }

        /// <summary>
        /// Makes the autofluorescence grid visible first and then widens it from 0 to
        /// AutofluorescenceWidth over 150 ms, so the growth can be seen.
        /// </summary>
        private void Autofl_Checked(object sender, RoutedEventArgs e)
        {
            DoubleAnimation anim = new DoubleAnimation(0, AutofluorescenceWidth, new Duration(TimeSpan.FromMilliseconds(150)));

            gridAuto.Visibility = Visibility.Visible;
            gridAuto.BeginAnimation(WidthProperty, anim);
        }

        /// <summary>
        /// Shrinks the grid to 0 over 150 ms. Anim_Completed collapses it afterwards, so the grid
        /// leaves the layout only once the animation ends.
        /// </summary>
        private void Autofl_Unchecked(object sender, RoutedEventArgs e)
        {
            DoubleAnimation anim = new DoubleAnimation(AutofluorescenceWidth, 0, new Duration(TimeSpan.FromMilliseconds(150)));
            anim.Completed += Anim_Completed;
            gridAuto.BeginAnimation(WidthProperty, anim);
        }

        private void Anim_Completed(object sender, EventArgs e)
        {
            gridAuto.Visibility = Visibility.Collapsed;

            AnimationClock clock = sender as AnimationClock;
            clock.Completed -= Anim_Completed;
        }

        /// <summary>
        /// Commits an autofluorescence edit. If the text doesn't parse or validates as Error,
        /// UpdateTarget reloads the box from its bound source. Otherwise the presenter receives the
        /// converted value and the row index. In both cases a fading snapshot of the box is shown
        /// where it stood.
        /// </summary>
        private void GridAuto_CommittingEdit(object sender, DataGridEndingEditEventArgs e)
        {
            if (e.EditingElement == null)
                return;

            TextBox tb = e.EditingElement as TextBox;

            if (!tb.IsVisible)
                return;	// e.g. when no highlighted gates yet, while typing
            
            // Convert % to double, and get input type.
            double value;
            bool isParsed = double.TryParse(tb.Text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out value);

            if (isParsed)
                value = UnitConverter.PercentToDouble(value);

            // The box's top-left corner is read in screen coordinates so that CreateFadeAnimation
            // can map it onto the animation canvas.
            UIPoint p = tb.PointToScreen(new UIPoint(0.0, 0.0));

            if (!isParsed || CompensationPresenter.CheckAutofluorescenceValid(value) == InputState.Error)
            {	// Validation want fail and keep BAD value in place
                var binding = BindingOperations.GetMultiBindingExpression(tb, TextBox.TextProperty);
                binding.UpdateTarget();
            }
            else
            {	// Validation OK, execute command.
                // Invoke returns only after the presenter call has run, so the model is updated
                // before the fade starts.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => Presenter.AutofluorescenceLostFocus(value, e.Row.GetIndex())));
            }

            var anim = CreateFadeAnimation(tb, p);

            Animator.Visibility = Visibility.Visible;
            Animator.BeginAnimation(OpacityProperty, anim);
        }

        /// <summary>
        /// Renders the element into a bitmap, places that image on canvasAnimation at the given
        /// screen point and returns a 150 ms fade from 1 to 0; the caller starts the fade.
        /// </summary>
        private DoubleAnimation CreateFadeAnimation(FrameworkElement tb, UIPoint p)
        {
            var anim = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(150)));
            anim.By = 0.1;
            anim.Completed += Fadeout_Completed;

            // The bitmap size is rounded up at 96 DPI. Example: a 60.2 by 18.4 box gives a 61 by
            // 19 bitmap, while Animator keeps the exact 60.2 by 18.4.
            var render = new RenderTargetBitmap((int)Math.Ceiling(tb.ActualWidth), (int)Math.Ceiling(tb.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            render.Render(tb);

            var animCanvasPoint = canvasAnimation.PointFromScreen(p);

            // Any earlier fade is removed before the image changes, so a fade that is still
            // running doesn't carry its opacity onto the new snapshot.
            ClearAnimations();

            Animator.Source = render;
            Animator.Width = tb.ActualWidth;
            Animator.Height = tb.ActualHeight;
            Canvas.SetLeft(Animator, animCanvasPoint.X);
            Canvas.SetTop(Animator, animCanvasPoint.Y);

            return anim;
        }

        /// <summary>
        /// Hides the snapshot and drops the opacity animation so the next commit starts from a
        /// clean state.
        /// </summary>
        private void Fadeout_Completed(object sender, EventArgs e)
        {
            Animator.Visibility = Visibility.Collapsed;

            AnimationClock clock = sender as AnimationClock;
            clock.Completed -= Fadeout_Completed;

            ClearAnimations();
        }

        private void ClearAnimations()
        {
            Animator.BeginAnimation(OpacityProperty, null);
        }

        /// <summary>
        /// Uses the same coloring as the autofluorescence box but checks with CheckSpilloverValid.
        /// CreateTextBoxStyle wires it to every spillover editing box.
        /// </summary>
        private void SpilloverTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;

            // Convert % to double, and get input type.
            double value;
            bool isParsed = double.TryParse(txt.Text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out value);
                value = UnitConverter.PercentToDouble(value);

            InputState state = InputState.Error;
            if (isParsed)
            {                   										
                state = CompensationPresenter.CheckSpilloverValid(value);
            }

            if (state == InputState.Okay)
            {
                Brush br = AllStyles.FindResource<Brush>(this, SystemColors.HotTrackBrushKey);
                txt.BorderBrush = br;

                Brush tbbr = AllStyles.FindResource<Brush>(this, SystemColors.ControlTextBrushKey);
                txt.SetValue(TextBox.ForegroundProperty, tbbr);
            }
            else if (state == InputState.Warning)
            {
                Brush br = AllStyles.FindResource<Brush>(this, "brWarningHighlight");
                txt.BorderBrush = br;
                txt.Foreground = br;
            }
            else
            {
                Brush br = AllStyles.FindResource<Brush>(this, "brErrorHighlight");
                txt.BorderBrush = br;
                txt.Foreground = br;
            }
        }

        /// <summary>
        /// Cells whose row index equals their column index can't be edited; all other cells can.
        /// </summary>
        private void Grid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if(e.Row.GetIndex() == grid.Columns.IndexOf(e.Column))
            {
                e.Cancel = true; // Cancels background elements of spillover matrix
            }
        }

        /// <summary>
        /// Works like GridAuto_CommittingEdit, but the presenter also receives the column index, so
        /// the change targets one cell of the matrix.
        /// </summary>
        private void Grid_CommittingEdit(object sender, DataGridEndingEditEventArgs e)
        {
            if (e.EditingElement == null)
                return;

            TextBox txt = e.EditingElement as TextBox;

            // Convert % to double, and get input type.
            double value;
            bool isParsed = double.TryParse(txt.Text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out value);
                value = UnitConverter.PercentToDouble(value);

            if (!txt.IsVisible)
                return;	// e.g. when no highlgihted gates yet, while typeing

            UIPoint p = txt.PointToScreen(new UIPoint(0.0, 0.0));

            if (!isParsed || CompensationPresenter.CheckSpilloverValid(value) == InputState.Error)
            {	// Validation want fail and keep BAD value in place
                var binding = BindingOperations.GetMultiBindingExpression(txt, TextBox.TextProperty);
                binding.UpdateTarget();
            }
            else
            {	// Validation OK, execute command.
                // Example: a valid edit in row 1, column 3 calls SpilloverLostFocus(value, 1, 3).
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => Presenter.SpilloverLostFocus(value, e.Row.GetIndex(), grid.Columns.IndexOf(e.Column))));
            }

            var anim = CreateFadeAnimation(txt, p);

            Animator.Visibility = Visibility.Visible;
            Animator.BeginAnimation(OpacityProperty, anim);
        }

        /// <summary>
        /// Runs ClearValues through the dispatcher and returns once it has completed.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => Presenter.ClearValues()));
        }

        /// <summary>
        /// Opens the copy pane beside the view, listing every data set except the current one
        /// through a filtered view with the selection cleared. The popup is first opened hidden at
        /// auto width to learn its desired width, then set to 0, shown and widened to that width
        /// over 150 ms.
        /// </summary>
        private void Copy_Checked(object sender, RoutedEventArgs e)
        {
            CopyPane cp = CopyPanePopup.Child as CopyPane;
            ListBox listbox = cp.ListBox;

            listbox.SelectedItems.Clear();

            CollectionViewSource cvs = new CollectionViewSource();
            cvs.Source = Presenter.DataSets;

            var view = cvs.View;
            view.Filter = IncludeAllButCurrent;

            Binding binding = new Binding();
            binding.Source = cvs;

            listbox.SetBinding(ItemsControl.ItemsSourceProperty, binding);

            CopyPanePopup.Width = double.NaN;
            CopyPanePopup.Visibility = Visibility.Hidden;
            CopyPanePopup.PlacementTarget = this;
            CopyPanePopup.Placement = PlacementMode.Right;
            CopyPanePopup.Height = ActualHeight;
            CopyPanePopup.IsOpen = true;
            CopyPanePopup.InvalidateMeasure();

            var width = CopyPanePopup.Child.DesiredSize.Width;

            // Popup's non-public DropOpposite property is read by reflection after the popup
            // opens, and when it is true the pane is left-aligned.
            PropertyInfo info = typeof(Popup).GetProperty("DropOpposite", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            bool dropOpposite = (bool)info.GetValue(CopyPanePopup, null);

            if (dropOpposite)
            {
                cp.LeftAlign = true;
            }
            else
            {
                cp.LeftAlign = false;
            }

            CopyPanePopup.Width = 0;
            CopyPanePopup.Visibility = Visibility.Visible;

            DoubleAnimation anim = new DoubleAnimation(0, width, new Duration(TimeSpan.FromMilliseconds(150)));
            CopyPanePopup.BeginAnimation(WidthProperty, anim);

            listbox.Focus();
        }

        /// <summary>
        /// Filter for the copy list that keeps a data set unless it is the current one. When the
        /// current index is out of range, every item is excluded and the list is empty.
        /// </summary>
        private bool IncludeAllButCurrent(object o)
        {
            var ds = o as CompensationDataSet;
            if (o == null)
            {	// Null
                return false;
            }

            if (Presenter.CurrentDataSetIndex < 0 || Presenter.CurrentDataSetIndex >= Presenter.DataSets.Count)
            {	// Negative indexes, and out of range
                return false; 
            }

            if(ds == Presenter.DataSets[Presenter.CurrentDataSetIndex])
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hooks the window-wide mouse and deactivation events once. Removing itself from Loaded
        /// keeps a later reload from adding the handlers again.
        /// </summary>
        private void CompensationView_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);

            window.PreviewMouseDown += MainWindow_PreviewMouseDown;
            window.Deactivated += Window_Deactivated;

            Loaded -= CompensationView_Loaded;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            CloseCopyPane();
        }

        /// <summary>
        /// Closes the pane when a click lands outside both the popup and the copy button. Clicks on
        /// the button are left to the button, since unchecking it closes the pane through
        /// Copy_Unchecked.
        /// </summary>
        private void MainWindow_PreviewMouseDown(object sender, MouseEventArgs e)
        {
            if (!CopyPanePopup.IsOpen)
            {
                return;
            }

            UIPoint popupPoint = e.GetPosition(CopyPanePopup);

            var buttonPoint = e.GetPosition(btnCopy);

            if (CopyPanePopup.InputHitTest(popupPoint) == null && btnCopy.InputHitTest(buttonPoint) == null)
            {
                CloseCopyPane();
            }

        }

        /// <summary>
        /// Animates the width from its current value to 0 over 150 ms, and the actual close happens
        /// in CloseAnim_Completed. When the pane is already closed this does nothing.
        /// </summary>
        private void CloseCopyPane()
        {
            if(!CopyPanePopup.IsOpen)
            {
                return;
            }

            var anim = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(150)));
            anim.Completed += CloseAnim_Completed;

            CopyPanePopup.BeginAnimation(WidthProperty, anim);
        }

        /// <summary>
        /// Closes the popup, removes the width animation so Width can be set locally, and resets
        /// Width to 0 for the next open.
        /// </summary>
        private void CloseAnim_Completed(object sender, EventArgs e)
        {
            CopyPanePopup.IsOpen = false;
            CopyPanePopup.Visibility = Visibility.Collapsed;

            CopyPanePopup.BeginAnimation(WidthProperty, null);
            CopyPanePopup.Width = 0;

            // Unchecking btnCopy raises Copy_Unchecked, which calls CloseCopyPane. That call
            // returns at once because IsOpen is already false, which ends the chain.
            if (btnCopy.IsChecked == true)
            {
                btnCopy.IsChecked = false; // Just to make sure the toggle button is in sync with the visibility of CopyPanePopup (which adorns the data sets)
            }

            AnimationClock clock = sender as AnimationClock;
            clock.Completed -= CloseAnim_Completed;
        }

        private void Copy_Unchecked(object sender, RoutedEventArgs e)
        {
            CloseCopyPane();
        }

        private void ButtonHide_Click(object sender, RoutedEventArgs e)
        {
            CloseCopyPane();
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            CopyPane cp = CopyPanePopup.Child as CopyPane;
            ListBox listbox = cp.ListBox;

            listbox.SelectAll();
        }

        private void SelectNone_Click(object sender, RoutedEventArgs e)
        {
            CopyPane cp = CopyPanePopup.Child as CopyPane;
            ListBox listbox = cp.ListBox;

            listbox.SelectedItems.Clear();
        }

        /// <summary>
        /// Copies values to the chosen data sets. An empty selection just closes the pane;
        /// otherwise every selected item is cast to CompensationDataSet.
        /// </summary>
        private void DoCopy_Click(object sender, RoutedEventArgs e)
        {
            CopyPane cp = CopyPanePopup.Child as CopyPane;
            ListBox listbox = cp.ListBox;

            if (listbox.SelectedItems.Count == 0)
            {
                CloseCopyPane();
                return;
            }

            var list = new List<CompensationDataSet>();
            foreach (object o in listbox.SelectedItems)
            {
                list.Add((CompensationDataSet)o);
            }


            // The copying animation plays only when the presenter returns true, but the pane
            // closes in either case.
            if (Presenter.CopyButtonPressed(list))
            {
                DoCopyingAnimation();
            }

            CloseCopyPane();
        }

        /// <summary>
        /// Shows a copying message over the grids for 750 ms. Both grids dim to 0.3 opacity in the
        /// first 150 ms, stay there until 600 ms and return to 1 by 750 ms, while the message holds
        /// full opacity and fades to 0 over the same last 150 ms.
        /// </summary>
        private void DoCopyingAnimation()
        {
            // The message is placed at half of offset plus viewport size, centered horizontally
            // and raised by its full height. Example: HorizontalOffset 0, ViewportWidth 400 and a
            // 100-wide message give a left of 150.
            Canvas.SetLeft(tbCopying, ((svMain.HorizontalOffset + svMain.ViewportWidth) / 2) - (tbCopying.ActualWidth / 2));
            Canvas.SetTop(tbCopying, ((svMain.VerticalOffset + svMain.ViewportHeight) / 2) - tbCopying.ActualHeight); 
		
            tbCopying.Visibility = Visibility.Visible;

            var grayout = new DoubleAnimationUsingKeyFrames();
            grayout.KeyFrames.Add(new LinearDoubleKeyFrame(0.3, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(150))));
            grayout.KeyFrames.Add(new LinearDoubleKeyFrame(0.3, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(600))));  // 450 ms
            grayout.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(750))));  // 150 ms

            var fadeout = new DoubleAnimationUsingKeyFrames();
            fadeout.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(150))));
            fadeout.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(600))));
            fadeout.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(750))));
            fadeout.Completed += CopyingAnim_Completed;

            grid.BeginAnimation(OpacityProperty, grayout);
            gridAuto.BeginAnimation(OpacityProperty, grayout);
            tbCopying.BeginAnimation(OpacityProperty, fadeout);
        }

        /// <summary>
        /// Hides the message once its fade ends; Hidden keeps its layout space.
        /// </summary>
        private void CopyingAnim_Completed(object sender, EventArgs e)
        {
            tbCopying.Visibility = Visibility.Hidden;

            AnimationClock clock = sender as AnimationClock;
            clock.Completed -= CopyingAnim_Completed;
        }

        /// <summary>
        /// Both toggle states go straight to the presenter, and LoadFromModel decides whether the
        /// button is enabled.
        /// </summary>
        private void Link_Checked(object sender, RoutedEventArgs e)
        {
            Presenter.SetIsCompensationLinked(true);
        }

        private void Link_Unchecked(object sender, RoutedEventArgs e)
        {
            Presenter.SetIsCompensationLinked(false);
        }

        internal void Recalculate_Click(object sender, RoutedEventArgs e)
        {
            Presenter.Recalculate();
        }

        /// <summary>
        /// Copies the outer viewer's horizontal offset to the inner one. The inner handler is
        /// detached while its offset is set, to keep the two handlers from echoing each other, and
        /// the OriginalSource test ignores scroll events bubbling up from nested viewers.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if(!ReferenceEquals(e.OriginalSource, svOuter))
            {
                return;
            }

            svInner.ScrollChanged -= SvInner_ScrollChanged;
            svInner.ScrollToHorizontalOffset(e.HorizontalOffset);
            svInner.ScrollChanged += SvInner_ScrollChanged;
        }

        private void SvInner_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if(!ReferenceEquals(e.OriginalSource, svInner))
            {
                return;
            }

            svOuter.ScrollChanged -= ScrollViewer_ScrollChanged;
            svOuter.ScrollToHorizontalOffset(e.HorizontalOffset);
            svOuter.ScrollChanged += ScrollViewer_ScrollChanged;
        }

        /// <summary>
        /// The base override is not called, so this view skips whatever BaseView does on a preview
        /// mouse press.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            //non-modal; do nothing
            return;
        }

        /// <summary>
        /// Toggles CanUserResizeColumns on and back off once the grid has loaded, leaving it false.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            grid.CanUserResizeColumns = true;
            grid.CanUserResizeColumns = false;
        }


        /// <summary>
        /// Turns off data set selection, copying and linking. LoadFromModel sets btnLink.IsEnabled
        /// again on the next load, but nothing here re-enables the other two.
        /// </summary>
        public void DisableControls()
        {
            DataSetBox.IsEnabled = false;
            btnCopy.IsEnabled = false;
            btnLink.IsEnabled = false;
        }

        /// <summary>
        /// value is assigned directly to IsEnabled, so passing true enables the toolbar and the
        /// inner grid and passing false disables them.
        /// </summary>
        public void LockedDataSetDisableControls(bool value)
        {
            spToolBar.IsEnabled = value;
            gridInner.IsEnabled = value;
        }
    }
}
