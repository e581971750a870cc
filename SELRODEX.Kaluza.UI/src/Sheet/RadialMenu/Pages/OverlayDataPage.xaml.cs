/*
 * Drives the overlay page of a sheet's radial menu. Update receives the current selection and
 * shows the histogram-only controls when every selected overlay is a histogram. When exactly one
 * overlay is selected, it mirrors that overlay's layers into a list box. The layers picked there
 * are merged into one set of axis values, which fill the parameter combo boxes, scale radio
 * buttons, decades, negative range and display range boxes for X and, unless the overlay is a
 * histogram, for Y. Edits to those controls become actions executed on the host model for the
 * selected layers, with display units converted to world values according to the protocol's scale
 * mode. The _Updating flag is raised while the page writes controls itself, so handlers that would
 * execute actions return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Globalization;

using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for OverlayDataPage.xaml
    /// </summary>
    public partial class OverlayDataPage : BaseDataRadialPage
    {
        /// <summary>
        /// This bool is set in methods which are updating the content of the radial
        /// menu so we can ignore events caused by the updates rather than from the
        /// user.
        /// </summary>
        private bool _Updating;
        /// <summary>
        /// Raised only while AddButtonClick executes its add-layer action. If Update runs inside
        /// that call, UpdateLayerCollection selects the first layer instead of restoring the
        /// previous selection and skips its stale-selection cleanup.
        /// </summary>
        private bool UpdateSelectionToNewLayer;

        /// <summary>
        /// The wrapped collection of layers for the current overlay selection
        /// </summary>
        public UpdateableCollection<OverlayLayer, LayerWrapper> LayerCollection
        {
            get
            {
                return _LayerCollection;
            }
        }

        /// <summary>
        /// Starts with no source; UpdateLayerCollection points it at the selected overlay's layer
        /// list. The first lambda pairs a source layer with an existing wrapper when wrapper.Layer
        /// == layer. The second builds a wrapper for a layer that has none, so the list box items
        /// stay tied to the model's layers.
        /// </summary>
        private UpdateableCollection<OverlayLayer, LayerWrapper> _LayerCollection =
            new UpdateableCollection<OverlayLayer, LayerWrapper>(null, (layer, wrapper) => layer == wrapper.Layer,
                layer => new LayerWrapper(layer));

        /// <summary>
        /// Maps each smoothing level value from settings to its display text and is the item source
        /// of the smooth level combo box. Dictionary.Add throws on a repeated key, so the five
        /// configured level values must all differ, or construction fails.
        /// </summary>
        private Dictionary<int, string> _SmoothLevelDict = new Dictionary<int, string>();

        public OverlayDataPage()
        {
            InitializeComponent();

            // Items in the parameter combo boxes are Pair<string, string> values built in
            // PushLayerTransformValues and PushLayerTransformValuesY. First is the description
            // shown to the user and Second is the measurement name, which SelectedValue hands back
            // to XParameterChanged and YParameterChanged.
            _XParameterComboBox.DisplayMemberPath = "First";
            _XParameterComboBox.SelectedValuePath = "Second";
            _YParameterComboBox.DisplayMemberPath = "First";
            _YParameterComboBox.SelectedValuePath = "Second";

            _SmoothLevelDict.Add(Settings.Default.Smooth_Data_Level_1_Value, Settings.Default.Display_Smooth_Data_Level_1);
            _SmoothLevelDict.Add(Settings.Default.Smooth_Data_Level_2_Value, Settings.Default.Display_Smooth_Data_Level_2);
            _SmoothLevelDict.Add(Settings.Default.Smooth_Data_Level_3_Value, Settings.Default.Display_Smooth_Data_Level_3);
            _SmoothLevelDict.Add(Settings.Default.Smooth_Data_Level_4_Value, Settings.Default.Display_Smooth_Data_Level_4);
            _SmoothLevelDict.Add(Settings.Default.Smooth_Data_Level_5_Value, Settings.Default.Display_Smooth_Data_Level_5);
            // SelectedIndex 0 picks the first level added, until UpdateFromSelectedLayers writes
            // the level of the first selected layer.
            _SmoothLevelComboBox.ItemsSource = _SmoothLevelDict;
            _SmoothLevelComboBox.SelectedIndex = 0;

            // Registered on the page, this handler sees every button Click that bubbles up from
            // the page's children. Bubbling reaches the page after the buttons themselves, so each
            // button's own Click handler has already run before the event is marked handled.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));
        }

        /// <summary>
        /// Handle button clicked events by setting the event Handled
        /// to prevent the drag from the main page from starting when clicking
        /// on the buttons.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Entry point for each selection change. It stores the state, sets histogram visibility,
        /// rebuilds the layer list for a single overlay and then refreshes every control from the
        /// selected layers. The order matters because the layer refresh reads the list box
        /// selection that UpdateLayerCollection has just restored.
        /// </summary>
        public override void Update(SelectionState state)
        {
            // The state is stored before the null check so every handler that tests currentState
            // also sees a cleared selection.
            this.currentState = state;

            // The bin scale block is updated with the state, null included, before anything else,
            // so it never keeps a previous selection.
            _BinScaleBlock.Update(state);

            if (this.currentState == null)
            {
                // With nothing selected only the input data configuration is cleared. The other
                // controls keep their last contents, and the handlers stay inert because
                // currentState is null.
                InputDataConfiguration.Update(null);
                return;
            }

            // Histogram controls are shown only when every selected overlay reports Histogram. An
            // empty or mixed selection yields Unknown and hides them.
            OverlayGraphicType overlayGraphicType = OverlaySheetItemTypeSelection(this.currentState);
            if (overlayGraphicType != OverlayGraphicType.Histogram)
            {
                wrapHistogramConfig.Visibility = Visibility.Collapsed;
                _BinScaleBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                wrapHistogramConfig.Visibility = Visibility.Visible;
                _BinScaleBlock.Visibility = Visibility.Visible;
            }

            #region Layer selection
            // Layer editing needs a single overlay. With zero or several sheet items the options
            // panel is collapsed, and the layer list and its selection are left as they were.
            if (state.SheetItems.Count != 1)
            {
                _OverlayOptions.Visibility = Visibility.Collapsed;
                return;
            }

            _OverlayOptions.Visibility = Visibility.Visible;
            // The cast assumes the selected sheet item is an OverlaySheetItem, as
            // OverlaySheetItemTypeSelection also does for every item.
            OverlaySheetItem overlay = (OverlaySheetItem)state.SheetItems[0].Item;
            try {
                // Raising _Updating around the resync keeps the list box selection changes it
                // causes from reaching LayerListBoxSelectionChanged. The finally clears the flag
                // even if the update throws.
                _Updating = true;
                UpdateLayerCollection(overlay);
            } finally {
                _Updating = false;
            }

            // Called directly because the selection handler was suppressed during the resync, so
            // the parameter block reflects the selection as it now stands.
            UpdateFromSelectedLayers();
            #endregion
        }

        /// <summary>
        /// Get the graphic type shared by all the selected overlays
        /// </summary>
        /// <param name="state">The current selection</param>
        /// <returns>The common graphic type, or Unknown if there is none</returns>
        private static OverlayGraphicType OverlaySheetItemTypeSelection(SelectionState state)
        {
            // Example: Histogram and Histogram yield Histogram, Histogram followed by any other
            // type yields Unknown, and an empty selection yields Unknown.
            if (state.SheetItems.Count == 0)
            {
                return OverlayGraphicType.Unknown;
            }

            OverlaySheetItem firstOverlay = (OverlaySheetItem)state.SheetItems[0].Item;
            OverlayGraphicType graphicType = firstOverlay.OverlayGraphicType;
            // Starts at index 1 because the first item supplies the value compared against, and
            // the first mismatch ends the scan.
            for (int i = 1; i < state.SheetItems.Count; i++)
            {
                OverlaySheetItem overlay = (OverlaySheetItem)state.SheetItems[i].Item;
                if (graphicType != overlay.OverlayGraphicType)
                {
                    return OverlayGraphicType.Unknown;
                }
            }
            return graphicType;
        }

        #region Layer Selection
        /// <summary>
        /// Update the LayerCollection wrapped layer collection to
        /// reflect the contents of the selected overlay
        /// </summary>
        /// <param name="overlay"></param>
        private void UpdateLayerCollection(OverlaySheetItem overlay)
        {
            // The index is read before the source changes, so a selection that disappears can be
            // replaced by the layer now at the same position.
            int selectedIndex = _LayerListBox.SelectedIndex;
            // A different overlay replaces the source. The same overlay only refreshes, which
            // keeps existing wrappers and so keeps selected items that still match a layer.
            if (_LayerCollection.SourceCollection != overlay.OverlayLayers) {
                _LayerCollection.SourceCollection = overlay.OverlayLayers;
            } else {
                _LayerCollection.Update();
            }

            // Adding is disabled once the overlay holds OverlayLayerCollection.MaximumLayerCount
            // layers, and re-enabled as soon as the count drops below it.
            _AddButton.IsEnabled = _LayerCollection.Count < OverlayLayerCollection.MaximumLayerCount;
            // After an add made through AddButtonClick the first layer is selected and the rest is
            // skipped, because setting SelectedIndex replaces the whole selection anyway. An empty
            // collection falls through to the normal cleanup.
            if (UpdateSelectionToNewLayer && _LayerCollection.Count > 0)
            {
                _LayerListBox.SelectedIndex = 0;
                return;
            }

            // Remove selected layers if they are not in the collection
            foreach (LayerWrapper lw in _LayerListBox.SelectedItems.Cast<LayerWrapper>().ToList())
            {
                // The loop walks a copy made with ToList, because removing from SelectedItems
                // while enumerating it directly would invalidate the enumerator. Wrappers no
                // longer in the collection belong to deleted layers.
                if (!_LayerCollection.Contains(lw))
                {
                    _LayerListBox.SelectedItems.Remove(lw);
                }
            }

            // Set selection to the selection in the index before the update if nothing is selected
            if (_LayerCollection.Count != 0 && _LayerListBox.SelectedItems.Count == 0)
            {
                // Example: with index 3 selected before the update and two layers left, Min(3, 1)
                // picks index 1. With no prior selection, index -1, Max(0, -1) picks index 0. The
                // assignment raises SelectionChanged, which the caller has suppressed through
                // _Updating.
                _LayerListBox.SelectedItem = _LayerCollection[Math.Max(0, Math.Min(selectedIndex, _LayerCollection.Count - 1))];
            }
        }

        /// <summary>
        /// Add a new layer to the current overlay
        /// </summary>
        /// <param name="sender">Button launching this method</param>
        /// <param name="e">The routed event arguments</param>
        private void AddButtonClick(object sender, RoutedEventArgs e)
        {
            // Ignored without a selection, while the page is writing controls, or when the layer
            // panel is hidden because more or fewer than one overlay is selected.
            if (this.currentState == null || _Updating || _OverlayOptions.Visibility != Visibility.Visible)
            {
                return;
            }

            try
            {
                // The flag is true only for the duration of Execute, so it can only affect an
                // Update call made during that call. The finally resets it even if the action
                // throws.
                UpdateSelectionToNewLayer = true;
                // The action targets the current sheet item selection rather than a layer
                // selection, and its three trailing arguments are passed as null.
                this.currentState.Host.Model.Execute(new AddOverlayLayerAction(this.currentState.SheetItemSelection, null, null, null));
            }
            finally
            {
                UpdateSelectionToNewLayer = false;
            }
        }

        /// <summary>
        /// Selected layers have been changed so update the radial menu to reflect this
        /// </summary>
        /// <param name="sender">The list box that raised the event</param>
        /// <param name="e">The routed event arguments</param>
        private void LayerListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes made by the page itself while _Updating is set are ignored. Update
            // then calls UpdateFromSelectedLayers once, after the resync.
            if (this.currentState == null || _Updating)
            {
                return;
            }

            UpdateFromSelectedLayers();
        }

        /// <summary>
        /// Rebuilds the layer parameter block from the layers selected in the list box. An empty
        /// selection hides the block, shows one of two messages and disables remove and move.
        /// Otherwise the first layer seeds merged values that every further layer is merged into,
        /// and the result is written into the controls while _Updating keeps the change handlers
        /// quiet.
        /// </summary>
        private void UpdateFromSelectedLayers()
        {
            List<LayerWrapper> selectedLayers = _LayerListBox.SelectedItems.Cast<LayerWrapper>().ToList();
            if (selectedLayers.Count == 0)
            {
                _LayerParameterBlock.Visibility = Visibility.Collapsed;
                // The message tells an overlay with no layers apart from one whose layers are
                // simply unselected.
                if (LayerCollection.Count == 0)
                {
                    _SelectionErrorMessage.Text = Properties.Resources.Sheet_OverlayRadialNoHistogramError;
                }
                else
                {
                    _SelectionErrorMessage.Text = Properties.Resources.Sheet_OverlayRadialNoSelectionError;
                }
                _SelectionErrorMessage.Visibility = Visibility.Visible;
                _RemoveButton.IsEnabled = false;
                _UpButton.IsEnabled = false;
                _DownButton.IsEnabled = false;
                return;
            }

            _RemoveButton.IsEnabled = true;
            _UpButton.IsEnabled = true;
            _DownButton.IsEnabled = true;
            _SelectionErrorMessage.Visibility = Visibility.Collapsed;
            _LayerParameterBlock.Visibility = Visibility.Visible;

            HashSet<DataSetRef> affectedDataSets = new HashSet<DataSetRef>();
            // These nullable values go straight to the check boxes, where a null IsChecked shows
            // the indeterminate state.
            bool? mergedSmoothData = selectedLayers[0].Layer.SmoothData;
            bool? mergedHideHighLowChannels = selectedLayers[0].Layer.ClipHighLowChannels;
            bool? mergedIsVisible = selectedLayers[0].Layer.IsVisible;
            // The smooth level is taken from the first selected layer only and is not merged with
            // the others.
            int mergedSmoothLevel = selectedLayers[0].Layer.SmoothLevel;

            AxisInfo mergedX = new AxisInfo(selectedLayers[0].Layer.Measurement, selectedLayers[0].Layer.Scale);
            // Y stays null when the first selected layer is a histogram. PushLayerTransformValuesY
            // is then skipped, and DefaultForHistogram hides the Y controls.
            AxisInfo mergedY = null;
            if (selectedLayers[0].Layer.OverlayGraphicType != OverlayGraphicType.Histogram)
            {
                mergedY = new AxisInfo(selectedLayers[0].Layer.MeasurementY, selectedLayers[0].Layer.ScaleY);
            }

            // The set holds each distinct data set behind the selection once, and it decides which
            // measurements the parameter combo boxes offer.
            affectedDataSets.Add(selectedLayers[0].Layer.DataSetRef);
            
            for (int i = 1; i < selectedLayers.Count; i++)
            {
                mergedSmoothData = RadialMenuUtilities.MergeValues<bool>(mergedSmoothData, selectedLayers[i].Layer.SmoothData);
                mergedIsVisible = RadialMenuUtilities.MergeValues<bool>(mergedIsVisible, selectedLayers[i].Layer.IsVisible);
                mergedHideHighLowChannels = RadialMenuUtilities.MergeValues<bool>(mergedHideHighLowChannels, selectedLayers[i].Layer.ClipHighLowChannels); 

                mergedX.MergeValues(new AxisInfo(selectedLayers[i].Layer.Measurement, selectedLayers[i].Layer.Scale));
                // A later histogram layer contributes nothing to Y. If the first layer was a
                // histogram, no Y value is merged at all.
                if (mergedY != null && selectedLayers[i].Layer.OverlayGraphicType != OverlayGraphicType.Histogram)
                {
                    mergedY.MergeValues(new AxisInfo(selectedLayers[i].Layer.MeasurementY, selectedLayers[i].Layer.ScaleY));
                }
                affectedDataSets.Add(selectedLayers[i].Layer.DataSetRef);  
            }

            try
            {
                // Everything below writes controls whose change handlers would otherwise execute
                // model actions, so the flag is held until the finally runs.
                _Updating = true;

                // The input data configuration receives the state together with a selection of the
                // chosen layers.
                InputDataConfiguration.Update(this.currentState, CreateLayerSelection());

                _HistogramClipChannels.IsChecked = mergedHideHighLowChannels;
                _HistogramSmoothing.IsChecked = mergedSmoothData;
                _HistogramVisibleCheckBox.IsChecked = mergedIsVisible;
                _SmoothLevelComboBox.SelectedValue = mergedSmoothLevel;

                // X is pushed before the multi-layer checks so that
                // XTransformationMultilayerSelected, run last, has the final say on the auto
                // button and the transform block visibility.
                PushLayerTransformValues(mergedX, affectedDataSets);
                if (mergedY != null)
                {
                    PushLayerTransformValuesY(mergedY, affectedDataSets);

                    // For a single layer the time checks are skipped. With several layers, mixed
                    // time measurements override what PushLayerTransformValuesY set.
                    if (selectedLayers.Count > 1)
                    {
                        YTransformationMultilayerSelected(selectedLayers, mergedY);
                    }
                }
                else
                {
                    DefaultForHistogram(mergedX);
                }

                if (selectedLayers.Count > 1)
                {
                    XTransformationMultilayerSelected(selectedLayers, mergedX);
                }
            }
            finally
            {
                _Updating = false;
            }
        }

        /// <summary>
        /// The x start value is changed to the content of the button clicked
        /// </summary>
        /// <param name="sender">The start value button (ButtonX)</param>
        /// <param name="e">The event data</param>
        private void SetXStartPoint(object sender, RoutedEventArgs e)
        {
            // The sender must be a Button. Its content is parsed with the current culture, so it
            // must be a number written in that culture.
            Button button = sender as Button;
            _XDisplayOriginControl.Value = Double.Parse(button.Content.ToString());
        }

        /// <summary>
        /// The x max value is changed to the content of the button clicked
        /// </summary>
        /// <param name="sender">The max value button (ButtonX)</param>
        /// <param name="e">The event data</param>
        private void SetXEndPoint(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Same parsing as SetXStartPoint, applied to the X display maximum box.
            _XDisplayMaxControl.Value = Double.Parse(button.Content.ToString());
        }

        /// <summary>
        /// The y start value is changed to the content of the button clicked
        /// </summary>
        /// <param name="sender">The start value button (ButtonX)</param>
        /// <param name="e">The event data</param>
        private void SetYStartPoint(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Same parsing as SetXStartPoint, applied to the Y display origin box.
            _YDisplayOriginControl.Value = Double.Parse(button.Content.ToString());
        }

        /// <summary>
        /// The y max value is changed to the content of the button clicked
        /// </summary>
        /// <param name="sender">The max value button (ButtonX)</param>
        /// <param name="e">The event data</param>
        private void SetYEndPoint(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Same parsing as SetXStartPoint, applied to the Y display maximum box.
            _YDisplayMaxControl.Value = Double.Parse(button.Content.ToString());
        }

        /// <summary>
        /// For multiple layer select it needs to check the status for the x axis
        /// </summary>
        /// <param name="layers"></param>
        private void XTransformationMultilayerSelected(List<LayerWrapper> layers, AxisInfo info)
        {
            // The auto range button is blocked when a time measurement is present but the layers
            // do not all share one measurement. Example: one layer on a time measurement and
            // another on a different measurement give hasTime true and isSameTimeScaleBar false.
            var hasTime = HasTimeMeasurement(layers);
            var isSameTimeScaleBar = IsAllTheSameMeasurement(layers);

            #region For multiple select setting
            if (hasTime && !isSameTimeScaleBar)
            {
                EnableXAxisOptionBlock(false);
                // A null merged measurement means the layers disagree, so the transform and scale
                // blocks are hidden while keeping their layout space. Otherwise they are shown.
                if (info.Measurement == null)
                {
                    _XTransformOptionsBlock.Visibility = Visibility.Hidden;
                    _XParameterScaleBlock.Visibility = Visibility.Hidden;
                }
                else
                {
                    _XTransformOptionsBlock.Visibility = Visibility.Visible;
                    _XParameterScaleBlock.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Outside that case the auto button is re-enabled only when all layers share a
                // measurement; otherwise the state set during the push stays.
                if (info.Measurement != null)
                {
                    EnableXAxisOptionBlock(true);
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns true as soon as any selected layer's X measurement, or its Y measurement when
        /// isXAxis is false, is of type Time. Null measurements are skipped, and an empty list
        /// returns false.
        /// </summary>
        private static bool HasTimeMeasurement(List<LayerWrapper> layers, bool isXAxis = true)
        {
            for (int i = 0; i < layers.Count; i++)
            {
                var measurement = isXAxis ? layers[i].Layer.Measurement : layers[i].Layer.MeasurementY;
                if (measurement != null && measurement.MeasurementType == SignalMeasurement.Time)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares every layer's measurement with the first through Equals. Example: two layers
        /// with equal measurements give true, while a null measurement on any layer, the first
        /// included, gives false. The list must hold at least one layer.
        /// </summary>
        private static bool IsAllTheSameMeasurement(List<LayerWrapper> layers, bool isXAxis = true)
        {
            Measurement first = isXAxis ? layers[0].Layer.Measurement : layers[0].Layer.MeasurementY;
            if (first == null)
            {
                return false;
            }
            for (int i = 1; i < layers.Count; i++)
            {
                Measurement other = isXAxis ? layers[i].Layer.Measurement : layers[i].Layer.MeasurementY;
                if (other == null)
                {
                    return false;
                }
                if (!first.Equals(other))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For multiple layer select it needs to check the status for the y axis
        /// </summary>
        /// <param name="layers"></param>
        private void YTransformationMultilayerSelected(List<LayerWrapper> layers, AxisInfo info)
        {
            var hasTime = HasTimeMeasurement(layers, false);
            var isSameTimeScaleBar = IsAllTheSameMeasurement(layers, false);

            #region For multiple select setting
            if (hasTime && !isSameTimeScaleBar)
            {
                EnableYAxisOptionBlock(false);
                if (info.Measurement == null)
                {
                    _YTransformOptionsBlock.Visibility = Visibility.Hidden;
                    _YParameterScaleBlock.Visibility = Visibility.Hidden;
                }
                else
                {
                    _YTransformOptionsBlock.Visibility = Visibility.Visible;
                    _YParameterScaleBlock.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (info.Measurement != null)
                {
                    EnableYAxisOptionBlock(true);
                }
            }
            #endregion
        }

        #region For histogram page default setting

        /// <summary>
        /// Shows the histogram configuration and bin scale block, and collapses the Y parameter,
        /// scale and transform blocks, because a histogram uses only the X axis.
        /// </summary>
        private void DefaultForHistogram(AxisInfo info)
        {
            wrapHistogramConfig.Visibility = Visibility.Visible;
            _BinScaleBlock.Visibility = Visibility.Visible;
            grd_YParameter.Visibility = Visibility.Collapsed;
            _YParameterScaleBlock.Visibility = Visibility.Collapsed;
            _YTransformOptionsBlock.Visibility = Visibility.Collapsed;
        }
        #endregion

        private void EnableXAxisOptionBlock(bool bEnabled)
        {
            string sError = string.Empty;
            var isGateValid = IsGateValid(out sError);
            // The auto button is enabled only when the caller allows it and the overlay's input
            // gate is valid. The tooltip always shows the text IsGateValid gave back.
            _XDisplayAutoControl.IsEnabled = bEnabled && isGateValid;
            _XDisplayAutoControl.ToolTip = sError;
        }

        private void EnableYAxisOptionBlock(bool bEnabled)
        {
            string sError = string.Empty;
            var isGateValid = IsGateValid(out sError);
            // Same rule as EnableXAxisOptionBlock, applied to the Y auto button.
            _YDisplayAutoControl.IsEnabled = bEnabled && isGateValid;
            _YDisplayAutoControl.ToolTip = sError;
        }
        /// <summary>
        /// The Layer Parameter block needs to be updated with the list of
        /// parameter names, the scale buttons, and the display range boxs.
        /// </summary>
        /// <param name="info">The axis settings of the selected layers; Or null if the selction is a empty listbox</param>
        /// <param name="affectedDataSets">The datasets affected by the layer selection changing</param>
        private void PushLayerTransformValues(AxisInfo info, HashSet<DataSetRef> affectedDataSets)
        {
            // Assume we will not call this method with null as parameter
            UpdateAxisControlPrompt((int)BivariateAxis.X, true, 0, 0);

            // The prompts are reset first so that any early return below leaves no prompt from the
            // previous selection. The combo box is refilled on every push under _Updating, so
            // clearing it does not execute a parameter change.
            _XParameterComboBox.Items.Clear();
            // Figure out which measurements are in all the datasets for the layers selected
            foreach (string measurement in this.currentState.Host.WorklistEntry.Protocol.GetAllMeasurementNames())
            {
                // A measurement name from the worklist protocol is offered when any affected data
                // set holds a valid measurement for it, and its description comes from the first
                // such data set. Example: with data sets A and B where only B has a valid entry
                // for a name, the name is listed using B's measurement.
                DataSetRef dataSetRef = affectedDataSets.FirstOrDefault(dataSet => dataSet.Protocol.Measurements[measurement] != null && dataSet.Protocol.Measurements[measurement].IsValid);
                if (dataSetRef != null)
                {
                    _XParameterComboBox.Items.Add(new Pair<string, string>(
                        AxisParameterSelectionMenu.GenerateParameterDescription(new AxisSettings(dataSetRef.Protocol.Measurements[measurement], Scale.Unknown)), measurement));
                }
            }

            // When a selected layer lacks a valid X parameter, the combo box is cleared, the auto
            // button is disabled and the transform options are hidden.
            if (!HandleMultipleSelectForAuto(info, _XParameterComboBox, EnableXAxisOptionBlock))
            {
                ShowParameterScaleTransformBlockFor2DOverlay(false);
                return;
            }

            // Set the control blocks to scatter mode
            OverlaySheetItem overlay = (OverlaySheetItem)this.currentState.SheetItems[0].Item;
            // Time and index-sorted measurements use the simple whole-number range boxes and skip
            // the scale, decades and clamp logic below.
            if (info.IsTime)
            {
                PushLayerTransformValuesTime(info);
                return;
            }
            else if (info.IsIndexSorting)
            {
                PushLayerTransformValuesIndexSorting(info);
                return;
            }
            var selectScale = GetSelectScale(isX: true);
            var multiSelectStatus = IsOptionBlockAvailable(info: info, isXAxis: true);
            // The transform options are shown only when no selected layer has an invalid parameter
            // and all layers share one scale. GetSelectScale returns Scale.Unknown for mixed
            // scales, which hides the block.
            if (multiSelectStatus != MultiSelectStatus.ExistInvalid && Scale.Unknown != selectScale)
            {
                // Example: two layers on Log with valid measurements show the block, while Log
                // plus Linear hides it even though both parameters are valid.
                ShowParameterScaleTransformBlockFor2DOverlay(true);
            }
            else
            {
                ShowParameterScaleTransformBlockFor2DOverlay(false);
            }
            
            // The origin and max boxes are filled through SetRangeTextBlockValue, which also
            // receives the log radio button. If CheckInputValueValid then rejects the pair,
            // decades, negative range, limits and prompts keep their previous values.
            SetRangeTextBlockValue(info.DisplayOrigin, _XParameterLog, _XDisplayOriginControl);
            SetRangeTextBlockValue(info.DisplayMax, _XParameterLog, _XDisplayMaxControl);

            if (!CheckInputValueValid(_XDisplayOriginControl, _XDisplayMaxControl, _XParameterLog))
            {
                return;
            }

            if (info.Decades != null)
            {
                // Decades fall back to Constants.DefaultLogDecade when the merged value is null.
                _XDecadesControl.Value = info.Decades;
            }
            else
            {
                _XDecadesControl.Value = Constants.DefaultLogDecade;
            }

            if (info.Width != null)
            {
                // The negative range box shows the width times 100, so a width of 0.5 shows as 50,
                // and XTransformOptionsValueChanged divides by 100 on the way back. A null width
                // shows 1.
                _XNegativeRangeControl.Value = info.Width.Value * 100;
            }
            else
            {
                _XNegativeRangeControl.Value = 1;
            }

            // Provide user friendly text prompt for axis display value range
            double dMin = 0;
            double dMax = 0;
            double dRecomendedMax = 0;
            // GetValidClampValue reads the decades and negative range boxes and the first selected
            // layer's measurement, so those boxes must be set before this call.
            List<LayerWrapper> selectedLayers = _LayerListBox.SelectedItems.Cast<LayerWrapper>().ToList();
            GetValidClampValue(info, overlay.Protocol.CurrentMode, selectedLayers[0].Layer.Measurement, _XNegativeRangeControl, _XDecadesControl,
                                                   ref dMin, ref dMax, ref dRecomendedMax);
            // Limits and prompts are applied only when all layers share a measurement. A mixed
            // selection keeps the previous limits and the reset prompt. The max limit is rounded
            // up, for example 1023.2 becomes 1024.
            if (multiSelectStatus == MultiSelectStatus.AllSame)
            {
                _XDisplayOriginControl.Minimum = dMin;
                _XDisplayMaxControl.Maximum = Math.Ceiling(dMax);
                UpdateAxisControlPrompt((int)BivariateAxis.X, false, dMin, dRecomendedMax);
            }
        }

        private void PushLayerTransformValuesIndexSorting(AxisInfo info)
        {
            // Assume we will not call this method with null as parameter
            UpdateAxisControlPrompt((int)BivariateAxis.X, true, 0, 0);

            // set to simple transform options for index sorting measurement
            XSimpleTransformOptionUi();

            // Index-sorted values are shown rounded to whole numbers, for example 12.6 as 13. The
            // max box can go neither below the rounded origin nor above the rounded measurement
            // range of the first selected layer.
            _XDisplayOriginControl.Value = Math.Round(info.DisplayOrigin.Value);
            _XDisplayMaxControl.Value = Math.Round(info.DisplayMax.Value);

            List<LayerWrapper> selectedLayers = _LayerListBox.SelectedItems.Cast<LayerWrapper>().ToList();
            Measurement mRef = selectedLayers[0].Layer.Measurement;
            _XDisplayOriginControl.Minimum = 0;
            _XDisplayMaxControl.Minimum = Math.Round(info.DisplayOrigin.Value);
            _XDisplayMaxControl.Maximum = Math.Round(mRef.Range);
        }


        /// <summary>
        /// Set the parameter combo box and the auto button for the multiple selection status
        /// </summary>
        /// <param name="info">Axis information</param>
        /// <param name="parameterComboBox">The parameter combo box of the axis</param>
        /// <param name="actionFunction">Enables or disables the option block of the axis</param>
        /// <param name="isXAxis">It's x axis or not</param>
        /// <returns>False if a selected layer has an invalid parameter</returns>
        private bool HandleMultipleSelectForAuto(AxisInfo info, ComboBox parameterComboBox, Action<bool> actionFunction, bool isXAxis = true)
        {
            // Maps the multi-selection status onto the combo box and option block. AllSame selects
            // the shared measurement and enables the block; Valid clears the combo box but enables
            // the block; ExistInvalid clears it, disables the block and makes the method return
            // false.
            bool selectionStatus = true;
            MultiSelectStatus statusForMulitpleSelect = IsOptionBlockAvailable(info, isXAxis: isXAxis);
            switch (statusForMulitpleSelect)
            {
                case MultiSelectStatus.AllSame:
                    parameterComboBox.SelectedValue = info.Measurement;
                    actionFunction(true);
                    break;
                case MultiSelectStatus.ExistInvalid:
                    parameterComboBox.SelectedIndex = -1;
                    actionFunction(false);
                    selectionStatus = false;
                    break;
                case MultiSelectStatus.Valid:
                    parameterComboBox.SelectedIndex = -1;
                    actionFunction(true);
                    break;
            }
            return selectionStatus;
        }

        /// <summary>
        /// Check whether the gate is valid.
        /// </summary>
        /// <param name="sError">Error message</param>
        /// <returns>Gate exist or not</returns>
        private bool IsGateValid(out string sError)
        {
            // The gate is checked on the first selected sheet item only.
            bool bGateIsValid = RadialMenuUtilities.IsOverlayInputGateValid(this.currentState.SheetItems[0].Item, out sError);
            return bGateIsValid;
        }

        /// <summary>
        /// Get the valid lower limit and upper limit
        /// </summary>
        /// <param name="info"></param>
        /// <param name="mode"></param>
        /// <param name="measurement"></param>
        /// <param name="negativeRangeControl"></param>
        /// <param name="decadesControl"></param>
        /// <param name="dValidMin"></param>
        /// <param name="dValidMax"></param>
        /// <param name="dRecommendMax"></param>
        private static void GetValidClampValue(AxisInfo info, ScaleModeType mode, Measurement measurement, NumericUpDown negativeRangeControl, NumericUpDown decadesControl,
                                                        ref double dValidMin, ref double dValidMax, ref double dRecommendMax)
        {
            // Each mode fills the ref values differently. A mode not listed leaves all three as
            // the caller set them, and a null scale leaves dValidMin untouched in every listed
            // mode.
            switch (mode)
            {
                case ScaleModeType.Legacy:
                    {
                        if (info.Scale != null)
                        {
                            switch (info.Scale.GetValueOrDefault())
                            {
                                case Scale.Linear:
                                    {
                                        dValidMin = 0;
                                    }
                                    break;
                                case Scale.Log:
                                    {
                                        // For Log in this mode, the lowest world value the decades
                                        // allow, Range divided by 10 to the power of decades, is
                                        // converted to legacy units. Example: a range of 1000 with
                                        // 3 decades gives 1 before conversion.
                                        dValidMin = measurement.Range / Math.Pow(10, decadesControl.Value.Value);
                                        dValidMin = measurement.WorldToLegacy(dValidMin);
                                    }
                                    break;
                                case Scale.Logicle:
                                    {
                                        // The Logicle minimum is the inverse transform of 0 over
                                        // Constants.MaximumLogicalValue, using the negative range
                                        // box divided by 100 as width and the decades box, rounded
                                        // to a whole number.
                                        dValidMin = Math.Round(KaluzaMath.InverseLogicle(0, Constants.MaximumLogicalValue, negativeRangeControl.Value.Value / 100,
                                                                                           decadesControl.Value.Value));
                                    }
                                    break;
                            }
                        }
                        dRecommendMax = Constants.MaximumLogicalValue;
                        // The upper limit scales Constants.MaximumParamenterValue by the ratio of
                        // Constants.MaximumLogicalValue to the measurement range and rounds up. It
                        // is set whatever the scale.
                        dValidMax = Math.Ceiling(Constants.MaximumParamenterValue * Constants.MaximumLogicalValue / measurement.Range);
                    }
                    break;
                case ScaleModeType.Astrios:
                    {
                        // A null measurement returns with the ref values unchanged.
                        if (measurement == null) return;
                        if (info.Scale != null)
                        {
                            switch (info.Scale.GetValueOrDefault())
                            {
                                case Scale.Linear:
                                    {
                                        dValidMin = 0;
                                        dRecommendMax = Constants.MaximumLogicalValue;
                                    }
                                    break;
                                case Scale.Log:
                                    // Example: with 4 decades the minimum is
                                    // Constants.MaximumAstriosValue divided by 10000.
                                    dValidMin = Constants.MaximumAstriosValue / Math.Pow(10, decadesControl.Value.Value);
                                    dRecommendMax = Constants.MaximumAstriosValue;
                                    break;
                                case Scale.Logicle:
                                    dValidMin = Math.Round(KaluzaMath.InverseLogicle(0, Constants.MaximumAstriosValue, negativeRangeControl.Value.Value / 100,
                                                                                    decadesControl.Value.Value));
                                    dRecommendMax = Constants.MaximumAstriosValue;
                                    break;
                            }
                        }
                        dValidMax = Constants.MaximumParamenterValue;
                    }
                    break;
                case ScaleModeType.FullRange:
                    {
                        Measurement mRef = measurement;
                        if (mRef == null) return;
                        if (info.Scale != null)
                        {
                            switch (info.Scale.GetValueOrDefault())
                            {
                                case Scale.Linear:
                                    {
                                        dValidMin = 0;
                                        dRecommendMax = Math.Ceiling(mRef.Range);
                                    }
                                    break;
                                case Scale.Log:
                                    {
                                        // Full range mode works in the measurement's own world
                                        // units. Example: a range of 1000 with 3 decades gives a
                                        // minimum of 1 and a recommended max of 1000, and a range
                                        // of 999.4 gives a recommended max of 1000 after the
                                        // ceiling.
                                        dValidMin = mRef.Range / Math.Pow(10, decadesControl.Value.Value);
                                        dRecommendMax = Math.Ceiling(mRef.Range);
                                    }
                                    break;
                                case Scale.Logicle:
                                    {
                                        dValidMin = Math.Round(KaluzaMath.InverseLogicle(0, mRef.Range, negativeRangeControl.Value.Value / 100,
                                                                                    decadesControl.Value.Value));
                                        dRecommendMax = Math.Ceiling(mRef.Range);
                                    }
                                    break;
                            }
                        }
                        // Outside legacy mode the hard upper limit is
                        // Constants.MaximumParamenterValue whatever the scale.
                        dValidMax = Constants.MaximumParamenterValue;
                    }
                    break;
            }
        }

        /// <summary>
        /// The order of checks matters: AllSame wins whenever the merged measurement is non-null,
        /// before the validity of any single layer is examined.
        /// </summary>
        private enum MultiSelectStatus
        {
            AllSame,
            ExistInvalid,
            Valid
        }

        /// <summary>
        /// Check the status for multiple select.
        /// AllSame -> all selected layers share the measurement
        /// ExistInvalid -> a selected layer has no valid measurement
        /// Valid -> otherwise
        /// </summary>
        /// <param name="info">axis information</param>
        private MultiSelectStatus IsOptionBlockAvailable(AxisInfo info, bool isXAxis)
        {
            if (info.Measurement != null)
            {
                return MultiSelectStatus.AllSame;
            }
            // Reached only when the merged measurement is null, that is, when the layers name
            // different measurements or none at all.
            bool hasNotValidParameter = HasNotValidParameter(isXAxis);
            if (hasNotValidParameter)
            {
                return MultiSelectStatus.ExistInvalid;
            }
            return MultiSelectStatus.Valid;
        }

        /// <summary>
        /// Returns true when any selected layer has a null X or Y measurement or one whose IsValid
        /// is false. An empty selection returns false.
        /// </summary>
        private bool HasNotValidParameter(bool isXAxis)
        {
            List<LayerWrapper> selectedLayers = _LayerListBox.SelectedItems.Cast<LayerWrapper>().ToList();

            foreach (LayerWrapper layer in selectedLayers)
            {
                Measurement measurement = isXAxis ? layer.Layer.Measurement : layer.Layer.MeasurementY;
                if (measurement == null) return true;
                if (!measurement.IsValid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Update the content of the button prompt
        /// </summary>
        /// <param name="iAxis"> iValue = 0, Xaxis; 1, Yaxis </param>
        /// <param name="bReset">Whether to reset the prompt. If true, input a empty string to the button prompt </param>
        /// <param name="dMin">Minimum value</param>
        /// <param name="dMax">Maximum value</param>
        private void UpdateAxisControlPrompt(int iAxis, bool bReset, double dMin, double dMax)
        {
            // Only the X and Y values of BivariateAxis are handled; any other iAxis changes
            // nothing. In both modes the two labels get the same resource texts, so only the
            // prompts differ.
            if (iAxis == (int)BivariateAxis.X)
            {
                if (bReset)
                {
                    _XMinLabelStart.Text = Properties.Resources.Sheet_DisplayOriginLabel;
                    _XDisplayOriginControlPrompt.Visibility = Visibility.Collapsed;
                    _XDisplayOriginControlPrompt.Content = string.Empty;

                    _XMaxLabelStart.Text = Properties.Resources.Sheet_DisplayRangeLabel;
                    _XDisplayMaxControlPrompt.Visibility = Visibility.Collapsed;
                    _XDisplayMaxControlPrompt.Content = string.Empty;
                }
                else
                {
                    String sMinText;
                    String sMaxText;
                    // The prompt format follows whether the axis's log radio button is checked.
                    SetPromptDisplayFormat(dMin, dMax, out sMinText, out sMaxText, (bool)this._XParameterLog.IsChecked);
                    _XMinLabelStart.Text = Properties.Resources.Sheet_DisplayOriginLabel;
                    _XDisplayOriginControlPrompt.Visibility = Visibility.Visible;
                    _XDisplayOriginControlPrompt.Content = string.Format(CultureInfo.CurrentCulture, "{0}", sMinText);

                    _XMaxLabelStart.Text = Properties.Resources.Sheet_DisplayRangeLabel;
                    _XDisplayMaxControlPrompt.Visibility = Visibility.Visible;
                    _XDisplayMaxControlPrompt.Content = string.Format(CultureInfo.CurrentCulture, "{0}", sMaxText);
                }
            }
            else if (iAxis == (int)BivariateAxis.Y)
            {
                if (bReset)
                {
                    _YMinLabelStart.Text = Properties.Resources.Sheet_DisplayOriginLabel;
                    _YDisplayOriginControlPrompt.Visibility = Visibility.Collapsed;
                    _YDisplayOriginControlPrompt.Content = string.Empty;

                    _YMaxLabelStart.Text = Properties.Resources.Sheet_DisplayRangeLabel;
                    _YDisplayMaxControlPrompt.Visibility = Visibility.Collapsed;
                    _YDisplayMaxControlPrompt.Content = string.Empty;
                }
                else
                {
                    String sMinText;
                    String sMaxText;
                    SetPromptDisplayFormat(dMin, dMax, out sMinText, out sMaxText, (bool)this._YParameterLog.IsChecked);
                    _YMinLabelStart.Text = Properties.Resources.Sheet_DisplayOriginLabel;
                    _YDisplayOriginControlPrompt.Visibility = Visibility.Visible;
                    _YDisplayOriginControlPrompt.Content = string.Format(CultureInfo.CurrentCulture, "{0}", sMinText);

                    _YMaxLabelStart.Text = Properties.Resources.Sheet_DisplayRangeLabel;
                    _YDisplayMaxControlPrompt.Visibility = Visibility.Visible;
                    _YDisplayMaxControlPrompt.Content = string.Format(CultureInfo.CurrentCulture, "{0}", sMaxText);
                }
            }
        }

        /// <summary>
        /// Chooses the prompt text format. Only ScaleModeType.Legacy is treated specially; every
        /// other mode, and a null current state, uses the full range formats.
        /// </summary>
        private void SetPromptDisplayFormat(Double dMin, Double dMax, out String sMinText, out String sMaxText, bool isLog)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;

            // Initialize those values for release build error
            sMinText = String.Empty;
            sMaxText = String.Empty;

            // Sometimes it will have single-select and the _zu is set to null and throw null reference exception
            var mode = ScaleModeType.FullRange;
            if (this.currentState != null)
            {
                // The mode comes from the protocol of the first selected sheet item.
                SheetItem item = this.currentState.SheetItems[0].Item;
                if (item.Protocol.CurrentMode == ScaleModeType.Legacy)
                {
                    mode = ScaleModeType.Legacy;
                }
            }
            if (mode == ScaleModeType.Legacy)
            {
                if (isLog)
                {
                    // Legacy log values keep four decimals, for example 0.5 shows as 0.5000.
                    // Legacy linear values are whole numbers with culture grouping, for example
                    // 1500 shows as 1,500 in en-US.
                    sMinText = dMin.ToString("0.0000", culture);
                    sMaxText = dMax.ToString("0.0000", culture);
                }
                else
                {
                    sMinText = dMin.ToString("N0", culture);
                    sMaxText = dMax.ToString("N0", culture);
                }
            }
            else
            {
                if (isLog)
                {
                    // Log values below 1 keep four decimals so small minima stay readable, for
                    // example 0.01 shows as 0.0100. Values of 1 or more show as grouped whole
                    // numbers.
                    if (dMin < 1)
                    {
                        sMinText = dMin.ToString("N4", culture);
                    }
                    else
                    {
                        sMinText = dMin.ToString("N0", culture);
                    }
                    if (dMax < 1)
                    {
                        sMaxText = dMax.ToString("N4", culture);
                    }
                    else
                    {
                        sMaxText = dMax.ToString("N0", culture);
                    }
                }
                else
                {
                    sMinText = dMin.ToString("N0", culture);
                    sMaxText = dMax.ToString("N0", culture);
                }
            }
        }
        #endregion

        /// <summary>
        /// Update the y axis parameter names, scale buttons and display ranges
        /// from the merged axis values of the selected layers
        /// </summary>
        /// <param name="info">The merged y axis values for the selected layers</param>
        /// <param name="affectedDataSets">The datasets affected by the layer selection changing</param>
        private void PushLayerTransformValuesY(AxisInfo info, HashSet<DataSetRef> affectedDataSets)
        {
            // Assume we will not call this method with null as parameter
            UpdateAxisControlPrompt((int)BivariateAxis.Y, true, 0, 0);

            // Mirrors PushLayerTransformValues for Y: the prompts are reset, and a name is offered
            // whenever any affected data set holds a valid measurement for it.
            _YParameterComboBox.Items.Clear();
            // Figure out which measurements are in all the datasets for the layers selected
            foreach (string measurement in this.currentState.Host.WorklistEntry.Protocol.GetAllMeasurementNames())
            {
                DataSetRef dataSetRef = affectedDataSets.FirstOrDefault(dataSet => dataSet.Protocol.Measurements[measurement] != null && dataSet.Protocol.Measurements[measurement].IsValid);
                if (dataSetRef != null)
                {
                    _YParameterComboBox.Items.Add(new Pair<string, string>(
                        AxisParameterSelectionMenu.GenerateParameterDescription(new AxisSettings(dataSetRef.Protocol.Measurements[measurement], Scale.Unknown)), measurement));
                }
            }

            // An invalid Y parameter on any selected layer clears the Y combo box, disables the Y
            // auto button and hides the Y transform options.
            if (!HandleMultipleSelectForAuto(info, _YParameterComboBox, EnableYAxisOptionBlock, isXAxis: false))
            {
                ShowYParameterScaleTransformBlockFor2DOverlay(false);
                return;
            }

            // OverlayType is Histogram, initial setting for default
            // Set the control blocks to scatter mode
            OverlaySheetItem overlay = (OverlaySheetItem)this.currentState.SheetItems[0].Item;
            // The histogram check uses the overlay sheet item's graphic type, not the layer's. A
            // histogram overlay collapses the Y controls and stops here.
            if (overlay.OverlayGraphicType == OverlayGraphicType.Histogram)
            {
                DefaultForHistogram(info);
                return;
            }

            if (info.IsTime)
            {
                PushLayerTransformValuesTimeY(info);
                return;
            }
            else if (info.IsIndexSorting)
            {
                PushLayerTransformValuesIndexSortingY(info);
                return;
            }
            var selectScale = GetSelectScale(isX: false);
            var multiSelectStatus = IsOptionBlockAvailable(info, isXAxis: false);
            // The same rule as on X: options are shown only for valid parameters sharing one
            // scale.
            if (multiSelectStatus != MultiSelectStatus.ExistInvalid && Scale.Unknown != selectScale)
            {
                ShowYParameterScaleTransformBlockFor2DOverlay(true);
            }
            else
            {
                ShowYParameterScaleTransformBlockFor2DOverlay(false);
            }

            SetRangeTextBlockValue(info.DisplayOrigin, _YParameterLog, _YDisplayOriginControl);
            SetRangeTextBlockValue(info.DisplayMax, _YParameterLog, _YDisplayMaxControl);

            // A rejected origin and max pair leaves decades, negative range, limits and prompts
            // unchanged.
            if (!CheckInputValueValid(_YDisplayOriginControl, _YDisplayMaxControl, _YParameterLog))
            {
                return;
            }

            if (info.Decades != null)
            {
                _YDecadesControl.Value = info.Decades;
            }
            else
            {
                _YDecadesControl.Value = Constants.DefaultLogDecade;
            }

            if (info.Width != null)
            {
                // The same width-times-100 display as on X, with 1 for a null width.
                _YNegativeRangeControl.Value = info.Width.Value * 100;
            }
            else
            {
                _YNegativeRangeControl.Value = 1;
            }

            // reset validation range 
            double dMin = 0;
            double dMax = 0;
            double dRecomendedMax = 0;
            List<LayerWrapper> selectedLayers = _LayerListBox.SelectedItems.Cast<LayerWrapper>().ToList();
            // Clamp limits come from the first selected layer's Y measurement and the Y decades
            // and negative range boxes set just above.
            GetValidClampValue(info, overlay.Protocol.CurrentMode, selectedLayers[0].Layer.MeasurementY, _YNegativeRangeControl, _YDecadesControl,
                                                   ref dMin, ref dMax, ref dRecomendedMax);
            if (multiSelectStatus == MultiSelectStatus.AllSame)
            {
                _YDisplayOriginControl.Minimum = dMin;
                _YDisplayMaxControl.Maximum = Math.Ceiling(dMax);
                UpdateAxisControlPrompt((int)BivariateAxis.Y, false, dMin, dRecomendedMax);
            }

        }

        private void PushLayerTransformValuesIndexSortingY(AxisInfo info)
        {
            // Assume we will not call this method with null as parameter
            UpdateAxisControlPrompt((int)BivariateAxis.Y, true, 0, 0);

            // set to simple transform options for Index sorting measurement
            YSimpleTransformOptionUi();

            // Index-sorted Y values are rounded the same way as on X, and the max is bounded by
            // the first selected layer's Y range.
            _YDisplayOriginControl.Value = Math.Round(info.DisplayOrigin.Value);
            _YDisplayMaxControl.Value = Math.Round(info.DisplayMax.Value);
            List<LayerWrapper> selectedLayers = _LayerListBox.SelectedItems.Cast<LayerWrapper>().ToList();
            Measurement mRef = selectedLayers[0].Layer.MeasurementY;
            _YDisplayOriginControl.Minimum = 0;
            _YDisplayMaxControl.Minimum = Math.Round(info.DisplayOrigin.Value);
            _YDisplayMaxControl.Maximum = Math.Round(mRef.Range);
        }

        /// <summary>
        /// Switch the parameter to either linear or log scale. If there is no value or
        /// it is false, then make it linear scale; Otherwise, update scale transform for
        /// Y-axis.
        /// </summary>
        /// <param name="show">Show scale transform block or hide scale transform block</param>
        private void ShowYParameterScaleTransformBlockFor2DOverlay(bool show)
        {
            // Whatever show is, the Y parameter grid and scale radio buttons become visible and
            // the histogram blocks collapse, so this call also switches the page out of histogram
            // layout.
            grd_YParameter.Visibility = Visibility.Visible;
            this._YParameterScaleBlock.Visibility = Visibility.Visible;
            this.wrapHistogramConfig.Visibility = Visibility.Collapsed;
            _BinScaleBlock.Visibility = Visibility.Collapsed;

            // The radio buttons mirror the shared Y scale. With mixed scales GetSelectScale
            // returns Scale.Unknown and none is checked.
            var scale = GetSelectScale(isX: false);
            _YParameterLinear.IsChecked = scale == Scale.Linear;
            _YParameterLog.IsChecked = scale == Scale.Log;
            _YParameterBiExp.IsChecked = scale == Scale.Logicle;

            if (show)
            {
                _YTransformOptionsBlock.Visibility = Visibility.Visible;
                bool biexp = scale == Scale.Logicle;
                // Decades apply to Log and Logicle, the negative range only to Logicle. Hidden,
                // unlike Collapsed, keeps the blocks' space so the layout does not shift.
                bool log = scale == Scale.Log || scale == Scale.Logicle;
                _YDecadesBlock.Visibility = log ? Visibility.Visible : Visibility.Hidden;
                _YNegativeRangeBlock.Visibility = biexp ? Visibility.Visible : Visibility.Hidden;

                if (log)
                {
                    // Widths are recomputed only for the blocks being shown.
                    _YDecadesControl.Width = GetTextBlockWidth(false, _YDecadesControl);
                }

                if (biexp)
                {
                    _YNegativeRangeControl.Width = GetTextBlockWidth(false, _YNegativeRangeControl);
                }

                _YAxisOriginBlock.Visibility = Visibility.Visible;
                _YAxisMaxBlock.Visibility = Visibility.Visible;
            }
            else
            {
                _YTransformOptionsBlock.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Switch the parameter to either linear or log scale. If there is no value or
        /// it is false, then make it linear scale; Otherwise, update scale transform for
        /// X-axis.
        /// </summary>
        /// <param name="show">Show scale transform block or hide scale transform block</param>
        private void ShowParameterScaleTransformBlockFor2DOverlay(bool show)
        {

            // Unlike the Y version, this one leaves the histogram blocks alone.
            _XParameterScaleBlock.Visibility = Visibility.Visible;

            var scale = GetSelectScale(isX: true);
            _XParameterLinear.IsChecked = scale == Scale.Linear;
            _XParameterLog.IsChecked = scale == Scale.Log;
            _XParameterBiExp.IsChecked = scale == Scale.Logicle;

            if (show)
            {
                _XTransformOptionsBlock.Visibility = Visibility.Visible;

                bool log = scale == Scale.Log || scale == Scale.Logicle;
                bool biexp = scale == Scale.Logicle;
                _XDecadesBlock.Visibility = log ? Visibility.Visible : Visibility.Hidden;
                _XNegativeRangeBlock.Visibility = biexp ? Visibility.Visible : Visibility.Hidden;

                if (log)
                {
                    _XDecadesControl.Width = GetTextBlockWidth(false, _XDecadesControl);
                }

                if (biexp)
                {
                    _XNegativeRangeControl.Width = GetTextBlockWidth(false, _XNegativeRangeControl);
                }

                _XAxisOriginBlock.Visibility = Visibility.Visible;
                _XAxisMaxBlock.Visibility = Visibility.Visible;
            }
            else
            {
                _XTransformOptionsBlock.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Check the status for scale status for each select. When scale are the 
        /// same, it will return the scale, otherwise Scale.Unknown. 
        /// </summary>
        /// <param name="isX">The status for x axis or y, default value is x axis</param>
        private Scale GetSelectScale(bool isX = true)
        {
            // Example: Log and Log give Log, while Log and Linear give Unknown at the second
            // layer.
            List<LayerWrapper> layers = _LayerListBox.SelectedItems.Cast<LayerWrapper>().ToList();
            // Scale.Unknown marks a mixed selection, and callers use it to hide the transform
            // options. The method expects at least one selected layer.
            var scale = isX ? layers[0].Layer.Scale : layers[0].Layer.ScaleY;
            for (int i = 1; i < layers.Count; i++)
            {
                var selectScale = isX ? layers[i].Layer.Scale : layers[i].Layer.ScaleY;
                if (scale != selectScale)
                {
                    return Scale.Unknown;
                }
                scale = selectScale;
            }
            return scale;

        }

        /// <summary>
        /// Update the y time transform options from the axis info
        /// </summary>
        /// <param name="info">The merged axis values for the selected layers</param>
        private void PushLayerTransformValuesTimeY(AxisInfo info)
        {
            // Assume we will not call this method with null as parameter
            UpdateAxisControlPrompt((int)BivariateAxis.Y, true, 0, 0);

            // set to simple transform options for Time measurement
            YSimpleTransformOptionUi();

            // Time values are shown as multiples of the sampling step: the display is the world
            // value times the step, rounded. Example: an origin of 2.5 with step 4 shows 10. With
            // no step, 1 leaves the value as it is, and YLinearTransformOptionsValueChanged
            // divides by the same step on the way back.
            double step = this.GetTimeStep(false) ?? 1;
            _YDisplayOriginControl.Value = Math.Round(info.DisplayOrigin.Value * step);
            _YDisplayMaxControl.Value = Math.Round(info.DisplayMax.Value * step);
            List<LayerWrapper> selectedLayers = _LayerListBox.SelectedItems.Cast<LayerWrapper>().ToList();
            Measurement mRef = selectedLayers[0].Layer.MeasurementY;
            _YDisplayOriginControl.Minimum = 0;
            if (info.DisplayOrigin != null)
            {
                _YDisplayMaxControl.Minimum = Math.Round(info.DisplayOrigin.Value * step);
            }
            // The max box is limited to the measurement range in display units, rounded up.
            // Example: range 100.2 with step 4 gives 401.
            _YDisplayMaxControl.Maximum = Math.Ceiling(mRef.Range * step);
        }

        /// <summary>
        /// Switch the ui to the simple transform options case (used for non-scatter data)
        /// </summary>
        private void YSimpleTransformOptionUi()
        {
            // Forces the linear radio button and hides the scale, decades and negative range
            // blocks, because time and index-sorted axes take only linear ranges. The range boxes
            // then step by 1 with no decimals.
            this._YTransformOptionsBlock.Visibility = Visibility.Visible;
            this._YParameterLinear.IsChecked = true;
            this._YParameterLog.IsChecked = false;
            this._YParameterBiExp.IsChecked = false;
            this._YAxisOriginBlock.Visibility = Visibility.Visible;
            this._YAxisMaxBlock.Visibility = Visibility.Visible;
            this._YDisplayAutoControl.Visibility = Visibility.Visible;

            this._YParameterScaleBlock.Visibility = Visibility.Hidden;
            this._YDecadesBlock.Visibility = Visibility.Hidden;
            this._YNegativeRangeBlock.Visibility = Visibility.Hidden;

            // set up linear value boxes
            this._YDisplayOriginControl.Change = 1;
            this._YDisplayOriginControl.DecimalPlaces = 0;
            this._YDisplayMaxControl.Change = 1;
            this._YDisplayMaxControl.DecimalPlaces = 0;
        }

        /// <summary>
        /// Update the x time transform options from the axis info
        /// </summary>
        /// <param name="info">The merged axis values for the selected layers</param>
        private void PushLayerTransformValuesTime(AxisInfo info)
        {
            // Assume we will not call this method with null as parameter
            UpdateAxisControlPrompt((int)BivariateAxis.X, true, 0, 0);

            // set to simple transform options for Time measurement
            XSimpleTransformOptionUi();

            // The same step conversion as PushLayerTransformValuesTimeY, using the X measurement
            // of the first selected layer.
            double step = this.GetTimeStep() ?? 1;
            _XDisplayOriginControl.Value = Math.Round(info.DisplayOrigin.Value * step);
            _XDisplayMaxControl.Value = Math.Round(info.DisplayMax.Value * step);

            List<LayerWrapper> selectedLayers = _LayerListBox.SelectedItems.Cast<LayerWrapper>().ToList();
            Measurement mRef = selectedLayers[0].Layer.Measurement;
            _XDisplayOriginControl.Minimum = 0;
            if (info.DisplayOrigin != null)
            {
                _XDisplayMaxControl.Minimum = Math.Round(info.DisplayOrigin.Value * step);
            }
            _XDisplayMaxControl.Maximum = Math.Ceiling(mRef.Range * step);
        }

        /// <summary>
        /// Determine the conversions to measurement times depending on the layers selected.
        /// </summary>
        /// <param name="isXAxis"> isX value is True, is X axis; false, is Y axis </param>
        /// <returns>The scale to apply to get to multiples of the sampling time for times</returns>
        private double? GetTimeStep(bool isXAxis = true)
        {
            // Returns null for an empty selection, which callers turn into 1. The step is taken
            // from the first selected layer's X or Y measurement only.
            List<LayerWrapper> selectedLayers = _LayerListBox.SelectedItems.Cast<LayerWrapper>().ToList();
            if (selectedLayers.Count == 0)
            {
                return null;
            }
            Measurement mRef = isXAxis ? selectedLayers[0].Layer.Measurement : selectedLayers[0].Layer.MeasurementY;

            double? step = mRef.GetOrCalculateTimeStepForDataSet(false);
            return step;
        }


        /// <summary>
        /// Switch the ui to the simple transform options case (used for non-scatter data)
        /// </summary>
        private void XSimpleTransformOptionUi()
        {
            // The X counterpart of YSimpleTransformOptionUi. It runs under _Updating, so checking
            // the linear radio button sends no action.
            this._XTransformOptionsBlock.Visibility = Visibility.Visible;
            this._XParameterLinear.IsChecked = true;
            this._XParameterLog.IsChecked = false;
            this._XParameterBiExp.IsChecked = false;
            this._XAxisOriginBlock.Visibility = Visibility.Visible;
            this._XAxisMaxBlock.Visibility = Visibility.Visible;
            this._XDisplayAutoControl.Visibility = Visibility.Visible;

            this._XParameterScaleBlock.Visibility = Visibility.Hidden;
            this._XDecadesBlock.Visibility = Visibility.Hidden;
            this._XNegativeRangeBlock.Visibility = Visibility.Hidden;

            // set up linear value boxes
            this._XDisplayOriginControl.Change = 1;
            this._XDisplayOriginControl.DecimalPlaces = 0;
            this._XDisplayMaxControl.Change = 1;
            this._XDisplayMaxControl.DecimalPlaces = 0;
        }

        /// <summary>
        /// Remove a layer from the overlay
        /// </summary>
        /// <param name="sender">User button press over on the Remove button</param>
        /// <param name="e">The routed event arguments</param>
        private void RemoveButtonClick(object sender, RoutedEventArgs e)
        {
            // Ignored when nothing is selected, the page is writing controls, or the parameter
            // block is hidden.
            if (this.currentState == null || _Updating || _LayerListBox.SelectedItems.Count == 0 
                || _LayerParameterBlock.Visibility != Visibility.Visible)
            {
                return;
            }

            this.currentState.Host.Model.Execute(new DeleteOverlayLayerAction(CreateLayerSelection()));
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Delete is marked handled whether or not anything is deleted, so it never reaches the
            // base handler. Layers are deleted only with a current state and at least one selected
            // layer.
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                e.Handled = true;
                if (this.currentState != null && _LayerListBox.SelectedItems.Count > 0)
                {
                    this.currentState.Host.Model.Execute(new DeleteOverlayLayerAction(CreateLayerSelection()));
                }
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Move a layer up or down in layer stacking order
        /// </summary>
        /// <param name="sender">Button clicked (UpButton or DownButton)</param>
        /// <param name="e">Routed event arguments</param>
        private void MoveButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.currentState == null || _Updating || _LayerListBox.SelectedItems.Count == 0)
            {
                return;
            }

            // The down button moves by +1 and any other sender by -1. MoveOverlayLayerAction
            // receives the offset together with the selected layers.
            this.currentState.Host.Model.Execute(new MoveOverlayLayerAction(this.CreateLayerSelection(), sender == _DownButton ? 1 : -1));
        }

        /// <summary>
        /// A histogram option has changed so update the overlay
        /// </summary>
        /// <param name="sender">The radio button pressed</param>
        /// <param name="e">The routed event arguments</param>
        private void HistogramOptionChecked(object sender, RoutedEventArgs e)
        {
            if (this.currentState == null || _Updating || _LayerListBox.SelectedItems.Count == 0 
                || _LayerParameterBlock.Visibility != Visibility.Visible)
            {
                return;
            }

            // Each check box value is passed as it is, including null from an indeterminate box,
            // so the action gets one value per option for all selected layers.
            this.currentState.Host.Model.Execute(new SetHistogramOptionsAction(this.CreateLayerSelection(), _HistogramVisibleCheckBox.IsChecked,
                                                                _HistogramSmoothing.IsChecked, _HistogramClipChannels.IsChecked));
        }

        /// <summary>
        /// The x axis measurement for the overlay has changed to update the overlay
        /// </summary>
        /// <param name="sender">The combo box used to select the measurement</param>
        /// <param name="e">The routed event arguments</param>
        private void XParameterChanged(object sender, RoutedEventArgs e)
        {
            if (this.currentState == null || _Updating || _LayerParameterBlock.Visibility != Visibility.Visible)
            {
                return;
            }

            // The scale stays null when the scale block is hidden or no radio button is checked.
            Scale? scale = null;
            if (_XParameterScaleBlock.Visibility == Visibility.Visible)
            {
                if (_XParameterLinear.IsChecked != null && _XParameterLinear.IsChecked.Value)
                {
                    scale = Scale.Linear;
                }
                else if (_XParameterLog.IsChecked != null && _XParameterLog.IsChecked.Value)
                {
                    scale = Scale.Log;
                }
                else if (_XParameterBiExp.IsChecked != null && _XParameterBiExp.IsChecked.Value)
                {
                    scale = Scale.Logicle;
                }
            }

            // If we are selecting a time parameter, we should change the
            // scale to linear representation.

            string measurement = _XParameterComboBox.SelectedValue as string;
            if (!string.IsNullOrEmpty(measurement))
            {
                // The measurement is looked up in the data set of the overlay's first layer, not
                // of the selected layers. A time or index-sorted measurement forces Scale.Linear.
                OverlaySheetItem overlaySheetItem = (OverlaySheetItem)this.currentState.SheetItems[0].Item;
                OverlayLayer overlayLayer = overlaySheetItem.OverlayLayers[0];
                Measurement measurementForCheck = overlayLayer.DataSetRef.Protocol.Measurements[measurement];
                if (measurementForCheck != null)
                {
                    if (measurementForCheck.MeasurementType == SignalMeasurement.Time 
                        || measurementForCheck.SortType != SortIndexType.None)
                    {
                        scale = Scale.Linear;
                    }
                }
            }

            // The raw SelectedValue is passed, so an empty combo box sends a null measurement
            // name.
            this.currentState.Host.Model.Execute(new SetAxisParameterAction(CreateLayerSelection(), BivariateAxis.X, _XParameterComboBox.SelectedValue as string, scale));
        }

        /// <summary>
        /// The histogram smoothing level was changed from the combo box so modify
        /// the smoothing in the layers.
        /// </summary>
        /// <param name="sender">Sender combo box</param>
        /// <param name="e">Parameter used in event handler</param>
        private void SmoothLevelChanged(object sender, RoutedEventArgs e)
        {
            // Needs determinate visibility and smoothing check boxes as well as a selection.
            if (this.currentState == null || _Updating || _LayerListBox.SelectedItems.Count == 0 || _LayerParameterBlock.Visibility != Visibility.Visible
                || _HistogramVisibleCheckBox.IsChecked == null || _HistogramSmoothing.IsChecked == null)
            {
                return;
            }

            List<OverlayLayer> layerSelection = new List<OverlayLayer>();
            List<LayerWrapper> selectedLayers = _LayerListBox.SelectedItems.Cast<LayerWrapper>().ToList();
            foreach (LayerWrapper layer in selectedLayers)
            {
                OverlayLayer lyr = layer.Layer;
                layerSelection.Add(lyr);
            }

            if (layerSelection.Count <= 0)
            {
                return;
            }

            // The unboxing cast needs SelectedValue to be an int key of _SmoothLevelDict.
            int smoothLevel = (int)_SmoothLevelComboBox.SelectedValue;
            this.currentState.Host.Model.Execute(new SetHistogramSmoothLevelAction(OverlayLayerSelection.CreateOverlayLayerSelection(layerSelection), smoothLevel ));
        }

        /// <summary>
        /// Set the transform options for the x axis when they are changed
        /// </summary>
        /// <param name="sender">Control that invoked this transform value changed event</param>
        /// <param name="e">Parameters used in this event handler</param>
        private void XTransformOptionsValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (this.currentState == null || _Updating)
            {
                return;
            }

            // A pair the validator rejects is not sent to the model.
            if (!CheckInputValueValid(_XDisplayOriginControl, _XDisplayMaxControl, _XParameterLog)) 
            {
                return;
            }

            OverlaySheetItem overlay = (OverlaySheetItem)this.currentState.SheetItems[0].Item;
            List<Measurement> measurements = new List<Measurement>();
            HashSet<string> measurementNames = new HashSet<string>();
            // measurementNames keeps each name once for the action, while measurements keeps every
            // non-null measurement, and only its last entry is used for unit conversion.
            foreach (OverlayLayer layer in _LayerListBox.SelectedItems.Cast<LayerWrapper>().ConvertAll(wrapper => wrapper.Layer))
            {
                if (layer.Measurement != null)
                {
                    measurementNames.Add(layer.Measurement.Name);
                    measurements.Add(layer.Measurement);
                }
            }

            ScaleModeType mode = overlay.Protocol.CurrentMode;
            OverlayLayerSelection selection = CreateLayerSelection();

            // log cases
            if (this._XParameterLog.IsChecked != null && (bool)this._XParameterLog.IsChecked)
            {
                // The origin is raised to Constants.MinimumLogValue when it is not above it,
                // because a log axis cannot start at zero or below. An empty max box falls back to
                // Constants.MaximumParamenterValue.
                double min = Constants.MinimumLogValue;
                if (this._XDisplayOriginControl.Value != null && DoubleUtilities.GreaterThan((double)this._XDisplayOriginControl.Value, Constants.MinimumLogValue))
                {
                    min = (double)this._XDisplayOriginControl.Value;
                }
                double decade = Constants.DefaultLogDecade;
                if (this._XDecadesControl.Value != null)
                {
                    decade = (double)this._XDecadesControl.Value;
                }
                double max = this._XDisplayMaxControl.Value == null ? Constants.MaximumParamenterValue : (double)this._XDisplayMaxControl.Value;

                // Legacy and ScaleModeType.Astrios convert the box values to world values through
                // the measurement's log conversion at the current decades. Any other mode sends
                // the box values unchanged.
                switch (mode)
                {
                    case ScaleModeType.Legacy:
                        min = measurements.Last().LegacyToWorldForLog(min, decade);
                        max = measurements.Last().LegacyToWorldForLog(max, decade);
                        break;
                    case ScaleModeType.Astrios:
                        min = measurements.Last().AstriosToWorldForLog(min, decade);
                        max = measurements.Last().AstriosToWorldForLog(max, decade);
                        break;
                }

                // The decades value is passed again as the action's width.
                double width = this._XDecadesControl.Value == null ? Constants.DefaultLogDecade : (double)this._XDecadesControl.Value;
                this.currentState.Host.Model.Execute(new SetLogTransformOptionsAction(selection, measurementNames, width, min, max, RadialMenuUtilities.IsNewInteraction()));
            }
            // biexponential cases
            else if (this._XParameterBiExp.IsChecked != null && (bool)this._XParameterBiExp.IsChecked)
            {
                // Get min and max
                double? min = _XDisplayOriginControl.Value == null ? (double?)null : (double)_XDisplayOriginControl.Value;
                double? max = _XDisplayMaxControl.Value == null ? (double?)null : (double)_XDisplayMaxControl.Value;

                // The negative range box is divided by 100, so 50 becomes 0.5. Empty boxes give
                // null, which full range mode passes to the action as null.
                double? negRange = _XNegativeRangeControl.Value == null ? (double?)null : _XNegativeRangeControl.Value / 100;
                double? decade = _XDecadesControl.Value == null ? (double?)null : _XDecadesControl.Value;

                // Update value to world
                switch (mode)
                {
                    case ScaleModeType.Legacy:
                        min = measurements.Last().LegacyToWorld(min.Value);
                        max = measurements.Last().LegacyToWorld(max.Value);
                        break;
                    case ScaleModeType.Astrios:
                        min = measurements.Last().AstriosToWorld(min.Value);
                        max = measurements.Last().AstriosToWorld(max.Value);
                        break;
                }
                this.currentState.Host.Model.Execute(new SetLogicleTransformOptionsAction(selection, measurementNames, min, max, decade, negRange, RadialMenuUtilities.IsNewInteraction()));
            }
            // Linear Scale
            else if (this._XParameterLinear.IsChecked != null && (bool)this._XParameterLinear.IsChecked)
            {
                // Linear needs the time and index-sorting handling, so it is delegated.
                this.XLinearTransformOptionsValueChanged(measurementNames, selection);
            }
        }

        /// <summary>
        /// Handle the X decade control changed event.
        /// Recommanded value needs to update when decade control value is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _XDecadesControlValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // When the log radio button is unchecked the change is handled like any transform
            // edit. A null IsChecked does nothing.
            if (this.currentState == null || _Updating)
            {
                return;
            }
            // Not log mode
            if (this._XParameterLog.IsChecked != null && !(bool)this._XParameterLog.IsChecked)
            {
                this.XTransformOptionsValueChanged(sender, e);
            }
            else if (this._XParameterLog.IsChecked != null && (bool)this._XParameterLog.IsChecked)
            {
                OverlaySheetItem overlay = (OverlaySheetItem)this.currentState.SheetItems[0].Item;
                List<Measurement> measurements = new List<Measurement>();
                HashSet<string> measurementNames = new HashSet<string>();
                foreach (OverlayLayer layer in _LayerListBox.SelectedItems.Cast<LayerWrapper>().ConvertAll(wrapper => wrapper.Layer))
                {
                    if (layer.Measurement != null)
                    {
                        measurementNames.Add(layer.Measurement.Name);
                        measurements.Add(layer.Measurement);
                    }
                }

                OverlayLayerSelection selection = CreateLayerSelection();
                if (this._XParameterLog.IsChecked != null && (bool)this._XParameterLog.IsChecked)
                {
                    double decade = Constants.DefaultLogDecade;
                    if (this._XDecadesControl.Value != null)
                    {
                        decade = (double)this._XDecadesControl.Value;
                    }
                    // A decades change recomputes the log minimum from the range instead of
                    // reading the origin box. Example: range 1000 with 4 decades gives 0.1. If the
                    // converted max is not above that minimum, the full range is used as the max.
                    double min = measurements.Last().Range / Math.Pow(10, decade);
                    double max = this._XDisplayMaxControl.Value == null ? Constants.MaximumParamenterValue : (double)this._XDisplayMaxControl.Value;
                    switch (overlay.Protocol.CurrentMode)
                    {
                        case ScaleModeType.Legacy:
                            max = measurements.Last().LegacyToWorld(max);
                            break;
                        case ScaleModeType.Astrios:
                            max = measurements.Last().AstriosToWorld(max);
                            break;
                    }
                    if (min >= max)
                    {
                        max = measurements.Last().Range;
                    }
                    this.currentState.Host.Model.Execute(new SetLogTransformOptionsAction(selection, measurementNames, decade, min, max, RadialMenuUtilities.IsNewInteraction()));
                }
            }
        }

        /// <summary>
        /// Set the transform options for the linear x axis when they are changed
        /// </summary>
        /// <param name="measurements">The measurements impacted by the change</param>
        /// <param name="selection">The current layer selection</param>
        private void XLinearTransformOptionsValueChanged(HashSet<string> measurements, OverlayLayerSelection selection)
        {
            OverlaySheetItem overlay = (OverlaySheetItem)this.currentState.SheetItems[0].Item;
            // SelectedItem is the first item of the selection, so its measurement decides time and
            // sort handling for all selected layers.
            OverlayLayer layer = ((LayerWrapper)this._LayerListBox.SelectedItem).Layer;
            Measurement measurement = layer.Measurement;
            double? min = _XDisplayOriginControl.Value == null ? (double?)null : (double)_XDisplayOriginControl.Value;
            double? max = _XDisplayMaxControl.Value == null ? (double?)null : (double)_XDisplayMaxControl.Value;

            // For time, display values are divided by the step, so 10 with step 4 gives 2.5, or
            // are converted by mode when there is no step. Then they are clamped: with range 100,
            // a min of 120 becomes 0 and a max of 150 becomes 100.
            if (measurement.MeasurementType == SignalMeasurement.Time)
            {
                double? timeStep = this.GetTimeStep();
                if (timeStep != null)
                {
                    min = min / timeStep;
                    max = max / timeStep;
                }
                else
                {
                    switch (overlay.Protocol.CurrentMode)
                    {
                        case ScaleModeType.Legacy:
                            min = measurement.LegacyToWorld(min.Value);
                            max = measurement.LegacyToWorld(max.Value);
                            break;
                        case ScaleModeType.Astrios:
                            min = measurement.AstriosToWorld(min.Value);
                            max = measurement.AstriosToWorld(max.Value);
                            break;
                    }
                }

                if (min > measurement.Range)
                {
                    min = 0;
                }
                if (max > measurement.Range)
                {
                    max = measurement.Range;
                }
            }
            else if (measurement.SortType == SortIndexType.None)
            {
                // Ordinary measurements convert by mode. Index-sorted ones skip this branch and
                // send the box values unchanged.
                switch (overlay.Protocol.CurrentMode)
                {
                    case ScaleModeType.Legacy:
                        min = measurement.LegacyToWorld(min.Value);
                        max = measurement.LegacyToWorld(max.Value);
                        break;
                    case ScaleModeType.Astrios:
                        min = measurement.AstriosToWorld(min.Value);
                        max = measurement.AstriosToWorld(max.Value);
                        break;
                }
            }
            this.currentState.Host.Model.Execute(new SetLinearTransformOptionsAction(selection, measurements, min, max, RadialMenuUtilities.IsNewInteraction()));
        }

        /// <summary>
        /// Create a layer selection from the current radial menu selections
        /// </summary>
        /// <returns>A layer selection containing the selected layers</returns>
        private OverlayLayerSelection CreateLayerSelection()
        {
            // Keeps the order of the list box's selection.
            return OverlayLayerSelection.CreateOverlayLayerSelection(this._LayerListBox.SelectedItems.Cast<LayerWrapper>().ConvertAll(wrapper => wrapper.Layer));
        }

        /// <summary>
        /// Handle the combo box showing the graph plot type so it shows/hides UI
        /// for histogram and about graphs by swapping the X and Y axis parameters
        /// into the combo boxes which are shared in the radial menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlotTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            ComboBoxItem cbi = cb.SelectedItem as ComboBoxItem;
            // The choice depends on the item's content text being exactly Histogram; anything else
            // shows the Y controls.
            if (cbi.Content.ToString() == "Histogram")
            {
                _BinScaleBlock.Visibility = Visibility.Visible;
                wrapHistogramConfig.Visibility = Visibility.Visible;
                grd_YParameter.Visibility = Visibility.Collapsed;
                _YParameterScaleBlock.Visibility = Visibility.Collapsed;
                _YTransformOptionsBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                _BinScaleBlock.Visibility = Visibility.Collapsed;
                wrapHistogramConfig.Visibility = Visibility.Collapsed;
                grd_YParameter.Visibility = Visibility.Visible;
                _YParameterScaleBlock.Visibility = Visibility.Visible;
                _YTransformOptionsBlock.Visibility = Visibility.Visible;
            }                
        }

        /// <summary>
        /// Handle the Y decade control changed event.
        /// Recommanded value needs to update when decade control value is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _YDecadesControlValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Same as the X decades handler, but reads each selected layer's Y measurement and the
            // Y boxes.
            if (this.currentState == null || _Updating)
            {
                return;
            }

            // Not log mode
            if (this._YParameterLog.IsChecked != null && !(bool)this._YParameterLog.IsChecked)
            {
                this.YTransformOptionsValueChanged(sender, e);
            }
            else if (this._YParameterLog.IsChecked != null && (bool)this._YParameterLog.IsChecked)
            {
                OverlaySheetItem overlay = (OverlaySheetItem)this.currentState.SheetItems[0].Item;
                List<Measurement> measurements = new List<Measurement>();
                HashSet<string> measurementNames = new HashSet<string>();
                foreach (OverlayLayer layer in _LayerListBox.SelectedItems.Cast<LayerWrapper>().ConvertAll(wrapper => wrapper.Layer))
                {
                    if (layer.MeasurementY != null)
                    {
                        measurementNames.Add(layer.MeasurementY.Name);
                        measurements.Add(layer.MeasurementY);
                    }
                }

                OverlayLayerSelection selection = this.CreateLayerSelection();
                if (this._YParameterLog.IsChecked != null && (bool)this._YParameterLog.IsChecked)
                {
                    double decade = Constants.DefaultLogDecade;
                    if (this._YDecadesControl.Value != null)
                    {
                        decade = (double)this._YDecadesControl.Value;
                    }
                    // Example: range 1000 with 2 decades gives a minimum of 10. A converted max
                    // not above it is replaced by the Y range.
                    double min = measurements.Last().Range / Math.Pow(10, decade);
                    double max = this._YDisplayMaxControl.Value == null ? Constants.MaximumParamenterValue : (double)this._YDisplayMaxControl.Value;
                    switch (overlay.Protocol.CurrentMode)
                    {
                        case ScaleModeType.Legacy:
                            max = measurements.Last().LegacyToWorld(max);
                            break;
                        case ScaleModeType.Astrios:
                            max = measurements.Last().AstriosToWorld(max);
                            break;
                    }
                    if (min >= max)
                    {
                        max = measurements.Last().Range;
                    }
                    this.currentState.Host.Model.Execute(new SetLogTransformOptionsAction(selection, measurementNames, decade, min, max, RadialMenuUtilities.IsNewInteraction()));
                }
            }
        }

        /// <summary>
        /// Set the transform options for the y axis when they are changed
        /// </summary>
        /// <param name="sender">Control that invoked this transform value changed event</param>
        /// <param name="e">Parameters used in this event handler</param>
        private void YTransformOptionsValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Mirrors XTransformOptionsValueChanged with the Y controls and the Y measurements of
            // the selected layers.
            if (this.currentState == null || _Updating)
            {
                return;
            }
            if (!CheckInputValueValid(_YDisplayOriginControl, _YDisplayMaxControl, _YParameterLog))
            {
                return;
            }

            OverlaySheetItem overlay = (OverlaySheetItem)this.currentState.SheetItems[0].Item;
            List<Measurement> measurements = new List<Measurement>();
            HashSet<string> measurementNames = new HashSet<string>();
            foreach (OverlayLayer layer in _LayerListBox.SelectedItems.Cast<LayerWrapper>().ConvertAll(wrapper => wrapper.Layer))
            {
                if (layer.MeasurementY != null)
                {
                    measurementNames.Add(layer.MeasurementY.Name);
                    measurements.Add(layer.MeasurementY);
                }
            }

            OverlayLayerSelection selection = CreateLayerSelection();
            // log cases
            if (this._YParameterLog.IsChecked != null && (bool)this._YParameterLog.IsChecked)
            {
                // The same floor at Constants.MinimumLogValue and max fallback as on X.
                double min = Constants.MinimumLogValue;
                if (this._YDisplayOriginControl.Value != null && DoubleUtilities.GreaterThan((double)this._YDisplayOriginControl.Value, Constants.MinimumLogValue))
                {
                    min = (double)this._YDisplayOriginControl.Value;
                }
                double decade = Constants.DefaultLogDecade;
                if (this._YDecadesControl.Value != null)
                {
                    decade = (double)this._YDecadesControl.Value;
                }
                double max = this._YDisplayMaxControl.Value == null ? Constants.MaximumParamenterValue : (double)this._YDisplayMaxControl.Value;
                switch (overlay.Protocol.CurrentMode)
                {
                    case ScaleModeType.Legacy:
                        min = measurements.Last().LegacyToWorldForLog(min, decade);
                        max = measurements.Last().LegacyToWorldForLog(max, decade);
                        break;
                    case ScaleModeType.Astrios:
                        min = measurements.Last().AstriosToWorldForLog(min, decade);
                        max = measurements.Last().AstriosToWorldForLog(max, decade);
                        break;
                }
                double width = this._YDecadesControl.Value == null ? Constants.DefaultLogDecade : (double)this._YDecadesControl.Value;
                this.currentState.Host.Model.Execute(new SetLogTransformOptionsAction(selection, measurementNames, width, min, max, RadialMenuUtilities.IsNewInteraction()));
            }
            // biexponential cases
            else if (this._YParameterBiExp.IsChecked != null && (bool)this._YParameterBiExp.IsChecked)
            {
                // Get min and max
                double? min = _YDisplayOriginControl.Value == null ? (double?)null : (double)_YDisplayOriginControl.Value;
                double? max = _YDisplayMaxControl.Value == null ? (double?)null : (double)_YDisplayMaxControl.Value;
                // The negative range box is divided by 100, as on X.
                double? negRange = _YNegativeRangeControl.Value == null ? (double?)null : _YNegativeRangeControl.Value / 100;
                double? decade = _YDecadesControl.Value == null ? (double?)null : _YDecadesControl.Value;
                // Update value to world
                switch (overlay.Protocol.CurrentMode)
                {
                    case ScaleModeType.Legacy:
                        min = measurements.Last().LegacyToWorld((double)min);
                        max = measurements.Last().LegacyToWorld((double)max);
                        break;
                    case ScaleModeType.Astrios:
                        min = measurements.Last().AstriosToWorld((double)min);
                        max = measurements.Last().AstriosToWorld((double)max); 
                        break;
                }
                this.currentState.Host.Model.Execute(new SetLogicleTransformOptionsAction(selection, measurementNames, min, max, decade, negRange, RadialMenuUtilities.IsNewInteraction()));
            }
            // Linear Scale
            else if (this._YParameterLinear.IsChecked != null && (bool)this._YParameterLinear.IsChecked)
            {
                this.YLinearTransformOptionsValueChanged(measurementNames, selection);
            }
        }

        /// <summary>
        /// Set the transform options for the linear y axis when they are changed
        /// </summary>
        /// <param name="measurements">The measurements impacted by the change</param>
        /// <param name="selection">The current layer selection</param>
        private void YLinearTransformOptionsValueChanged(HashSet<string> measurements, OverlayLayerSelection selection)
        {
            OverlaySheetItem overlay = (OverlaySheetItem)this.currentState.SheetItems[0].Item;
            // As on X, the first selected layer's Y measurement decides time and sort handling.
            OverlayLayer layer = ((LayerWrapper)this._LayerListBox.SelectedItem).Layer;
            Measurement measurement = layer.MeasurementY;

            double? min = _YDisplayOriginControl.Value == null ? (double?)null : (double)_YDisplayOriginControl.Value;
            double? max = _YDisplayMaxControl.Value == null ? (double?)null : (double)_YDisplayMaxControl.Value;

            if (measurement.MeasurementType == SignalMeasurement.Time)
            {
                double? timeStep = this.GetTimeStep(false);
                if (timeStep != null)
                {
                    min = min / timeStep;
                    max = max / timeStep;
                }
                else
                { 
                    switch (overlay.Protocol.CurrentMode)
                    {
                        case ScaleModeType.Legacy:
                            min = measurement.LegacyToWorld(min.Value);
                            max = measurement.LegacyToWorld(max.Value);
                            break;
                        case ScaleModeType.Astrios:
                            min = measurement.AstriosToWorld(min.Value);
                            max = measurement.AstriosToWorld(max.Value);
                            break;
                    }
                }

                // Same clamp as on X: a min above the range becomes 0, and a max above it becomes
                // the range.
                if (min > measurement.Range)
                {
                    min = 0;
                }
                if (max > measurement.Range)
                {
                    max = measurement.Range;
                }
            }
            else if (measurement.SortType == SortIndexType.None)
            {
                switch (overlay.Protocol.CurrentMode)
                {
                    case ScaleModeType.Legacy:
                        min = measurement.LegacyToWorld(min.Value);
                        max = measurement.LegacyToWorld(max.Value);
                        break;
                    case ScaleModeType.Astrios:
                        min = measurement.AstriosToWorld(min.Value);
                        max = measurement.AstriosToWorld(max.Value);
                        break;
                }
            }
            this.currentState.Host.Model.Execute(new SetLinearTransformOptionsAction(selection, measurements, min, max, RadialMenuUtilities.IsNewInteraction()));
        }

        /// <summary>
        /// Auto size axis range to maximum range for X Axis
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Parameter used in event handler</param>
        private void XTransformAutoOnClick(object sender, RoutedEventArgs e)
        {
            // Collects the non-null X measurement of every selected layer. The method stops when
            // the first selected layer has none or nothing was collected.
            List<string> measurements = new List<string>();
            List<Measurement> measurementsArray = new List<Measurement>();
            foreach (OverlayLayer layer in _LayerListBox.SelectedItems.Cast<LayerWrapper>().ConvertAll(wrapper => wrapper.Layer))
            {
                if (layer.Measurement != null)
                {
                    measurements.Add(layer.Measurement.Name);
                    measurementsArray.Add(layer.Measurement);
                }
            }

            LayerWrapper selectedLayer = (LayerWrapper)this._LayerListBox.SelectedItem;
            OverlayLayer layer2 = selectedLayer.Layer;
            Measurement measurement = layer2.Measurement;
            if (measurement == null || measurementsArray.Count == 0)
            {
                return;
            }
            IEnumerable<string> measurementNames = measurements.AsEnumerable<string>();
            // With no radio button checked the scale stays Linear.
            Scale scale = Scale.Linear;
            if (this._XParameterLinear.IsChecked != null && (bool)this._XParameterLinear.IsChecked)
            {
                scale = Scale.Linear;
            }
            else if (this._XParameterLog.IsChecked != null && (bool)this._XParameterLog.IsChecked)
            {
                scale = Scale.Log;
            }
            else if (this._XParameterBiExp.IsChecked != null && (bool)this._XParameterBiExp.IsChecked)
            {
                scale = Scale.Logicle;
            }
            // RefreshXAxisMinMax is passed as the callback that receives the names, the
            // measurements and the computed min and max.
            GetStatisticsValue(measurementsArray.ToArray(), measurementNames, scale, RefreshXAxisMinMax);
        }

        #region Auto scale

        private void RefreshXAxisMinMax(IEnumerable<string> measurementNames, Measurement[] meaObjects, double min, double max)
        {
            double decade = Constants.DefaultLogicleDecade;
            // Nothing is sent when either bound is NaN, there is no state, min is not below max,
            // or a linear axis has a max that does not exceed the origin box's minimum.
            if ((double.IsNaN(min) || double.IsNaN(max) || ((this.currentState == null) || (min >= max))) || ((max <= this._XDisplayOriginControl.Minimum) && ((bool)this._XParameterLinear.IsChecked)))
            {
                return;
            }
            else if ((this._XParameterLinear.IsChecked != null) && (bool)this._XParameterLinear.IsChecked)
            {
                // RefineTerminalValue can adjust min and max by ref against the range boxes before
                // they are sent. The auto actions target the current sheet item selection with the
                // collected names, not the layer selection.
                RefineTerminalValue(meaObjects.ToArray(), ref min, ref max, Scale.Linear, this._XDisplayOriginControl,
                    this._XDisplayMaxControl);
                this.currentState.Host.Model.Execute(new SetLinearTransformOptionsAction(this.currentState.SheetItemSelection, measurementNames, min, max,
                    RadialMenuUtilities.IsNewInteraction()));
            }
            else if ((this._XParameterLog.IsChecked != null) && (bool)this._XParameterLog.IsChecked)
            {
                double currentDecadesValue = decade;
                if (this._XDecadesControl.Value != null)
                {
                    currentDecadesValue = (double)this._XDecadesControl.Value;
                }
                // FindAutoLogDecade gets the current decades, or the logicle default when the box
                // is empty, and the first measurement's range. It returns the decades to use and
                // can adjust min and max by ref.
                double autoDecade = BaseDataRadialPage.FindAutoLogDecade(ref min, ref max, currentDecadesValue, meaObjects[0].Range);

                this.currentState.Host.Model.Execute(new SetLogTransformOptionsAction(this.currentState.SheetItemSelection, measurementNames, autoDecade, min, max,
                    RadialMenuUtilities.IsNewInteraction()));
            }
            else if ((this._XParameterBiExp.IsChecked != null) && (bool)this._XParameterBiExp.IsChecked)
            {
                // Biexponential bounds are widened to whole numbers, for example -12.3 to -13 and
                // 4567.2 to 4568. The negative width is fitted to the range and min, and decades
                // stay at Constants.DefaultLogicleDecade.
                min = Math.Floor(min);
                max = Math.Ceiling(max);
                double range = meaObjects[0].Range;
                double negativeWidth = BaseDataRadialPage.FindAutoFitableNegWidth(range, min);
                this.currentState.Host.Model.Execute(new SetLogicleTransformOptionsAction(this.currentState.SheetItemSelection, measurementNames, min, max,
                    decade, negativeWidth, RadialMenuUtilities.IsNewInteraction()));
            }
        }

        /// <summary>
        /// The y axis measurement for the overlay has changed to update the overlay
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Parameter used in event handler</param>
        private void YParameterChanged(object sender, RoutedEventArgs e)
        {
            if (this.currentState == null || _Updating || _LayerParameterBlock.Visibility != Visibility.Visible)
            {
                return;
            }

            Scale? scale = null;
            if (_YParameterScaleBlock.Visibility == Visibility.Visible)
            {
                if (_YParameterLinear.IsChecked != null && _YParameterLinear.IsChecked.Value)
                {
                    scale = Scale.Linear;
                }
                else if (_YParameterLog.IsChecked != null && _YParameterLog.IsChecked.Value)
                {
                    scale = Scale.Log;
                }
                else if (_YParameterBiExp.IsChecked != null && _YParameterBiExp.IsChecked.Value)
                {
                    scale = Scale.Logicle;
                }
            }

            // If we are selecting a time parameter, we should change the
            // scale to linear representation.

            string measurement = _YParameterComboBox.SelectedValue as string;
            if (!string.IsNullOrEmpty(measurement))
            {
                OverlaySheetItem overlaySheetItem = (OverlaySheetItem)this.currentState.SheetItems[0].Item;
                // As for X, the data set of the overlay's first layer decides whether Linear is
                // forced.
                OverlayLayer overlayLayer = overlaySheetItem.OverlayLayers[0];
                Measurement measurementForCheck = overlayLayer.DataSetRef.Protocol.Measurements[measurement];
                if (measurementForCheck != null)
                {
                    if (measurementForCheck.MeasurementType == SignalMeasurement.Time
                        || measurementForCheck.SortType != SortIndexType.None)
                    {
                        scale = Scale.Linear;
                    }
                }
            }

            this.currentState.Host.Model.Execute(new SetAxisParameterAction(CreateLayerSelection(), BivariateAxis.Y, _YParameterComboBox.SelectedValue as string, scale));
        }

        /// <summary>
        /// Auto size axis range to maximum range for Y Axis
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Parameter used in event handler</param>
        private void YTransformAutoOnClick(object sender, RoutedEventArgs e)
        {
            // Mirrors XTransformAutoOnClick for the Y measurements of the selected layers.
            List<string> measurements = new List<string>();
            List<Measurement> measurementsArray = new List<Measurement>();
            foreach (OverlayLayer layer in _LayerListBox.SelectedItems.Cast<LayerWrapper>().ConvertAll(wrapper => wrapper.Layer))
            {
                if (layer.MeasurementY != null)
                {
                    measurements.Add(layer.MeasurementY.Name);
                    measurementsArray.Add(layer.MeasurementY);
                }
            }

            LayerWrapper selectedLayer = (LayerWrapper)this._LayerListBox.SelectedItem;
            OverlayLayer layer2 = selectedLayer.Layer;
            Measurement measurement = layer2.MeasurementY;
            if (measurement == null || measurementsArray.Count == 0)
            {
                return;
            }
            IEnumerable<string> measurementNames = measurements.AsEnumerable<string>();
            Scale scale = Scale.Linear;
            if (this._YParameterLinear.IsChecked != null && (bool)this._YParameterLinear.IsChecked)
            {
                scale = Scale.Linear;
            }
            else if (this._YParameterLog.IsChecked != null && (bool)this._YParameterLog.IsChecked)
            {
                scale = Scale.Log;
            }
            else if (this._YParameterBiExp.IsChecked != null && (bool)this._YParameterBiExp.IsChecked)
            {
                scale = Scale.Logicle;
            }
            GetStatisticsValue(measurementsArray.ToArray(), measurementNames, scale, RefreshYAxisMinMax);
        }

        private void RefreshYAxisMinMax(IEnumerable<string> measurementNames, Measurement[] meaObjects, double min, double max)
        {
            // The same checks and actions as RefreshXAxisMinMax, using the Y radio buttons and
            // boxes.
            double decade = Constants.DefaultLogicleDecade;
            if ((double.IsNaN(min) || double.IsNaN(max) || ((this.currentState == null) || (min >= max))) || ((max <= this._YDisplayOriginControl.Minimum) && ((bool)this._YParameterLinear.IsChecked)))
            {
                return;
            }
            else if ((this._YParameterLinear.IsChecked != null) && (bool)this._YParameterLinear.IsChecked)
            {
                RefineTerminalValue(meaObjects.ToArray(), ref min, ref max, Scale.Linear, this._YDisplayOriginControl,
                        this._YDisplayMaxControl);
                this.currentState.Host.Model.Execute(new SetLinearTransformOptionsAction(this.currentState.SheetItemSelection, measurementNames, min, max,
                    RadialMenuUtilities.IsNewInteraction()));
            }
            else if ((this._YParameterLog.IsChecked != null) && (bool)this._YParameterLog.IsChecked)
            {
                double currentDecadesValue = decade;
                if (this._YDecadesControl.Value != null)
                {
                    currentDecadesValue = (double)this._YDecadesControl.Value;
                }
                double autoDecade = BaseDataRadialPage.FindAutoLogDecade(ref min, ref max, currentDecadesValue, meaObjects[0].Range);

                this.currentState.Host.Model.Execute(new SetLogTransformOptionsAction(this.currentState.SheetItemSelection, measurementNames, autoDecade, min, max,
                    RadialMenuUtilities.IsNewInteraction()));
            }
            else if ((this._YParameterBiExp.IsChecked != null) && (bool)this._YParameterBiExp.IsChecked)
            {
                min = Math.Floor(min);
                max = Math.Ceiling(max);
                double range = meaObjects[0].Range;
                double negativeWidth = BaseDataRadialPage.FindAutoFitableNegWidth(range, min);
                this.currentState.Host.Model.Execute(new SetLogicleTransformOptionsAction(this.currentState.SheetItemSelection, measurementNames, min, max,
                    decade, negativeWidth, RadialMenuUtilities.IsNewInteraction()));
            }
        }
        #endregion

        /// <summary>
        /// Fills gateId and analysis from the input gate when there is one, otherwise from the
        /// first selected layer's data set. A ref value is written only when the needed engine id
        /// exists.
        /// </summary>
        public override void GetAnalysisInfo(ref int gateId, ref IComputeEngineAnalysis analysis)
        {
            if (CurrentInputGate == null)
            {
                // Without an input gate the data set gives the ungated id, and a data set with no
                // engine id leaves analysis as it was passed in.
                OverlayLayer overlayLayer = ((LayerWrapper)this._LayerListBox.SelectedItem).Layer;
                DataSet dataSet = overlayLayer.DataSetRef.DataSet;
                gateId = ComputeEngineConstants.Ungated;
                if (dataSet.EngineID != null)
                {
                    analysis = KaluzaComputeEngine.Current.Analyses[(int)dataSet.EngineID];
                }
            }
            else
            {
                // A gate with no engine id leaves both ref values unchanged.
                if (CurrentInputGate.EngineID == null)
                {
                    return;
                }
                int engId = (int)CurrentInputGate.EngineID;
                analysis = KaluzaComputeEngine.Current.Analyses[engId];
                // The same engine id indexes both the analyses and that analysis's gates, and the
                // gate id is read through IComputeEngineContainerItem.
                gateId = (analysis.Protocol.Gates[engId] as IComputeEngineContainerItem).Id;
            }
        }

    }
}
