/*
 * Shows and edits display settings for the selected correlation sheet items in a radial menu: the
 * chart style, the series title format or custom series titles, and custom x-axis and tick-mark
 * labels. Update takes the current selection, combines each setting across every selected item
 * (and every series) with RadialMenuUtilities.MergeValues, and writes the results into the
 * controls while the Updating flag is raised. Each change handler returns early while Updating is
 * true or no state is held; otherwise it builds an action from the control values and executes it
 * on the host model. Custom series-title and tick-mark rows are created in code and kept
 * index-aligned with parallel lists of their controls.
 */
namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common.Controls;
    using SELRODEX.Kaluza.UI.Properties;
    using SELRODEX.Kaluza.UI.Sheet.Actions;
    using SELRODEX.Kaluza.UI.Sheet.SheetItems;

    /// <summary>
    /// Interaction logic for ComparisonPlotDisplayPage.xaml
    /// </summary>
    public partial class ComparisonPlotDisplayPage : BaseDisplayRadialPage
    {
        /// <summary>
        /// Collects the series-title flags over all series of the selection; each flag is nullable
        /// so that the combined result of MergeValues can be written directly to a nullable
        /// IsChecked.
        /// </summary>
        private class SeriesTitleSettings
        {
            public bool? ShowInputGate { get; private set; }

            public bool? ShowTransformName { get; private set; }

            public bool? ShowTransformDescription { get; private set; }

            public bool? ShowTransformScale { get; private set; }

            public bool? UseCustomTitles { get; private set; }

            private SeriesTitleSettings()
            {
                this.ShowInputGate = true;
                this.ShowTransformDescription = true;
                this.ShowTransformName = false;
                this.ShowTransformScale = false;
                this.UseCustomTitles = false;
            }
            /// <summary>
            /// Seeds every flag from the first series found, so later series are combined against
            /// real values instead of defaults.
            /// </summary>
            public SeriesTitleSettings(CorrelationSeries sourceSeries)
            {
                this.ShowInputGate = sourceSeries.ShowInputGateNameInTitle;
                this.ShowTransformName = sourceSeries.ShowTransformationNameInTitle;
                this.ShowTransformDescription = sourceSeries.ShowTransformationDescriptionInTitle;
                this.ShowTransformScale = sourceSeries.ShowTransformationScaleInTitle;
                this.UseCustomTitles = sourceSeries.UseCustomTitle;
            }

            /// <summary>
            /// Combines each flag with the matching flag of one more series;
            /// UpdateSeriesTitleSettings calls this once for every series after the first.
            /// </summary>
            public void Merge(CorrelationSeries otherSeries)
            {
                this.ShowInputGate = RadialMenuUtilities.MergeValues(this.ShowInputGate, otherSeries.ShowInputGateNameInTitle);
                this.ShowTransformName = RadialMenuUtilities.MergeValues(this.ShowTransformName, otherSeries.ShowTransformationNameInTitle);
                this.ShowTransformDescription = RadialMenuUtilities.MergeValues(this.ShowTransformDescription, otherSeries.ShowTransformationDescriptionInTitle);
                this.ShowTransformScale = RadialMenuUtilities.MergeValues(this.ShowTransformScale, otherSeries.ShowTransformationScaleInTitle);
                this.UseCustomTitles = RadialMenuUtilities.MergeValues(this.UseCustomTitles, otherSeries.UseCustomTitle);
            }
        }

        /// <summary>
        /// Selection last passed to Update; null until then, and every change handler does nothing
        /// while it is null.
        /// </summary>
        private SelectionState CurrentState = null;
        /// <summary>
        /// Raised for the whole of Update, because setting IsChecked or Value on the controls
        /// raises their change events, and without this guard those events would execute actions
        /// back on the model during a refresh.
        /// </summary>
        private bool Updating = false;

        /// <summary>
        /// Parallel lists: entry i of each holds the colour swatch and the title box placed in row
        /// i of SeriesTitleCustomNames.
        /// </summary>
        private List<Rectangle> CustomSeriesRectangles = new List<Rectangle>();
        private List<TextBoxEx> CustomSeriesTextBoxes = new List<TextBoxEx>();

        /// <summary>
        /// Parallel lists: entry i of each holds the identifier label and the text box placed in
        /// row i of CustomTickMarkLabels.
        /// </summary>
        private List<TextBlock> CustomTickMarkIdentifiers = new List<TextBlock>();
        private List<TextBoxEx> CustomTickMarkBoxes = new List<TextBoxEx>();

        public ComparisonPlotDisplayPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The radio button's Tag is cast to ChartType, so every button wired to this handler must
        /// carry a ChartType in its Tag; the action applies the style to the whole selection.
        /// </summary>
        private void GraphStyleChanged(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            if (!this.Updating && this.CurrentState != null && radioButton != null)
            {
                var graphStyle = (ChartType)radioButton.Tag;

                var action = new SetComparisonPlotDisplayStyleAction(this.CurrentState.SheetItemSelection, graphStyle);
                this.CurrentState.Host.Model.Execute(action);
            }
        }

        /// <summary>
        /// Sends only the custom-title flag; the null list leaves the stored custom titles out of
        /// the action.
        /// </summary>
        private void SeriesUseCustomTitleChanged(object sender, RoutedEventArgs e)
        {
            if (this.Updating || this.CurrentState == null)
            {
                return;
            }

            var action = new SetComparisonPlotSeriesDisplayOptionsAction(this.CurrentState.SheetItemSelection, this.SeriesTitleUseCustom.IsChecked, null);
            this.CurrentState.Host.Model.Execute(action);
        }

        /// <summary>
        /// Sends the four format check boxes as they are, so a check box in the indeterminate state
        /// passes null.
        /// </summary>
        private void SeriesTitleFormatChanged(object sender, RoutedEventArgs e)
        {
            if (this.Updating || this.CurrentState == null)
            {
                return;
            }

            var action = new SetComparisonPlotSeriesDisplayOptionsAction(this.CurrentState.SheetItemSelection,
                this.SeriesShowInputGateName.IsChecked,
                this.SeriesTitleShowName.IsChecked,
                this.SeriesTitleShowDescription.IsChecked,
                this.SeriesTitleShowScale.IsChecked);
            this.CurrentState.Host.Model.Execute(action);
        }

        /// <summary>
        /// The try/finally makes sure Updating is lowered even if a step throws, otherwise every
        /// later user edit would be ignored.
        /// </summary>
        public override void Update(SelectionState state)
        {
            this.Updating = true;
            try
            {
                base.Update(state);
                this.CurrentState = state;

                this.TitleOptions.Update(state);
                // AxisOptions.Update returns a nullable flag; the custom axis and tick-mark blocks
                // are shown only when it is true, and both null and false hide them.
                var axisOptionsVisibility = this.AxisOptions.Update(state, true);
                if (state != null)
                {
                    this.UpdateGraphStyle();
                    this.UpdateSeriesTitleSettings();

                    if (axisOptionsVisibility ?? false)
                    {
                        this.CustomAxisBlock.Visibility = Visibility.Visible;
                        this.CustomTickMarkBlock.Visibility = Visibility.Visible;
                        this.TickMarkLabelDivider.Visibility = Visibility.Visible;
                        this.UpdateCustomAxisLabels();
                    }
                    else
                    {
                        this.CustomAxisBlock.Visibility = Visibility.Collapsed;
                        this.CustomTickMarkBlock.Visibility = Visibility.Collapsed;
                        this.TickMarkLabelDivider.Visibility = Visibility.Collapsed;
                    }
                }
            }
            finally
            {
                this.Updating = false;
            }
        }

        private void UpdateGraphStyle()
        {
            // Seeds from the first item and then combines over every item, the first one included;
            // the cast in the loop throws if any selected item is not a CorrelationSheetItem.
            ChartType? graphStyle = ((CorrelationSheetItem)this.CurrentState.SheetItems.First().Item).ChartType;
            foreach (CorrelationSheetItem sheetItem in this.CurrentState.SheetItems.Select(node => node.Item))
            {
                graphStyle = RadialMenuUtilities.MergeValues(graphStyle, sheetItem.ChartType);
            }

            // When the combined style is null neither radio button is checked.
            this.BarChartStyle.IsChecked = graphStyle.HasValue && graphStyle.Value == ChartType.BarChart;
            this.LineGraphStyle.IsChecked = graphStyle.HasValue && graphStyle.Value == ChartType.Line;
        }

        private void UpdateSeriesTitleSettings()
        {
            // Stays null when no selected item has any series, and in that case the whole
            // series-title section is hidden below.
            SeriesTitleSettings titleSettings = null;

            foreach (var item in this.CurrentState.SheetItems.Select(node => node.Item))
            {
                var sheetItem = (CorrelationSheetItem)item;
                foreach (var series in sheetItem.CorrelationSeries)
                {
                    if (titleSettings == null)
                    {
                        titleSettings = new SeriesTitleSettings(series);
                    }
                    else
                    {
                        titleSettings.Merge(series);
                    }
                }
            }

            if (titleSettings != null)
            {
                this.SeriesShowInputGateName.IsChecked = titleSettings.ShowInputGate;
                this.SeriesTitleShowName.IsChecked = titleSettings.ShowTransformName;
                this.SeriesTitleShowDescription.IsChecked = titleSettings.ShowTransformDescription;
                this.SeriesTitleShowScale.IsChecked = titleSettings.ShowTransformScale;
                this.SeriesTitleUseCustom.IsChecked = titleSettings.UseCustomTitles;
                // Custom title rows are rebuilt only when every selected series uses custom titles
                // as far as the combined flag shows.
                if (titleSettings.UseCustomTitles ?? false)
                {
                    this.UpdateCustomSeriesTitles();
                }

                this.SeriesTitleBlock.Visibility = Visibility.Visible;
                this.SeriesTitleCustomBlock.Visibility = (titleSettings.UseCustomTitles ?? false) ? Visibility.Visible : Visibility.Collapsed;
                // Shown only for a definite false; for a null combined flag both this block and
                // the custom block are collapsed, leaving only the check box visible.
                this.SeriesTitleOptionsBlock.Visibility = (titleSettings.UseCustomTitles == false) ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                this.SeriesTitleBlock.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdateCustomSeriesTitles()
        {
            // Custom titles are edited only when exactly one item is selected; with two or more
            // the error message replaces the title grid.
            if (this.CurrentState.SheetItems.Count == 1)
            {
                this.SeriesTitleErrorMessage.Visibility = Visibility.Collapsed;
                this.SeriesTitleCustomNames.Visibility = Visibility.Visible;

                CorrelationSheetItem sheetItem = this.CurrentState.SheetItems.First().Item as CorrelationSheetItem;
                { 
                    int index = 0;
                    foreach (CorrelationSeries series in sheetItem.CorrelationSeries)
                    {
                        // Rows are added only when the grid has fewer rows than series, and
                        // existing rows are reused with their values overwritten below.
                        if (index >= this.SeriesTitleCustomNames.RowDefinitions.Count)
                        {
                            this.AddSeriesCustomNameRow(index, series);
                        }

                        this.CustomSeriesTextBoxes[index].Value = series.Title;
                        this.CustomSeriesTextBoxes[index].ToolTip = ComparisonPlotSheetItemPresenter.CreateSeriesAutoFormattedLabel(series);
                        this.CustomSeriesRectangles[index].Fill = SELRODEX.Kaluza.UI.Common.ColorPalette.BrushFromPatternColor(series.LineColor);

                        index++;
                    }

                    // DeleteSeriesCustomNameRow removes the row at this index, so the row count
                    // shrinks until the loop ends; for example with 5 rows and 3 series, row 3 is
                    // deleted twice.
                    while (index < SeriesTitleCustomNames.RowDefinitions.Count)
                    {
                        this.DeleteSeriesCustomNameRow(index);
                    }
                }
            }
            else
            {
                this.SeriesTitleErrorMessage.Visibility = Visibility.Visible;
                this.SeriesTitleCustomNames.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Must be called with index equal to the current row count so that the new controls land
        /// at position index in both lists and in the grid; column 0 holds the colour swatch,
        /// column 1 the editable title.
        /// </summary>
        private void AddSeriesCustomNameRow(int index, CorrelationSeries series)
        {
            Rectangle rect = new Rectangle();
            rect.Height = 16;
            rect.SnapsToDevicePixels = true;
            rect.Stroke = Brushes.Black;
            rect.Width = 16;
            rect.SetValue(Grid.RowProperty, index);
            rect.SetValue(Grid.ColumnProperty, 0);

            var box = new TextBoxEx();
            box.MaxLength = 128;
            box.SetValue(Grid.RowProperty, index);
            box.SetValue(Grid.ColumnProperty, 1);
            box.Margin = new Thickness(2);
            box.Value = series.Title;
            box.ToolTip = ComparisonPlotSheetItemPresenter.CreateSeriesAutoFormattedLabel(series);
            box.ValueChanged += SeriesCustomNameChanged;

            rect.Fill = SELRODEX.Kaluza.UI.Common.ColorPalette.BrushFromPatternColor(series.LineColor);

            this.CustomSeriesRectangles.Add(rect);
            this.CustomSeriesTextBoxes.Add(box);
            this.SeriesTitleCustomNames.RowDefinitions.Add(new RowDefinition());
            this.SeriesTitleCustomNames.Children.Add(rect);
            this.SeriesTitleCustomNames.Children.Add(box);
        }

        /// <summary>
        /// Removes both controls from the grid and from the lists; the callers only remove the last
        /// row, so the Grid.Row values of the rows left stay correct.
        /// </summary>
        private void DeleteSeriesCustomNameRow(int index)
        {
            this.SeriesTitleCustomNames.Children.Remove(this.CustomSeriesRectangles[index]);
            this.SeriesTitleCustomNames.Children.Remove(this.CustomSeriesTextBoxes[index]);
            this.SeriesTitleCustomNames.RowDefinitions.RemoveAt(index);
            this.CustomSeriesRectangles.RemoveAt(index);
            this.CustomSeriesTextBoxes.RemoveAt(index);
        }

        /// <summary>
        /// Any single edit sends the full list of titles in row order with the custom flag set to
        /// true.
        /// </summary>
        private void SeriesCustomNameChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            if (this.Updating || this.CurrentState == null)
            {
                return;
            }

            List<string> values = new List<string>(this.CustomSeriesTextBoxes.Count);
            foreach (TextBoxEx box in this.CustomSeriesTextBoxes)
            {
                values.Add(box.Value);
            }

            var action = new SetComparisonPlotSeriesDisplayOptionsAction(this.CurrentState.SheetItemSelection,
                true, values);
            this.CurrentState.Host.Model.Execute(action);
        }

        /// <summary>
        /// The first selected item decides how many tick-mark rows exist; its x-axis label and data
        /// set titles seed the values that are then combined across the selection.
        /// </summary>
        private void UpdateCustomAxisLabels()
        {
            if (this.CurrentState == null)
            {
                return;
            }

            CorrelationSheetItem sheetItem = this.CurrentState.SheetItems.First().Item as CorrelationSheetItem;
            string xAxisLabel = sheetItem.XAxisLabel;
            List<string> tickMarkValues = new List<string>(sheetItem.CorrelationDataSets.Count);
            foreach (var protocol in sheetItem.CorrelationDataSets)
            {
                tickMarkValues.Add(protocol.Title);
            }

            // this is an extra round of loops, but handles the multi-select case
            foreach (CorrelationSheetItem selectedSheetItem in this.CurrentState.SheetItems.Select(node => node.Item as CorrelationSheetItem))
            {
                xAxisLabel = RadialMenuUtilities.MergeValues(xAxisLabel, selectedSheetItem.XAxisLabel);
                // Only positions present in both lists are combined; for example if the first item
                // has 3 data sets and another has 2, positions 0 and 1 are combined and position 2
                // keeps the first item's title.
                for (int index = 0; index < Math.Min(selectedSheetItem.CorrelationDataSets.Count, tickMarkValues.Count); index++)
                {
                    tickMarkValues[index] = RadialMenuUtilities.MergeValues(tickMarkValues[index], selectedSheetItem.CorrelationDataSets[index].Title);
                }
            }

            this.XAxisCustomBox.Value = xAxisLabel;
            int labelIndex = 0;
            foreach (var protocol in sheetItem.CorrelationDataSets)
            {
                if (labelIndex >= this.CustomTickMarkLabels.RowDefinitions.Count)
                {
                    this.AddTickMarkRow(labelIndex);
                }

                // The identifier shows the 1-based position formatted with the Sheet_DataSetIndex
                // resource string, so row 0 is labelled with 1.
                this.CustomTickMarkIdentifiers[labelIndex].Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Sheet_DataSetIndex, labelIndex + 1);
                this.CustomTickMarkBoxes[labelIndex].Value = tickMarkValues[labelIndex];
                // The tooltip is the DisplayName of the data set that DataSetRefs.Find returns for
                // the row index.
                this.CustomTickMarkBoxes[labelIndex].ToolTip = protocol.Protocol.DataSetRefs.Find(labelIndex).DataSet.DisplayName;

                labelIndex++;
            }

            // Trims surplus rows from the end, with the same shrinking count as the series-title
            // rows.
            while (labelIndex < this.CustomTickMarkLabels.RowDefinitions.Count)
            {
                this.DeleteTickMarkRow(labelIndex);
            }
        }

        /// <summary>
        /// Creates the controls with empty label text and value; UpdateCustomAxisLabels fills them
        /// straight after adding the row.
        /// </summary>
        private void AddTickMarkRow(int index)
        {
            var label = new TextBlock();
            label.SetValue(Grid.RowProperty, index);
            label.SetValue(Grid.ColumnProperty, 0);

            var box = new TextBoxEx();
            box.MaxLength = 128;
            box.SetValue(Grid.RowProperty, index);
            box.SetValue(Grid.ColumnProperty, 1);
            box.Margin = new Thickness(2);
            box.ValueChanged += this.CustomAxisLabelsChanged;

            this.CustomTickMarkIdentifiers.Add(label);
            this.CustomTickMarkBoxes.Add(box);
            this.CustomTickMarkLabels.RowDefinitions.Add(new RowDefinition());
            this.CustomTickMarkLabels.Children.Add(label);
            this.CustomTickMarkLabels.Children.Add(box);
        }

        private void DeleteTickMarkRow(int index)
        {
            var label = this.CustomTickMarkIdentifiers[index];
            var box = this.CustomTickMarkBoxes[index];

            this.CustomTickMarkLabels.Children.Remove(label);
            this.CustomTickMarkLabels.Children.Remove(box);
            this.CustomTickMarkLabels.RowDefinitions.RemoveAt(index);
            this.CustomTickMarkIdentifiers.RemoveAt(index);
            this.CustomTickMarkBoxes.RemoveAt(index);
        }

        /// <summary>
        /// Any tick-mark edit sends the current x-axis text together with every tick-mark value in
        /// row order.
        /// </summary>
        private void CustomAxisLabelsChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            if (this.CurrentState == null || this.Updating)
            {
                return;
            }

            List<string> tickMarkValues = new List<string>(this.CustomTickMarkBoxes.Count);
            for (int index = 0; index < this.CustomTickMarkBoxes.Count; index++)
            {
                tickMarkValues.Add(this.CustomTickMarkBoxes[index].Value);
            }

            var action = new SetComparisonPlotDisplayOptionsAction(this.CurrentState.SheetItemSelection, this.XAxisCustomBox.Value, tickMarkValues);
            this.CurrentState.Host.Model.Execute(action);
        }
    }
}
