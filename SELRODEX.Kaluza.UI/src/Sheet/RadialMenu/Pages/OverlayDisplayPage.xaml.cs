/*
 * Shows and edits the display settings of the selected overlay sheet items in a radial menu page.
 * Update stores the SelectionState, merges axis labels and layer title flags across every selected
 * item and its layers, writes them into the controls while _Updating is set, and shows or hides
 * sections by graphic type and layer presence. When custom titles are on and one item is selected,
 * a row of swatch, label and text boxes is rebuilt per layer in _LayerTitleNameGrid, indexed in
 * parallel lists. The handlers ignore events while _Updating is set or no state exists, and
 * otherwise turn control values into actions executed on the host model for the current selection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using Model = SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages {
	/// <summary>
	/// Interaction logic for OverlayDisplayPage.xaml
	/// </summary>
	public partial class OverlayDisplayPage : BaseDisplayRadialPage
	{
		/// <summary>
		/// Selection last passed to Update; every handler and DoCustomTitleBoxes read it, and the
		/// handlers return early while it is null.
		/// </summary>
		private SelectionState _CurrentState;
		/// <summary>
		/// True while Update writes model values into controls, so that change events raised by
		/// those writes return early instead of executing actions back on the model.
		/// </summary>
		private bool _Updating;

		/// <summary>
		/// Parallel lists where entry i belongs to grid row i of _LayerTitleNameGrid, one row per
		/// overlay layer of the single selected item.
		/// </summary>
		private List<LayerSwatch> _CustomSwatch = new List<LayerSwatch>();
		private List<TextBlock> _CustomBlocks = new List<TextBlock>();
		private List<TextBoxEx> _CustomBoxes = new List<TextBoxEx>();
		/// <summary>
		/// Filled only by the non-histogram row builder, so for histogram overlays it stays empty
		/// while the other lists grow.
		/// </summary>
		private List<TextBoxEx> _CustomBoxesY = new List<TextBoxEx>();

		public OverlayDisplayPage()
		{
		     InitializeComponent();
		}
	    
		/// <summary>
		/// The axes and title blocks are refreshed before the null check, so they also receive a
		/// null state; everything after the check needs at least one selected item.
		/// </summary>
		public override void Update(SelectionState state)
		{
		    _CurrentState = state;
		
		    // showing custom axis label
		    var showCustomAxis = _AxesOptionsBlock.Update(_CurrentState, false);
		    _CustomTitleBlock.Update(_CurrentState);
		
		    _AxesOptionsBlock.ShowCustomerAxis(true);
		
		    if (_CurrentState == null)
		    {
		        return;
		    }
		
		    // A direct cast, so a selected item that is not an OverlaySheetItem throws
		    // InvalidCastException here or in the loop below.
		    var item = (Model.OverlaySheetItem)_CurrentState.SheetItems[0].Item;
		
		    var xAxisLabel = item.XAxisLabel;
		    var yAxisLabel = item.YAxisLabel;
		
		    var options = GetOverlayOptions(item);
		
		    // Each further item is folded into the running values. AnyLayers uses &=, so it stays
		    // true only when every selected item has a layer: items with 2, 0 and 3 layers give
		    // false.
		    for (var i = 1; i < _CurrentState.SheetItems.Count; i++)
		    {
		        item = (Model.OverlaySheetItem)_CurrentState.SheetItems[i].Item;
		        var nextOptions = GetOverlayOptions(item);
		
		        xAxisLabel = RadialMenuUtilities.MergeValues(xAxisLabel, item.XAxisLabel);
		        yAxisLabel = RadialMenuUtilities.MergeValues(yAxisLabel, item.YAxisLabel);
		
		        options.ShowDataSet = RadialMenuUtilities.MergeValues(options.ShowDataSet, nextOptions.ShowDataSet);
		        options.ShowDescription = RadialMenuUtilities.MergeValues(options.ShowDescription, nextOptions.ShowDescription);
		        options.ShowInputGate = RadialMenuUtilities.MergeValues(options.ShowInputGate, nextOptions.ShowInputGate);
		        options.ShowName = RadialMenuUtilities.MergeValues(options.ShowName, nextOptions.ShowName);
		        options.ShowScale = RadialMenuUtilities.MergeValues(options.ShowScale, nextOptions.ShowScale);
		        options.UseCustomTitle = RadialMenuUtilities.MergeValues(options.UseCustomTitle, nextOptions.UseCustomTitle);
		        options.AnyLayers &= nextOptions.AnyLayers;
		    }
		
		    // The flag is cleared in finally so a throwing control write cannot leave the page
		    // ignoring all later user edits.
		    try
		    {
		        _Updating = true;
		        _XAxisCustomBox.Value = xAxisLabel;
		        _YAxisCustomBox.Value = yAxisLabel;
		        _LayerTitleUseCustom.IsChecked = options.UseCustomTitle;
		        _LayerShowDataSetName.IsChecked = options.ShowDataSet;
		        _LayerShowInputGateName.IsChecked = options.ShowInputGate;
		        _LayerTitleShowDescription.IsChecked = options.ShowDescription;
		        _LayerTitleShowName.IsChecked = options.ShowName;
		        _LayerTitleShowScale.IsChecked = options.ShowScale;
		
		        UpdateHistogramTypeOptions(_CurrentState);
		
		        // UseCustomTitle is nullable, and only an explicit true rebuilds the per-layer
		        // rows.
		        if (options.UseCustomTitle == true)
		        {
		            DoCustomTitleBoxes();
		        }
		
		        // After the loop, item is the last selected item, so resolution and the graphic
		        // type checks below read that item.
		        ResolutionSlider.PlotResolution = item.ImageSize;
		    }
		    finally
		    {
		        _Updating = false;
		    }
		
		    // Comparing with true means both null and false collapse the custom axis block.
		    _AxisCustomBoxBlock.Visibility = (showCustomAxis == true) ?
		        Visibility.Visible :
		        Visibility.Collapsed;
		
		    //display custom axis Y label
		    ShowYCustomAxisLabelInput(item.OverlayGraphicType != Model.OverlayGraphicType.Histogram);
		
		    // Both tests use a nullable value, so when UseCustomTitle is null neither comparison
		    // holds and both title blocks collapse.
		    _LayerTitleCustomBlock.Visibility = (options.UseCustomTitle == true) ? Visibility.Visible : Visibility.Collapsed;
		    _LayerTitleOptionsBlock.Visibility = (options.UseCustomTitle == false) ? Visibility.Visible : Visibility.Collapsed;
		
		    _LayerTitleBlock.Visibility = options.AnyLayers ? Visibility.Visible : Visibility.Collapsed;
		    // This overrides the Visible set in UpdateHistogramTypeOptions, so the block shows
		    // only for a histogram whose selection has layers.
		    _LayerHistogramTypeBlock.Visibility = (item.OverlayGraphicType == Model.OverlayGraphicType.Histogram && options.AnyLayers) ? Visibility.Visible : Visibility.Collapsed;
		    PlotResolutionBlock.Visibility = item.OverlayGraphicType == Model.OverlayGraphicType.Histogram ? Visibility.Collapsed : Visibility.Visible;
		}
		
		/// <summary>
		/// One flag drives both the Y label caption and its input box, keeping them shown or hidden
		/// together.
		/// </summary>
		private void ShowYCustomAxisLabelInput(bool isVisiblity)
		{
		    _YAxisTextBlock.Visibility = isVisiblity ? Visibility.Visible : Visibility.Collapsed;
		    _YAxisCustomBox.Visibility = isVisiblity ? Visibility.Visible : Visibility.Collapsed;
		}
		
		/// <summary>
		/// Per-layer titles are editable only for exactly one selected item; with several, an error
		/// message replaces the grid and the old rows are left as they were.
		/// </summary>
		private void DoCustomTitleBoxes()
		{
		    if (_CurrentState.SheetItems.Count != 1)
		    {
		        _LayerTitleErrorMessage.Visibility = Visibility.Visible;
		        _LayerTitleNameGrid.Visibility = Visibility.Collapsed;
		        return;
		    }
		    _LayerTitleErrorMessage.Visibility = Visibility.Collapsed;
		    _LayerTitleNameGrid.Visibility = Visibility.Visible;
		
		    var osi = (Model.OverlaySheetItem)_CurrentState.SheetItems[0].Item;
		
		    // Clearing first empties the lists, which UpdateCustomBlocks needs so that the
		    // appended entries land at index 0, 1, 2 in step with the loop counter.
		    ClearCustomBlocks(osi);
		    UpdateCustomBlocks(osi);
		}
		
		/// <summary>
		/// Builds one row per layer in layer order. Histogram rows get one title box and a label
		/// formatted from the layer's measurement and scale; other rows get X and Y title boxes and
		/// a fixed label.
		/// </summary>
		private void UpdateCustomBlocks(Model.OverlaySheetItem osi)
		{
		    var i = 0;
		    foreach (var overlayLayer in osi.OverlayLayers)
		    {
		        if (osi.OverlayGraphicType == Model.OverlayGraphicType.Histogram)
		        {
		            AddCustomerTitleGrid(i, overlayLayer);
		
		            var transformationString = LabelUtilities.GenerateLabel(new AxisSettings(overlayLayer.Measurement, overlayLayer.Scale), false, true, true);
		            // An empty generated label falls back to the undefined-layer resource so the
		            // row label never shows a blank placeholder.
		            if (string.IsNullOrEmpty(transformationString))
		            {
		                transformationString = Properties.Resources.Sheet_UndefinedLayer;
		            }
		            _CustomBlocks[i].Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_RadarAxisCustomTextLabel, transformationString);
		        }
		        else
		        {
		            AddCustomerTitleGridFor2DOverlay(i, overlayLayer);
		            _CustomBlocks[i].Text = Properties.Resources.OverlayRadialDisplay_CustomerTextLabel;
		        }
		
		        i++;
		    }
		}
		
		/// <summary>
		/// Walks from the last row down so that RemoveAt on each list and on RowDefinitions only
		/// removes the tail, and the indices still to visit stay valid. The loop count comes from
		/// _CustomBoxes, which has one entry per row.
		/// </summary>
		private void ClearCustomBlocks(Model.OverlaySheetItem osi)
		{
		    for (var i = _CustomBoxes.Count; i > 0; i--)
		    {
		        _LayerTitleNameGrid.Children.Remove(_CustomSwatch[i - 1]);
		        _LayerTitleNameGrid.Children.Remove(_CustomBlocks[i - 1]);
		        _LayerTitleNameGrid.Children.Remove(_CustomBoxes[i - 1]);
		
		        // Detaching keeps removed boxes from executing title actions if they raise
		        // ValueChanged later.
		        _CustomBoxes[i - 1].ValueChanged -= UpdateLayerTitleInfo;
		
		        _CustomSwatch.RemoveAt(i - 1);
		        _CustomBlocks.RemoveAt(i - 1);
		        _CustomBoxes.RemoveAt(i - 1);
		
		        _LayerTitleNameGrid.RowDefinitions.RemoveAt(i - 1);
		
		        // Y boxes exist only for non-histogram rows, so they are removed only while the
		        // list has entries.
		        if (_CustomBoxesY.Count > 0)
		        {
		            _LayerTitleNameGrid.Children.Remove(_CustomBoxesY[i - 1]);
		            _CustomBoxesY[i - 1].ValueChanged -= UpdateLayerTitleInfo;
		            _CustomBoxesY.RemoveAt(i - 1);
		        }
		    }
		}
		
		/// <summary>
		/// Appends one histogram row: swatch in column 0, label in column 1, title box in column 2.
		/// The caller must pass i equal to the current list counts, because the new entries are
		/// appended and then read back at index i.
		/// </summary>
		private void AddCustomerTitleGrid(int i, Model.OverlayLayer layer)
		{
		    _LayerTitleNameGrid.RowDefinitions.Add(new RowDefinition());
		
		    _CustomSwatch.Add(new LayerSwatch(layer));
		    _CustomBoxes.Add(new TextBoxEx());
		    _CustomBlocks.Add(new TextBlock());
		
		    _CustomBoxes[i].Width = 80;
		    _CustomBoxes[i].MaxLength = 128;
		    _CustomBoxes[i].SetValue(Grid.RowProperty, i);
		    _CustomBoxes[i].SetValue(Grid.ColumnProperty, 2);
		    _CustomBoxes[i].Margin = new Thickness(2);
		
		    _CustomBlocks[i].SetValue(Grid.RowProperty, i);
		    _CustomBlocks[i].SetValue(Grid.ColumnProperty, 1);
		    _CustomBlocks[i].MaxWidth = 200;
		    _CustomBlocks[i].TextWrapping = TextWrapping.NoWrap;
		
		    _CustomSwatch[i].SetValue(Grid.RowProperty, i);
		    _CustomSwatch[i].SetValue(Grid.ColumnProperty, 0);
		
		    _LayerTitleNameGrid.Children.Add(_CustomSwatch[i]);
		    _LayerTitleNameGrid.Children.Add(_CustomBlocks[i]);
		    _LayerTitleNameGrid.Children.Add(_CustomBoxes[i]);
		
		    _CustomSwatch[i].SetLayer(layer);
		    _CustomBoxes[i].Value = layer.Title;
		    // Subscribing after Value is set means the initial title write does not reach
		    // UpdateLayerTitleInfo.
		    _CustomBoxes[i].ValueChanged += UpdateLayerTitleInfo;
		}
		
		/// <summary>
		/// Same layout as the histogram row plus a Y title box in column 3; both boxes get the
		/// layer's titles before their handlers are attached, so the initial writes execute no
		/// action.
		/// </summary>
		private void AddCustomerTitleGridFor2DOverlay(int i, Model.OverlayLayer layer)
		{
		    _LayerTitleNameGrid.RowDefinitions.Add(new RowDefinition());
		    _CustomSwatch.Add(new LayerSwatch(layer));
		    _CustomBoxes.Add(new TextBoxEx());
		    _CustomBoxesY.Add(new TextBoxEx());
		    _CustomBlocks.Add(new TextBlock());
		
		    _CustomBoxes[i].Width = 80;
		    _CustomBoxes[i].MaxLength = 128;
		    _CustomBoxes[i].SetValue(Grid.RowProperty, i);
		    _CustomBoxes[i].SetValue(Grid.ColumnProperty, 2);
		    _CustomBoxes[i].Margin = new Thickness(2);
		
		    _CustomBoxesY[i].Width = 80;
		    _CustomBoxesY[i].MaxLength = 128;
		    _CustomBoxesY[i].SetValue(Grid.RowProperty, i);
		    _CustomBoxesY[i].SetValue(Grid.ColumnProperty, 3);
		    _CustomBoxesY[i].Margin = new Thickness(2);
		
		    _CustomBlocks[i].SetValue(Grid.RowProperty, i);
		    _CustomBlocks[i].SetValue(Grid.ColumnProperty, 1);
		    _CustomBlocks[i].MaxWidth = 200;
		    _CustomBlocks[i].TextWrapping = TextWrapping.NoWrap;
		
		    _CustomSwatch[i].SetValue(Grid.RowProperty, i);
		    _CustomSwatch[i].SetValue(Grid.ColumnProperty, 0);
		
		    _LayerTitleNameGrid.Children.Add(_CustomSwatch[i]);
		    _LayerTitleNameGrid.Children.Add(_CustomBlocks[i]);
		    _LayerTitleNameGrid.Children.Add(_CustomBoxes[i]);
		    _LayerTitleNameGrid.Children.Add(_CustomBoxesY[i]);
		
		    _CustomBoxes[i].Value = layer.Title;
		    _CustomBoxesY[i].Value = layer.TitleY;
		
		    _CustomBoxesY[i].ValueChanged += UpdateLayerTitleInfo;
		    _CustomBoxes[i].ValueChanged += UpdateLayerTitleInfo;
		}
		
		/// <summary>
		/// With no layers the result keeps all flags null and AnyLayers false; otherwise the first
		/// layer seeds the flags and later layers are merged into them one by one.
		/// </summary>
		private static OverlayOptions GetOverlayOptions(Model.OverlaySheetItem item)
		{
		    var options = new OverlayOptions();
		    if (item.OverlayLayers.Count == 0)
		    {
		        return options;
		    }
		    options.AnyLayers = true;
		
		    var layer = item.OverlayLayers[0];
		    options.ShowDataSet = layer.ShowDataSetNameInTitle;
		    options.ShowDescription = layer.ShowTransformationDescriptionInTitle;
		    options.ShowInputGate = layer.ShowInputGateNameInTitle;
		    options.ShowName = layer.ShowTransformationNameInTitle;
		    options.ShowScale = layer.ShowTransformationScaleInTitle;
		    options.UseCustomTitle = layer.UseCustomTitle;
		
		    for (var i = 1; i < item.OverlayLayers.Count; i++)
		    {
		        var nextLayer = item.OverlayLayers[i];
		        options.ShowDataSet = RadialMenuUtilities.MergeValues(options.ShowDataSet, nextLayer.ShowDataSetNameInTitle);
		        options.ShowDescription = RadialMenuUtilities.MergeValues(options.ShowDescription, nextLayer.ShowTransformationDescriptionInTitle);
		        options.ShowInputGate = RadialMenuUtilities.MergeValues(options.ShowInputGate, nextLayer.ShowInputGateNameInTitle);
		        options.ShowName = RadialMenuUtilities.MergeValues(options.ShowName, nextLayer.ShowTransformationNameInTitle);
		        options.ShowScale = RadialMenuUtilities.MergeValues(options.ShowScale, nextLayer.ShowTransformationScaleInTitle);
		        options.UseCustomTitle = RadialMenuUtilities.MergeValues(options.UseCustomTitle, nextLayer.UseCustomTitle);
		    }
		
		    return options;
		}
		
		/// <summary>
		/// Restores the earlier flag value instead of clearing it, so when called from inside
		/// Update's try block _Updating stays true until Update's finally runs.
		/// </summary>
		private void UpdateHistogramTypeOptions(SelectionState state)
		{
		    var item = state.SheetItems[0].Item as Model.OverlaySheetItem;
		    var wasUpdating = _Updating;
		    try
		    {
		        _Updating = true;
		        if (item != null)
		        {
		            var type = item.OverlayHistogramType;
		
		            _LayerHistogramTypeBlock.Visibility = Visibility.Visible;
		
		            // At most one radio is checked to match the item's type; a value outside these
		            // four leaves all of them unchecked.
		            _OverlaidType.IsChecked = (type == Model.OverlayHistogramType.Overlaid);
		            _OffsetType.IsChecked = (type == Model.OverlayHistogramType.Offset);
		            _StaggerType.IsChecked = (type == Model.OverlayHistogramType.Stagger);
		            _HalfOffsetType.IsChecked = (type == Model.OverlayHistogramType.HalfOffset);
		        }
		    }
		    finally
		    {
		        _Updating = wasUpdating;
		    }
		}
		
		/// <summary>
		/// Occurs when the user changes the layer title settings.
		/// </summary>
		private void UpdateLayerTitleInfo(object sender, EventArgs e)
		{
		    // Name, scale and description are sent only when the options block is visible and stay
		    // null otherwise, as do the title lists when the name grid is hidden.
		    if (_CurrentState == null || _Updating)
		    {
		        return;
		    }
		
		    bool? showName = null;
		    bool? showScale = null;
		    bool? showDescription = null;
		
		    if (_LayerTitleOptionsBlock.Visibility == Visibility.Visible)
		    {
		        showScale = _LayerTitleShowScale.IsChecked;
		        showName = _LayerTitleShowName.IsChecked;
		        showDescription = _LayerTitleShowDescription.IsChecked;
		    }
		
		    List<string> titles = null;
		    List<string> titlesY = null;
		    var item = _CurrentState.SheetItems[0].Item as Model.OverlaySheetItem;
		    if (_LayerTitleNameGrid.Visibility == Visibility.Visible)
		    {
		        titles = _CustomBoxes.ConvertAll(a => a.Value);
		
		        // Y titles are gathered only for non-histogram overlays, so a histogram sends null
		        // for titlesY even when the grid is visible.
		        if (item.OverlayGraphicType != Model.OverlayGraphicType.Histogram)
		        {
		            titlesY = _CustomBoxesY.ConvertAll(a => a.Value);
		        }
		    }
		
		    _CurrentState.Host.Model.Execute(new SetOverlayLayerTitleDisplayPropertiesAction(
		        _CurrentState.SheetItemSelection,
		        _LayerShowDataSetName.IsChecked,
		        _LayerShowInputGateName.IsChecked,
		        _LayerTitleUseCustom.IsChecked,
		        showName,
		        showScale,
		        showDescription,
		        titles,
		        titlesY));
		}
		
		/// <summary>
		/// Occurs when the user changes the offset settings.
		/// </summary>
		private void HistogramTypeChanged(object sender, RoutedEventArgs e)
		{
		    // The radios are read in a fixed order and the first checked one wins; if none is
		    // checked, a null type is sent to the action.
		    if (_CurrentState == null || _Updating || _HistogramTypeBlock.Visibility != Visibility.Visible)
		    {
		        return;
		    }
		
		    Model.OverlayHistogramType? offsetType = null;
		
		    if (_HistogramTypeBlock.Visibility == Visibility.Visible)
		    {
		        if (_OverlaidType.IsChecked == true)
		        {
		            offsetType = Model.OverlayHistogramType.Overlaid;
		        }
		        else if (_OffsetType.IsChecked == true)
		        {
		            offsetType = Model.OverlayHistogramType.Offset;
		        }
		        else if (_StaggerType.IsChecked == true)
		        {
		            offsetType = Model.OverlayHistogramType.Stagger;
		        }
		        else if (_HalfOffsetType.IsChecked == true)
		        {
		            offsetType = Model.OverlayHistogramType.HalfOffset;
		        }
		    }
		
		    _CurrentState.Host.Model.Execute(new SetOverlayHistogramTypeAction(
		        _CurrentState.SheetItemSelection,
		        offsetType));
		}
		
		/// <summary>
		/// Occurs when the user changes the X axis lable settings.
		/// </summary>
		private void XAxisLabelChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
		{
		    // Both boxes are sent together, so changing X also resends the current Y value.
		    if (_CurrentState == null || _Updating)
		    {
		        return;
		    }
		
		    _CurrentState.Host.Model.Execute(new SetAxisDisplayPropertiesAction(
		        _CurrentState.SheetItemSelection,
		        _XAxisCustomBox.Value,
		        _YAxisCustomBox.Value));
		}
		
		/// <summary>
		/// Occurs when the user changes the Y axis lable settings.
		/// </summary>
		private void YAxisLabelChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
		{
		    // Mirrors the X handler and sends both current values in one action.
		    if (_CurrentState == null || _Updating)
		    {
		        return;
		    }
		
		    _CurrentState.Host.Model.Execute(new SetAxisDisplayPropertiesAction(
		        _CurrentState.SheetItemSelection,
		        _XAxisCustomBox.Value,
		        _YAxisCustomBox.Value));
		}
		
		/// <summary>
		/// Occurs when the plot resoulution is changed.
		/// </summary>
		private void PlotResolutionChanged(object sender, PlotResolutionChangedEventArgs e)
		{
		    // The new resolution comes from the event arguments rather than from reading the
		    // slider back.
		    if (_CurrentState == null || _Updating)
		    {
		        return;
		    }
		
		    _CurrentState.Host.Model.Execute(new SetPlotResolutionAction(
		        _CurrentState.SheetItemSelection,
		        e.NewResolution));
		}
		
		/// <summary>
		/// Merged title flags for the selection as nullable values, while AnyLayers is a plain bool
		/// that is false when there are no layers.
		/// </summary>
		private class OverlayOptions
		{
		    public bool? ShowDataSet { get; set; }
		    public bool? ShowInputGate { get; set; }
		    public bool? ShowName { get; set; }
		    public bool? ShowScale { get; set; }
		    public bool? ShowDescription { get; set; }
		    public bool? UseCustomTitle { get; set; }
		    public bool AnyLayers { get; set; }
		}
	}
}
