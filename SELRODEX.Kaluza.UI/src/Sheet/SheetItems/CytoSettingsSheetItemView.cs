/*
 * Shows a sheet item with cytometer acquisition details for one data set: a clickable data set
 * name, instrument and acquisition date lines, a configuration grid of voltage, gain and
 * discriminator per detector, and a compensation grid of spillover ratios. When the view is
 * linked, and again on each model change, LoadFromModel takes the current data set index,
 * detectors and worklist entry from the presenter. It then rebuilds the grid rows and columns,
 * updates panel visibility and sizes the tables. CytoSettingsSheetItemFormatUtilities computes the
 * table sizes and stores them on the sheet item, and OnItemSizeChanged reads them back into both
 * grids. Clicking the data set name opens a menu of the protocol's data sets, and choosing a
 * different one executes a SelectDataSetAction on the model.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.UI.Pane;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DataGridTextColumn = Microsoft.Windows.Controls.DataGridTextColumn;
using DataGridRowHeader = Microsoft.Windows.Controls.DataGridRowHeader;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems {
    public partial class CytoSettingsSheetItemView : BaseSheetItemView
    {
        public CytoSettingsSheetItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts base.Model directly, so a model of any other type throws rather than giving null.
        /// </summary>
        public AnalysisModel Model
        {
            get { return (AnalysisModel)base.Model; }
        }

        /// <summary>
        /// Uses an 'as' cast, so this is null when the base presenter is of another type.
        /// </summary>
        public CytoSettingsSheetItemPresenter Presenter
        {
            get { return base.Presenter as CytoSettingsSheetItemPresenter; }
        }

        /// <summary>
        /// Set by LoadConfigurationData to whether a discriminator row was built. It is then passed
        /// to the size utilities so their layout accounts for that row. It starts as true.
        /// </summary>
        private bool _IsShowDiscriminator = true;
        /// <summary>
        /// Filled from the presenter in LoadFromModel; the same list drives the configuration rows
        /// and the columns of both grids.
        /// </summary>
        private List<Detector> Detectors { get; set; }

        /// <summary>
        /// Last render size seen while the presenter is maximized; LoadFromModel uses it instead of
        /// Width and Height in that state. It stays zero-sized until the first maximized render.
        /// </summary>
        private SizeM MaxPanelSize;

        /// <summary>
        /// Rows of the configuration grid. Each inner collection is one row (voltages, gains,
        /// discriminators) holding one item per detector, so column i binds to "[i].Value".
        /// </summary>
        public readonly CytoConfigurationCollection _CytoConfigItems = new CytoConfigurationCollection();

        /// <summary>
        /// One configuration grid cell. Name is the row label shown in the row header through
        /// "[0].Name", and Value is the display text. Each setter raises PropertyChanged only when
        /// the new value differs.
        /// </summary>
        public class CytoConfigurationItem : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            private string _Name { get; set; }
            public string Name
            {
                get { return _Name; }
                set
                {
                    if (_Name == value) return;
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }

            private string _Value { get; set; }
            public string Value
            {
                get { return _Value; }
                set
                {
                    if (_Value == value) return;
                    _Value = value;
                    OnPropertyChanged("Value");
                }
            }

            private void OnPropertyChanged(string propName)
            {
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// One configuration grid row, with one item per detector in detector order.
        /// </summary>
        public class CytoConfigValueCollection : ObservableCollection<CytoConfigurationItem>
        {
        }

        /// <summary>
        /// The full set of configuration rows bound to GridConfiguration.
        /// </summary>
        public class CytoConfigurationCollection : ObservableCollection<CytoConfigValueCollection>
        {
        }

        /// <summary>
        /// Exposed for XAML binding, which resolves against this view because OnLinked makes it the
        /// DataContext.
        /// </summary>
        public CytoConfigurationCollection CytoConfigItems
        {
            get { return _CytoConfigItems; }
        }

        private SpilloverCollection SpilloverMatrix = new SpilloverCollection();

        /// <summary>
        /// Gives the presenter's spillover while linked, otherwise a fresh empty collection, so
        /// bindings see no rows.
        /// </summary>
        public SpilloverCollection Spillover
        {
            get
            {
                if (IsMVPLinked)
                    return Presenter.Spillover;
                else
                    return new SpilloverCollection();
            }
        }

        /// <summary>
        /// Makes the view its own DataContext before loading. Calling LoadFromModel with the
        /// default bInitial of true makes the first sizing pass estimate the table size instead of
        /// computing it from the current size.
        /// </summary>
        protected override void OnLinked(EventArgs e)
        {
            base.OnLinked(e);

            this.DataContext = this;
            this.LoadFromModel(null);
        }

        protected override void OnUnlinked(EventArgs e)
        {
            base.OnUnlinked(e);
        }

        /// <summary>
        /// Note the height-then-width argument order. Header sizes are first computed for the new
        /// size with the discriminator row assumed shown (true). OnItemSizeChanged then computes
        /// them again using the real _IsShowDiscriminator flag and applies the result to both
        /// grids.
        /// </summary>
        private void CalculatedViewSize(double height, double width)
        {
            this.Height = height;
            this.Width = width;
            var cytoSettingsSheetItem = Presenter.Node.Item as CytoSettingsSheetItem;
            if (cytoSettingsSheetItem != null)
            {
                CytoSettingsSheetItemFormatUtilities.ComputeTableHeaderSize(cytoSettingsSheetItem, new SizeM(width, height), true);
                this.OnItemSizeChanged(new SizeM(width, height), false);
            }
        }

        public override void Resize(double height, double width)
        {
            this.CalculatedViewSize(height, width);
        }

        /// <summary>
        /// Render size drives the layout only while maximized; otherwise the size arrives through
        /// Resize.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (this.IsMVPLinked == true && Presenter.IsMaximized)
            {
                MaxPanelSize = new SizeM(sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);
                this.CalculatedViewSize(sizeInfo.NewSize.Height, sizeInfo.NewSize.Width);
            }
        }

        /// <summary>
        /// Copies the presenter's font and colour onto the view and both grids.
        /// UpdateDataSetTextColor runs afterwards so the data set name keeps its selection colour
        /// rather than the plain foreground just set.
        /// </summary>
        protected override void RefreshOverride()
        {
            GridCompensation.Foreground = Presenter.Foreground;
            GridConfiguration.Foreground = Presenter.Foreground;
            this.FontFamily = Presenter.FontFamily;
            this.FontSize = Presenter.FontSize;
            this.FontWeight = Presenter.FontWeight;
            this.Foreground = Presenter.Foreground;

            this.UpdateDataSetTextColor();
            base.RefreshOverride();
        }

        /// <summary>
        /// BasicInfo is shown when either the instrument line or the date line is shown, and
        /// collapsed only when both are hidden.
        /// </summary>
        private void UpdatePanelVisibility()
        {
            if (this.IsMVPLinked)
            {
                var cytoSettingsSheetItem = Presenter.Node.Item as CytoSettingsSheetItem;
                if (cytoSettingsSheetItem != null)
                {
                    DataSetPanel.Visibility = cytoSettingsSheetItem.IsShowDataSetName ? Visibility.Visible : Visibility.Collapsed;
                    InstrumentPanel.Visibility = cytoSettingsSheetItem.IsShowCytoName ? Visibility.Visible : Visibility.Collapsed;
                    AcquisitionDatePanel.Visibility = cytoSettingsSheetItem.IsShowAcquisitionDate ? Visibility.Visible : Visibility.Collapsed;
                    GridConfiguration.Visibility = cytoSettingsSheetItem.IsShowSettings ? Visibility.Visible : Visibility.Collapsed;
                    GridCompensation.Visibility = cytoSettingsSheetItem.IsShowCompensation ? Visibility.Visible : Visibility.Collapsed;
                    BasicInfo.Visibility = cytoSettingsSheetItem.IsShowAcquisitionDate || cytoSettingsSheetItem.IsShowCytoName ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Reloads with bInitial false, so table sizes are computed from the current size instead
        /// of being estimated.
        /// </summary>
        protected override void ModelChanged(ModelChangedEventArgs e)
        {
            base.ModelChanged(e);

            if (this.IsMVPLinked)
            {
                this.LoadFromModel(e, false);
                this.UpdateDataSetTextColor();
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            this.UpdateDataSetTextColor();
        }

        /// <summary>
        /// Copies the sheet item's data set index into the presenter. LoadDataSets and the menu
        /// compare against this value, which is why LoadFromModel calls this first.
        /// </summary>
        private void UpdateCurrentDataSetIndex()
        {
            var cytoSettingsSheetItem = Presenter.Node.Item as CytoSettingsSheetItem;
            if (cytoSettingsSheetItem != null)
            {
                Presenter.CurrentDataSetIndex = cytoSettingsSheetItem.DataSetRef.Index;
            }
        }

        /// <summary>
        /// Order matters here. The index is set before the data set names load, and
        /// LoadConfigurationData sets _IsShowDiscriminator before OnItemSizeChanged reads it.
        /// LoadCytoNameAndAcquisitionDate checks panel visibility, which UpdatePanelVisibility
        /// changes only later, so it sees the visibility the panels had before this call.
        /// </summary>
        internal void LoadFromModel(ModelChangedEventArgs e, bool bInitial = true)
        {
            this.UpdateCurrentDataSetIndex();
            this.LoadDataSets(Presenter.SelectedEntry);

            var currentWorkList = Presenter.SelectedWorkListEntry;
            this.LoadCytoNameAndAcquisitionDate(currentWorkList.DataSet);
            this.Detectors = Presenter.Detectors;
            this.LoadConfigurationData(Detectors, currentWorkList);
            this.SetupConfigurationColumns(Detectors);
            this.SetupCompensationColumns(Detectors);

            this.UpdatePanelVisibility();

            // When maximized, the last recorded render size is used; otherwise the view's own
            // Width and Height are used.
            var currentModelSize = Presenter.IsMaximized ? MaxPanelSize : new SizeM(this.Width, this.Height);
            this.OnItemSizeChanged(currentModelSize, bInitial);
        }

        /// <summary>
        /// Returns true only when neither dimension is positive or negative infinity and the width
        /// is not NaN.
        /// </summary>
        private bool CheckTableSizeValidation(SizeM tableHeaderSize)
        {
            return !double.IsPositiveInfinity(tableHeaderSize.Width) &&
                   !double.IsPositiveInfinity(tableHeaderSize.Height) &&
                   !double.IsNegativeInfinity(tableHeaderSize.Width) &&
                   !double.IsNegativeInfinity(tableHeaderSize.Height) &&
                   !double.IsNaN(tableHeaderSize.Width);
        }

        /// <summary>
        /// The data set name turns blue while the sheet item is selected and black otherwise.
        /// </summary>
        private void UpdateDataSetTextColor()
        {
            if (IsMVPLinked)
            {
                var cytoSettingsSheetItem = Presenter.Node.Item as CytoSettingsSheetItem;
                if (cytoSettingsSheetItem != null)
                {
                    DataSetPanel.Foreground = cytoSettingsSheetItem.IsSelected ? Brushes.Blue : Brushes.Black;
                }
            }
        }

        /// <summary>
        /// bInitial chooses between EstimateSize, which needs no size, and ComputeTableHeaderSize
        /// for the given size. Both leave their result in the item's TableHeaderSize. Each grid
        /// column gets that width, the row header gets twice it, and rows and column headers get
        /// its height. For example, a width of 40 gives an 80-wide row header.
        /// </summary>
        private void OnItemSizeChanged(SizeM size, bool bInitial)
        {
            if (this.IsMVPLinked)
            {
                var cytoSettingsSheetItem = Presenter.Node.Item as CytoSettingsSheetItem;
                if (!bInitial)
                {
                    CytoSettingsSheetItemFormatUtilities.ComputeTableHeaderSize(cytoSettingsSheetItem, size, _IsShowDiscriminator);
                }
                else
                {
                    CytoSettingsSheetItemFormatUtilities.EstimateSize(cytoSettingsSheetItem, _IsShowDiscriminator);
                }

                if (cytoSettingsSheetItem != null && CheckTableSizeValidation(cytoSettingsSheetItem.TableHeaderSize))
                {
                    double width = cytoSettingsSheetItem.TableHeaderSize.Width;
                    double rowHeaderWidth = 2 * width;
                    double height = cytoSettingsSheetItem.TableHeaderSize.Height;

                    // Both description panels share the height computed for the description
                    // column.
                    DataSetPanel.Height = cytoSettingsSheetItem.DesColumnHeight;
                    BasicInfo.Height = cytoSettingsSheetItem.DesColumnHeight;

                    GridCompensation.MinColumnWidth = GridCompensation.MaxColumnWidth = width;
                    GridCompensation.RowHeaderWidth = rowHeaderWidth;
                    GridCompensation.RowHeight = height;
                    GridCompensation.ColumnHeaderHeight = height;

                    GridConfiguration.MinColumnWidth = GridConfiguration.MaxColumnWidth = width;
                    GridConfiguration.RowHeaderWidth = rowHeaderWidth;
                    GridConfiguration.RowHeight = height;
                    GridConfiguration.ColumnHeaderHeight = height;

                    // Header text is 3 units narrower than its column and never negative, so a
                    // width of 40 gives 37 and a width of 2 gives 0. The cast relies on the
                    // Setup*Columns methods always using TextBlock headers.
                    foreach (var column in GridCompensation.Columns)
                        ((TextBlock)column.Header).Width = Math.Max(width - 3, 0);

                    foreach (var column in GridConfiguration.Columns)
                        ((TextBlock)column.Header).Width = Math.Max(width - 3, 0);
                }
            }
        }

        /// <summary>
        /// Builds on the shared "tbMarginlessPadlessStyle" resource, adds right alignment and
        /// vertical centering, then attaches the given trigger.
        /// </summary>
        private Style CreateTextBlockStyle(DataTrigger diagonalTrigger)
        {
            Style baseStyle = SELRODEX.Kaluza.UI.Common.Resources.AllStyles.FindResource<Style>(this, "tbMarginlessPadlessStyle");
            var textBlockStyle = new Style(typeof(TextBlock), baseStyle);
            textBlockStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            textBlockStyle.Setters.Add(new Setter(Control.VerticalAlignmentProperty, VerticalAlignment.Center));

            textBlockStyle.Triggers.Add(diagonalTrigger);
            return textBlockStyle;
        }

        /// <summary>
        /// Builds one column per detector. Each bound row is a spillover row indexed by column, and
        /// its items carry Value, Parameter1 (the row detector) and Parameter2 (the column
        /// detector). Columns at or beyond the spillover count get an empty header and no data
        /// binding.
        /// </summary>
        private void SetupCompensationColumns(List<Detector> detectors)
        {
            this.GridCompensation.Columns.Clear();
            for (int i = 0; i < detectors.Count; i++)
            {
                var column = new DataGridTextColumn();
                column.CanUserReorder = false;
                column.CanUserSort = false;

                if (i < Presenter.Spillover.Count)
                {
                    // The cell text combines the ratio with the presenter's NumberOfDecimalPlaces
                    // through DoubleToPercentConverter. With the Explicit trigger, cell changes
                    // are not written back unless an update is requested.
                    MultiBinding newBinding = new MultiBinding();
                    newBinding.Converter = new DoubleToPercentConverter();
                    Binding valueBinding = new Binding("[" + i + "].Value");
                    Binding spillFormatBinding = new Binding();
                    spillFormatBinding.Source = Presenter;
                    spillFormatBinding.Mode = BindingMode.OneWay;
                    spillFormatBinding.Path = new PropertyPath("NumberOfDecimalPlaces");

                    newBinding.Bindings.Add(valueBinding);
                    newBinding.Bindings.Add(spillFormatBinding);
                    newBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
                    column.DataFieldBinding = newBinding;

                    // Data grid cells contain spillover ratios for the row detector.
                    // When the detector is not included in the definition, the ratio is formatted differently.
                    // See StringEqualityConverter for logic.
                    Binding detectorBinding = new Binding("[" + i + "].Parameter1");
                    Binding definedDetectorBinding = new Binding("[" + i + "].Parameter2");
                    MultiBinding multBinding = new MultiBinding();
                    multBinding.Bindings.Add(detectorBinding);
                    multBinding.Bindings.Add(definedDetectorBinding);
                    multBinding.Converter = new StringEqualityConverter();
                    var trigger = DataGridSetupUtilities.CreateGrayTextBlockTrigger(multBinding, true);
                    var textBlockStyle = CreateTextBlockStyle(trigger);
                    column.ElementStyle = textBlockStyle;

                    TextBlock colTextBlock = new TextBlock();
                    // Spillover[0] is present here because i < Spillover.Count means the count is
                    // at least 1. The first row's Parameter2 values name the columns.
                    colTextBlock.Text = Presenter.Spillover[0][i].Parameter2;
                    colTextBlock.TextWrapping = TextWrapping.NoWrap;
                    colTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    colTextBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
                    column.Header = colTextBlock;
                }
                else
                {
                    TextBlock colTextBlock = new TextBlock();
                    colTextBlock.Text = string.Empty;
                    colTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    colTextBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
                    column.Header = colTextBlock;
                }
                this.GridCompensation.Columns.Add(column);
            }

            // Derives from the shared DataGridRowHeader style and shows each row's first item
            // Parameter1, so every row is labelled with its detector.
            Style style = new Style(typeof(DataGridRowHeader), AllStyles.FindResource<Style>(this, typeof(DataGridRowHeader)));
            style.Setters.Add(new Setter(ContentProperty, new Binding("[0].Parameter1")));

            this.GridCompensation.RowHeaderStyle = style;
            this.GridCompensation.CanUserResizeColumns = false;
        }

        /// <summary>
        /// Instrument and date come from the "$CYT" and "$Date" metadata keys, and a missing key
        /// shows the unknown-text resource instead. A panel that is not visible keeps its previous
        /// text.
        /// </summary>
        private void LoadCytoNameAndAcquisitionDate(DataSet currentDataSet)
        {
            string instrument = string.Empty;
            string date = string.Empty;

            if (InstrumentPanel.Visibility == Visibility.Visible)
            {
                if (currentDataSet.Metadata.ContainsKey("$CYT"))
                {
                    instrument = currentDataSet.Metadata["$CYT"];
                    InstrumentPanel.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_Item_CytoSettings_BasicInfo_Instrument, instrument);
                }
                else
                {
                    InstrumentPanel.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_Item_CytoSettings_BasicInfo_UnknownInstrument);
                }
            }

            if (AcquisitionDatePanel.Visibility == Visibility.Visible)
            {
                if (currentDataSet.Metadata.ContainsKey("$Date"))
                {
                    date = currentDataSet.Metadata["$Date"];
                    AcquisitionDatePanel.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_Item_CytoSettings_BasicInfo_Date, date);
                }
                else
                {
                    AcquisitionDatePanel.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_Item_CytoSettings_BasicInfo_UnknownDate);
                }
            }
        }

        /// <summary>
        /// Builds the three configuration rows, one item per detector. A negative voltage or gain
        /// shows the no-value text; otherwise the number is formatted with 0 decimal places.
        /// </summary>
        private void LoadConfigurationData(List<Detector> detectors, WorklistEntry currentWorkList)
        {
            _CytoConfigItems.Clear();

            CytoConfigValueCollection voltages = new CytoConfigValueCollection();
            CytoConfigValueCollection gains = new CytoConfigValueCollection();
            CytoConfigValueCollection descriminators = new CytoConfigValueCollection();

            foreach (var detector in detectors)
            {
                string detectorVoltageValue = detector.Voltage >= 0 ? CommonUtilities.FormatNumberWithDecimalPlaces(detector.Voltage, 0) : Properties.Resources.CytoSettings_Configuration_No_Value;
                string detectorGainValue = DoubleUtilities.LessThan(PlotExtensionMethods.ToDouble(detector.Gain), 0d) ? Properties.Resources.CytoSettings_Configuration_No_Value : CommonUtilities.FormatNumberWithDecimalPlaces((double)detector.Gain, 0);

                var detectorVoltage = new CytoConfigurationItem { Name = Properties.Resources.CytoSettings_Configuration_Voltage, Value = detectorVoltageValue };
                var detectorGain = new CytoConfigurationItem { Name = Properties.Resources.CytoSettings_Configuration_Gain, Value = detectorGainValue };

                // Every discriminator cell starts with the OFF text; only the detector named in
                // the acquisition settings gets the real value.
                var detectorDiscriminator = new CytoConfigurationItem { Name = Properties.Resources.CytoSettings_Configuration_Discriminator, Value = Properties.Resources.CytoSettings_Configuration_Discriminator_OFF };

                voltages.Add(detectorVoltage);
                gains.Add(detectorGain);

                // Without acquisition settings no discriminator items are added, so the
                // discriminator row is left out and _IsShowDiscriminator becomes false.
                if (currentWorkList.Protocol.AcquisitionSettings != null)
                {
                    string discriminatorDetectorName = currentWorkList.Protocol.AcquisitionSettings.DiscriminatorDetectorName;
                    // The match uses string.Equals, which is exact and case-sensitive.
                    if (discriminatorDetectorName.Equals(detector.Name))
                    {
                        detectorDiscriminator.Value = currentWorkList.Protocol.AcquisitionSettings.DiscriminatorValue.ToString();
                    }
                    descriminators.Add(detectorDiscriminator);
                }

            }

            // Empty rows are skipped, so an empty detector list leaves the configuration grid with
            // no rows.
            if (voltages.Count > 0)
                _CytoConfigItems.Add(voltages);

            if (gains.Count > 0)
                _CytoConfigItems.Add(gains);

            if (descriminators.Count > 0)
            {
                this._IsShowDiscriminator = true;
                _CytoConfigItems.Add(descriminators);
            }
            else
            {
                this._IsShowDiscriminator = false;
            }
        }

        /// <summary>
        /// Builds one column per detector, headed by the detector name and bound to "[i].Value" in
        /// each row collection. The row header shows the first item's Name, which is the label for
        /// voltage, gain or discriminator.
        /// </summary>
        private void SetupConfigurationColumns(List<Detector> detectors)
        {
            this.GridConfiguration.Columns.Clear();
            for (int i = 0; i < detectors.Count; i++)
            {
                var column = new DataGridTextColumn();
                column.CanUserReorder = false;
                column.CanUserSort = false;

                Binding itemsBinding = new Binding("[" + i + "].Value");
                column.DataFieldBinding = itemsBinding;

                Style baseStyle = SELRODEX.Kaluza.UI.Common.Resources.AllStyles.FindResource<Style>(this, "tbMarginlessPadlessStyle");
                var textBlockStyle = new Style(typeof(TextBlock), baseStyle);
                textBlockStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                textBlockStyle.Setters.Add(new Setter(Control.VerticalAlignmentProperty, VerticalAlignment.Center));
                column.ElementStyle = textBlockStyle;

                TextBlock colTextBlock = new TextBlock();
                colTextBlock.Text = detectors[i].Name;
                colTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                colTextBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
                column.Header = colTextBlock;

                this.GridConfiguration.Columns.Add(column);
            }

            Style style = new Style(typeof(DataGridRowHeader), AllStyles.FindResource<Style>(this, typeof(DataGridRowHeader)));
            style.Setters.Add(new Setter(ContentProperty, new Binding("[0].Name")));

            this.GridConfiguration.RowHeaderStyle = style;
        }

        /// <summary>
        /// Both grids switch column resizing on and straight back off, so they finish loading with
        /// resizing disabled.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            this.GridCompensation.CanUserResizeColumns = true;
            this.GridCompensation.CanUserResizeColumns = false;

            this.GridConfiguration.CanUserResizeColumns = true;
            this.GridConfiguration.CanUserResizeColumns = false;
        }

        /// <summary>
        /// Keyed by DataSetRef.Index. Dictionary.Add throws on a repeated key, so the protocol's
        /// data set indexes must be unique.
        /// </summary>
        private Dictionary<int, DataSetRef> DataSetIndexCollection = new Dictionary<int, DataSetRef>();

        /// <summary>
        /// Rebuilds the index map from the protocol's data sets and shows the display name of the
        /// one matching CurrentDataSetIndex. If none matches, the panel keeps its previous text.
        /// </summary>
        private void LoadDataSets(WorklistEntry workListEntry)
        {
            DataSetIndexCollection.Clear();

            foreach (DataSetRef dsr in workListEntry.Protocol.DataSetRefs)
            {
                DataSetIndexCollection.Add(dsr.Index, dsr);
                if (dsr.Index == Presenter.CurrentDataSetIndex)
                {
                    DataSetPanel.Text = DataSetContent.GetDataSetDisplayName(dsr.GenerateDataSetTitleText);
                }
            }
        }

        /// <summary>
        /// One menu instance is reused; its items are cleared and rebuilt each time it opens.
        /// </summary>
        ContextMenu DataSetMenu = new ContextMenu();
        /// <summary>
        /// Opens the menu below DataSetPanel with one item per known data set, in dictionary
        /// enumeration order. The callback sets up each menu item so that only the current index is
        /// checked and a click goes to btnMenu_Click.
        /// </summary>
        private void ShowDataSetContextMenu()
        {
            DataSetMenu.PlacementTarget = DataSetPanel;
            DataSetMenu.Placement = PlacementMode.Bottom;
            DataSetMenu.Items.Clear();
            foreach (DataSetRef menu in DataSetIndexCollection.Values)
            {
                DataSetContent menuItemContent = new DataSetContent
                {
                    DataSetName = menu.GenerateDataSetTitleText,
                    DataSetIndex = menu.Index
                };

                MenuExtension.AddItem(this.DataSetMenu.Items, menuItemContent, ungatedEntry =>
                {
                    ungatedEntry.StaysOpenOnClick = false;
                    ungatedEntry.IsChecked = menuItemContent.DataSetIndex == Presenter.CurrentDataSetIndex;
                    ungatedEntry.Click += btnMenu_Click;
                });
                DataSetMenu.Closed += MenuClosed;
            }

            DataSetMenu.IsOpen = true;
        }

        /// <summary>
        /// Marks the Closed event handled so it stops routing further up the tree.
        /// </summary>
        void MenuClosed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// With no data sets the menu is not shown and the click is left unhandled.
        /// </summary>
        private void OnLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DataSetIndexCollection.Count <= 0)
            {
                return;
            }

            ShowDataSetContextMenu();
            e.Handled = true;
        }

        /// <summary>
        /// The menu item header is the DataSetContent built in ShowDataSetContextMenu. Choosing the
        /// current data set only checks the item. Choosing another known index updates the shown
        /// name at once and then asks the model to switch.
        /// </summary>
        void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            menu.IsChecked = true;
            var item = menu.Header as DataSetContent;

            if (Presenter.CurrentDataSetIndex != item.DataSetIndex)
            {
                if (DataSetIndexCollection.ContainsKey(item.DataSetIndex))
                {
                    DataSetPanel.Text = DataSetContent.GetDataSetDisplayName(item.DataSetName);
                    this.DataSetChanged(item.DataSetIndex);
                }
            }
        }

        /// <summary>
        /// Builds a selection from the active sheet and runs SelectDataSetAction through the
        /// model's Execute with the chosen index.
        /// </summary>
        private void DataSetChanged(int dataSetIndex)
        {
            var currentSheetItemSelection = SheetItemSelection.FromActiveSheet(Presenter.Model);
            Presenter.Model.Execute(new SelectDataSetAction(currentSheetItemSelection, dataSetIndex));
        }

        /// <summary>
        /// Styles the name as a link while hovered; the tooltip repeats the full shown text.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            this.DataSetPanel.Cursor = Cursors.Hand;
            this.DataSetPanel.Foreground = Brushes.Blue;
            this.DataSetPanel.TextDecorations = TextDecorations.Underline;
            this.DataSetPanel.ToolTip = this.DataSetPanel.Text;
        }

        /// <summary>
        /// Restores the cursor and removes the underline. The colour goes back to the
        /// selection-based colour, not to a fixed value.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            this.DataSetPanel.Cursor = Cursors.Arrow;
            this.DataSetPanel.TextDecorations = null;
            this.UpdateDataSetTextColor();
        }
    }

    /// <summary>
    /// Header object of each data set menu item; its ToString gives the text the menu shows.
    /// </summary>
    class DataSetContent
    {
        public string DataSetName { get; set; }
        public int DataSetIndex { get; set; }

        public override string ToString()
        {
            return GetDataSetDisplayName(this.DataSetName);
        }

        /// <summary>
        /// When the RemoveDatasetTitle user option is on, drops everything up to and including the
        /// first colon and trims the rest. For example, "Tube 3: Sample A" becomes "Sample A". Null
        /// or empty input, a name with no colon, a colon as the last character, or the option being
        /// off all return the name unchanged.
        /// </summary>
        public static string GetDataSetDisplayName(string dataSetName)
        {
            string resultDataSetName = dataSetName;
            if (!string.IsNullOrEmpty(dataSetName) && Settings.Default.User_Options_RemoveDatasetTitle)
            {
                int datasetColon = dataSetName.IndexOf(":");
                if (datasetColon != -1 && datasetColon + 1 < dataSetName.Length)
                {
                    resultDataSetName = dataSetName.Substring(datasetColon + 1).Trim();
                }
            }
            return resultDataSetName;
        }

    }
}
