/*
 * Runs the radial-menu page that edits overlay plots and their layers. Update stores the
 * SelectionState, shows layer options only for a single overlay, adapts visible controls to the
 * overlay's graphic type, and syncs the layer list and editors from the model. Editor and button
 * handlers turn user changes into model actions executed on the host. The shared _Updating flag
 * separates the two directions: while it is set, handlers ignore control changes that Update or
 * UpdateFromSelectedLayer make themselves, so refreshing the view never echoes edits back into the
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for OverlayColoringPage.xaml
    /// </summary>
    public partial class OverlayColoringPage : BaseColorRadialPage
    {
        SelectionState _CurrentState;
        /// <summary>
        /// Set only inside try/finally blocks while controls are filled from the model; every
        /// change handler returns early while it is true.
        /// </summary>
        private bool _Updating;
        
        /// <summary>
        /// Line style to image path, bound as the line-style combo box source; handlers read
        /// SelectedValue back as LineStyle, so the keys are what reach the model.
        /// </summary>
        private Dictionary<LineStyle, string> _LineStyleComboBoxDict = new Dictionary<LineStyle, string>();
        /// <summary>
        /// Thickness value to display text; handlers cast SelectedValue to double. Two settings
        /// with the same value would make Add throw during construction.
        /// </summary>
        private Dictionary<double, string> _LineThicknessComboBoxDict = new Dictionary<double, string>();

        /// <summary>
        /// Starts with no source; the lambdas match a layer to its wrapper by reference and create
        /// a new LayerWrapper for each layer.
        /// </summary>
        private UpdateableCollection<OverlayLayer, LayerWrapper> _LayerCollection = new UpdateableCollection<OverlayLayer, LayerWrapper>(
            null, (a, b) => a == b.Layer, a => new LayerWrapper(a));



        public UpdateableCollection<OverlayLayer, LayerWrapper> LayerCollection
        {
            get { return _LayerCollection; }
        }

        public OverlayColoringPage()
        {
            InitializeComponent();
            InitializePlotOptions();
            // Registered with handledEventsToo false, so any Button click bubbling up to the page
            // is marked handled and travels no further up the visual tree.
            AddHandler(Button.ClickEvent, new RoutedEventHandler(ButtonClicked), false);
        }

        private void LayerListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            UpdateFromSelectedLayer();
        }

        private void UpdateFromSelectedLayer()
        {
            // Editors show the first selected layer's values; with several layers selected, the
            // rest are not reflected.
            List<LayerWrapper> items = _LayerListBox.SelectedItems.Cast<LayerWrapper>().ToList();
            if (items.Count == 0)
            {
                // Without a selection, the parameter editors are hidden and both move buttons
                // disabled, since move actions need a layer.
                _LayerParameterBlock.Visibility = Visibility.Collapsed;
                _UpButton.IsEnabled = false;
                _DownButton.IsEnabled = false;
                return;
            }

            _UpButton.IsEnabled = true;
            _DownButton.IsEnabled = true;

            _LayerParameterBlock.Visibility = Visibility.Visible;
            try
            {
                // Guard set so assigning the editors below does not trigger the Set...Action
                // handlers with values the layer already holds.
                _Updating = true;
                _AlphaSlider.Value = items[0].Layer.Alpha;
                _CombLineStyle.SelectedValue = items[0].Layer.LineStyle;
                _CombLineThickness.SelectedValue = items[0].Layer.LineThickness;
                _ColorPicker.SelectedItem = items[0].Layer.FillColor;
            }
            finally
            {
                _Updating = false;
            }
        }

        private OverlayLayerSelection CreateLayerSelection()
        {
            // Builds a selection of every selected layer, unlike the editor handlers, which act on
            // SelectedItem alone.
            return OverlayLayerSelection.CreateOverlayLayerSelection(_LayerListBox.SelectedItems.Cast<LayerWrapper>().ConvertAll(a => a.Layer));
        }

        private void MoveButtonClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null || _Updating || _LayerListBox.SelectedItems.Count == 0)
            { return; }

            // Down moves a layer one index later (+1); any other sender, the up button, moves it
            // one earlier (-1).
            int indexDiff = sender == _DownButton ? 1 : -1;
            OverlayLayerSelection selectedLayer = CreateLayerSelection();

            _CurrentState.Host.Model.Execute(new MoveOverlayLayerAction(selectedLayer, indexDiff));
        }

        private void UpdateLayerCollection(OverlaySheetItem overlay)
        {
            // Read before the collection changes, because replacing or updating the source can
            // clear the list box selection.
            int selectedIndex = _LayerListBox.SelectedIndex;
            // A different overlay swaps the source wholesale; the same overlay only refreshes
            // existing wrappers.
            if (_LayerCollection.SourceCollection != overlay.OverlayLayers)
            {
                _LayerCollection.SourceCollection = overlay.OverlayLayers;
            }
            else
            {
                _LayerCollection.Update();
            }

            // Restores a selection near the old position: old index 5 with 3 layers left selects
            // index 2, and no previous selection (-1) selects index 0.
            if (_LayerCollection.Count > 0 && _LayerListBox.SelectedItems.Count == 0)
            {
                _LayerListBox.SelectedItem = _LayerCollection[Math.Max(0, Math.Min(selectedIndex, _LayerCollection.Count - 1))];
            }

            // Runs inside Update's _Updating guard, so these assignments reach the controls
            // without producing model actions.
            if (_LayerListBox.SelectedItem != null)
            {
                OverlayLayer layer = ((LayerWrapper)_LayerListBox.SelectedItem).Layer;
                _AlphaSlider.Value = layer.Alpha;
                _CombLineStyle.SelectedValue = layer.LineStyle;
                _CombLineThickness.SelectedValue = layer.LineThickness;
                _ColorPicker.SelectedItem = layer.FillColor;
            }
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        public override void Update(SelectionState state)
        {           
            _CurrentState = state;
            // The background component gets every state, including null, before the null check.
            _backgroundComponent.Update(state);
            if (_CurrentState == null)
            {
                return;
            }

            // Casts assume at least one selected item and that every selected item is an overlay.
            // The fold starts from the first item's alpha and then merges every item, the first
            // included.
            byte? alpha = ((OverlaySheetItem)_CurrentState.SheetItems[0].Item).Alpha;
            foreach (SheetItemNode node in _CurrentState.SheetItems)
            {
                alpha = RadialMenuUtilities.MergeValues(alpha, ((OverlaySheetItem)node.Item).Alpha);
            }
  
            try
            {
                _Updating = true;
                // Layer options are shown only for exactly one selected overlay; with several, the
                // layer list and editors are left as they were.
                _OverlayOptions.Visibility = (_CurrentState.SheetItems.Count == 1) ? Visibility.Visible : Visibility.Collapsed;

                if (_OverlayOptions.Visibility == System.Windows.Visibility.Visible)
                {
                    var overlayGraphicType = ((OverlaySheetItem)_CurrentState.SheetItems[0].Item).OverlayGraphicType;
                    // Each graphic type shows its own editor set: histograms show every editor
                    // with pattern colors, dots hide line settings but keep alpha, densities hide
                    // line settings and alpha. Other types leave the previous layout.
                    switch (overlayGraphicType)
                    {
                        case OverlayGraphicType.Histogram:
                            VisibleOverlayHistogram();
                            break;
                        case OverlayGraphicType.Density:
                            VisibleOverlayDensity();
                            break;
                        case OverlayGraphicType.Dot:
                            VisibleOverlayDot();
                            break;
                    }

                    UpdateLayerCollection((OverlaySheetItem)_CurrentState.SheetItems[0].Item);
                }
            }
            finally
            {
                _Updating = false;
            }
            
            // Called after the guard is cleared; it sets its own guard, so refreshing editors here
            // still sends no actions.
            UpdateFromSelectedLayer();
        }

        private void VisibleOverlayDensity()
        {
            _LineStyleText.Visibility = System.Windows.Visibility.Collapsed;
            _CombLineStyle.Visibility = System.Windows.Visibility.Collapsed;
            _LineWidthText.Visibility = System.Windows.Visibility.Collapsed;
            _CombLineThickness.Visibility = System.Windows.Visibility.Collapsed;
            _ColorPicker.Mode = Common.ColorMode.Colors;
            _AlphaGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void VisibleOverlayHistogram()
        {
            _LineStyleText.Visibility = System.Windows.Visibility.Visible;
            _CombLineStyle.Visibility = System.Windows.Visibility.Visible;
            _LineWidthText.Visibility = System.Windows.Visibility.Visible;
            _CombLineThickness.Visibility = System.Windows.Visibility.Visible;
            _ColorPicker.Mode = Common.ColorMode.ColorPatterns;
            _AlphaGrid.Visibility = System.Windows.Visibility.Visible;
        }

        private void VisibleOverlayDot()
        {
            _LineStyleText.Visibility = System.Windows.Visibility.Collapsed;
            _CombLineStyle.Visibility = System.Windows.Visibility.Collapsed;
            _LineWidthText.Visibility = System.Windows.Visibility.Collapsed;
            _CombLineThickness.Visibility = System.Windows.Visibility.Collapsed;
            _ColorPicker.Mode = Common.ColorMode.Colors;
            _AlphaGrid.Visibility = System.Windows.Visibility.Visible;
        }

        private void AlphaSliderValueChanged(object sender, RoutedEventArgs e)
        {
            // Acts only on SelectedItem, the first selected layer, even with several layers
            // selected.
            if (_Updating || _CurrentState == null || _LayerListBox.SelectedItem == null)
            { return; }

            OverlayLayer layer = ((LayerWrapper)_LayerListBox.SelectedItem).Layer;
            if (layer == null) { return; }

            // The cast truncates the slider's double, so 127.8 becomes 127. IsNewInteraction is
            // passed with each action.
            _CurrentState.Host.Model.Execute(new SetOverlayAlphaAction(OverlayLayerSelection.CreateOverlayLayerSelection(layer), (byte)_AlphaSlider.Value, RadialMenuUtilities.IsNewInteraction()));
        }

        private void LayerColorChanged(object sender, RoutedEventArgs e)
        {
            if (_Updating || _CurrentState == null || _LayerListBox.SelectedItem == null)
            { return; }

            // The handler is attached in code to the color picker's SelectionChanged, so any other
            // sender is ignored.
            ColorPicker colorPicker = sender as ColorPicker;
            if (colorPicker == null)
            { return; }


            OverlayLayer layer = ((LayerWrapper)_LayerListBox.SelectedItem).Layer;
            if (layer == null) { return; }

            // SelectedItem is cast to a nullable ColorPattern, so a cleared picker sends null as
            // the color.
            _CurrentState.Host.Model.Execute(new SetOverlayLayerColorAction(OverlayLayerSelection.CreateOverlayLayerSelection(layer), (ColorPattern?)colorPicker.SelectedItem, RadialMenuUtilities.IsNewInteraction()));
        }

        private void LayerLineStyleChanged(object sender, RoutedEventArgs e)
        {
            if (_Updating || _CurrentState == null || _LayerListBox.SelectedItem == null)
            { return; }
            
            OverlayLayer layer = ((LayerWrapper)_LayerListBox.SelectedItem).Layer;
            if (layer == null) { return; }

            _CurrentState.Host.Model.Execute(new SetOverlayLayerLineStyleAction(OverlayLayerSelection.CreateOverlayLayerSelection(layer), (LineStyle)_CombLineStyle.SelectedValue, RadialMenuUtilities.IsNewInteraction()));
        }

        private void LayerLineThicknessChanged(object sender, RoutedEventArgs e)
        {
            if (_Updating || _CurrentState == null || _LayerListBox.SelectedItem == null)
            { return; }

            OverlayLayer layer = ((LayerWrapper)_LayerListBox.SelectedItem).Layer;
            if (layer == null) { return; }

            _CurrentState.Host.Model.Execute(new SetOverlayLayerLineThicknessAction(OverlayLayerSelection.CreateOverlayLayerSelection(layer), (double)_CombLineThickness.SelectedValue, RadialMenuUtilities.IsNewInteraction()));
        }

        public void InitializePlotOptions()
        {
            //Add the dictionary keys and values
            _LineStyleComboBoxDict.Add(LineStyle.Solid, "/Kaluza.UI;Component/Common/Images/LineStyle/line.png");
            _LineStyleComboBoxDict.Add(LineStyle.Dash, "/Kaluza.UI;Component/Common/Images/LineStyle/dash.png");
            _LineStyleComboBoxDict.Add(LineStyle.Dot, "/Kaluza.UI;Component/Common/Images/LineStyle/dot.png");
            _LineStyleComboBoxDict.Add(LineStyle.DotDash, "/Kaluza.UI;Component/Common/Images/LineStyle/dashdot.png");


            _LineThicknessComboBoxDict.Add(Properties.Settings.Default.Overlay_Thickness_Value_1, Properties.Resources.Sheet_SetOverlayThicknessDisplayValue1);
            _LineThicknessComboBoxDict.Add(Properties.Settings.Default.Overlay_Thickness_Value_2, Properties.Resources.Sheet_SetOverlayThicknessDisplayValue2);
            _LineThicknessComboBoxDict.Add(Properties.Settings.Default.Overlay_Thickness_Value_3, Properties.Resources.Sheet_SetOverlayThicknessDisplayValue3);
            _LineThicknessComboBoxDict.Add(Properties.Settings.Default.Overlay_Thickness_Value_4, Properties.Resources.Sheet_SetOverlayThicknessDisplayValue4);

            //Bind data to combobox lineStyle
            _CombLineStyle.ItemsSource = _LineStyleComboBoxDict;
            _CombLineStyle.SelectedIndex = 0;

            //Bind data to combobox lineWidth
            _CombLineThickness.ItemsSource = _LineThicknessComboBoxDict;
            // Starts on the second thickness entry, while line style starts on the first; Update
            // later overwrites both from the selected layer.
            _CombLineThickness.SelectedIndex = 1;

            //add event
            _ColorPicker.SelectionChanged += new SelectionChangedEventHandler(LayerColorChanged);


        }

        private void ApplyToAll_Click(object sender, RoutedEventArgs e)
        {
            if (_Updating || _CurrentState == null || _LayerListBox.SelectedItem == null)
            { return; }

            OverlayLayer layer = ((LayerWrapper)_LayerListBox.SelectedItem).Layer;
            if (layer == null) { return; }

            // Copies the selected layer's alpha to every other layer in the list, one
            // SetOverlayAlphaAction per layer; the source layer is skipped because it already
            // holds that value.
            OverlaySheetItem overlayItem = ((OverlaySheetItem)_CurrentState.SheetItems[0].Item);

            foreach (LayerWrapper layerWrapper in _LayerListBox.Items)
            {
                if (layerWrapper.Layer == layer) continue;

                _CurrentState.Host.Model.Execute(new SetOverlayAlphaAction(OverlayLayerSelection.CreateOverlayLayerSelection(layerWrapper.Layer), (byte)_AlphaSlider.Value, RadialMenuUtilities.IsNewInteraction()));
            }
        }


    }




    /// <summary>
    /// Wraps one overlay layer for the list box, exposing a generated title and a swatch that
    /// Update refreshes.
    /// </summary>
    public class LayerWrapper : IUpdateable, System.ComponentModel.INotifyPropertyChanged
    {
        public LayerWrapper(OverlayLayer layer)
        {
            Layer = layer;
            Swatch = new LayerSwatch(layer);

            // PrettyName starts null, so this first Update sets the title unless
            // GenerateLayerTitle returns null.
            Update();
        }

        public OverlayLayer Layer { get; private set; }
        public string PrettyName { get; private set; }
        public LayerSwatch Swatch { get; private set; }

        public void Update()
        {
            string newName = LabelUtilities.GenerateLayerTitle(Layer);
            // PropertyChanged fires only when the title actually changes; the swatch is refreshed
            // on every call whether or not the name changed.
            if (!String.Equals(newName, PrettyName))
            {
                PrettyName = newName;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("PrettyName"));
                }
            }
            Swatch.SetLayer(Layer);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
