/*
 * Code-behind for a control that configures overlay dot layers. It creates a view model from the
 * plot presenter and enables the add-layer button only while the layer count is below
 * OverlayLayerCollection.MaximumLayerCount. It refreshes the view model from the model when the
 * control loads. When a picker's color changes, the wrapper bound to that picker applies it, and
 * the picker's used colors are rebuilt from every layer of the overlay item owning the active
 * layer.
 */
using SELRODEX.Kaluza.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
  public partial class OverlayDotLayerConfigDisplay : UserControl
      {
    private OverlayDotLayerConfigVM _vm = null;
    private OverlayLayerSelection layerSelection;
    private ISheetItemHost host;

    public OverlayDotLayerConfigDisplay(PlotSheetItemPresenter presenter, OverlayLayerSelection activeLayer)
      {
      this.InitializeComponent();
      this._vm = new OverlayDotLayerConfigVM(presenter, this);
      this.DataContext = _vm;
      if (_vm.Layers.Count < OverlayLayerCollection.MaximumLayerCount)
        {
        this._AddLayerButton.IsEnabled = true;
        }
      else
        {
        this._AddLayerButton.IsEnabled = false;
        }
      layerSelection = activeLayer;
      host = presenter.Host;
      }

    private void Window_Loaded(Object sender, RoutedEventArgs e)
      {
      _vm.UpdateBaseOnModel();
      }

    private void OverlayLayerColorChanged(Object sender, SelectionChangedEventArgs e)
      {
      // Single throws unless the selection resolves to exactly one layer.
      OverlayLayer existingLayer = layerSelection.GetLayers(host.Model).Single();
      OverlaySheetItem owner = existingLayer.Owner.Owner;
      Common.ColorPicker senderObj = sender as Common.ColorPicker;
      if (senderObj != null)
        {
        OverlayDotLayerDataWrapper wrapper = senderObj.DataContext as OverlayDotLayerDataWrapper;
        wrapper.ChangeOverlayLayerColor();
        senderObj.UsedColors = owner.OverlayLayers.Select(layer => layer.FillColor);
        }
      e.Handled = true;
      }
    }
}
