/*
 * Renders one sheet item to a bitmap outside any window. The item's element is wrapped with a stub
 * host and placed in a Border set to the Standard font theme. Loaded events are raised by hand,
 * then the element is measured, arranged, the dispatcher is pumped at Loaded priority, and the
 * result is drawn into a RenderTargetBitmap at DPI. The logical size is kept in RenderedSize in
 * inches, then Unloaded is raised and the element is detached from the Border.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SizeF = System.Drawing.SizeF;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
  public class SheetItemImageRenderer
  {
    /// <summary>
    /// Pixels per logical unit, equal to DPI / 96; a DPI of 300 gives 3.125, so an item 200 units
    /// wide becomes 625 pixels.
    /// </summary>
    private double Scale = 1;
    private double _DPI = 96;
    public double DPI
    {
      get
      {
        return _DPI;
      }
      set
      {
        // A value close to the current DPI leaves both fields unchanged.
        if (!DPI.AreClose(value))
        {
          _DPI = value;
          Scale = DPI / 96;
        }
      }
    }
    
    public SizeF RenderedSize { get; private set; }
    
    public RenderTargetBitmap RenderSheetItem(SheetItemNode node)
    {
      var renderingHost = new RenderingHost(node);

      using(var wrapper = new RegularNodeWrapper(node, renderingHost))
      {
        wrapper.Presenter.IsSheetItemDisplayed = true;
        wrapper.Update();

        var border = new Border { Child = wrapper.Element}; // Needed in case font theme conflicts with edited one
        var root = border;
        root.SetValue(Themes.FontThemeProperty, FontThemes.Standard);
        Load(root);
        // Report items are measured at their scaled size; other items are measured without limits.
        var measureSize = (node.Sheet is ReportSheet) ? new Size(wrapper.ScaledWidth, wrapper.ScaledHeight) : SheetItemPanel.InfiniteSize;
        root.MeasureWithComputedData(measureSize);
        var desiredSize = root.DesiredSize;
        // The larger of the desired size and the scaled size is used in each dimension.
        var finalSize = new Size(Math.Max(desiredSize.Width, wrapper.ScaledWidth), Math.Max(root.DesiredSize.Height, wrapper.ScaledHeight));
        root.Arrange(new Rect(new Point(0, 0), finalSize));
        CommonExtensionMethods.DoEvents(Dispatcher.CurrentDispatcher, DispatcherPriority.Loaded);
        // Rounding up keeps a partial pixel instead of clipping it.
        int width = (int)Math.Ceiling(root.RenderSize.Width * Scale);
        int height = (int)Math.Ceiling(root.RenderSize.Height * Scale);
        var image = new RenderTargetBitmap(width, height, DPI, DPI, PixelFormats.Pbgra32);
        try
        {
          image.Render(root);

        }
        catch (Exception e)
        {
          // Any failure while rendering is wrapped with the save-as-image message.
          throw new KaluzaException(SheetMessages.SaveAsImageError, e);
        }
        // The logical size, not the pixel size, converted to inches.
        RenderedSize = new SizeF((float)root.RenderSize.Width.UnitsToInches(), (float)root.RenderSize.Height.UnitsToInches());
        Unload(root);
        // Detaches the element from the Border; the wrapper itself is disposed by the using block.
        border.Child = null;
        return image;
      }
    }

    public static RenderTargetBitmap RenderSheetItem(SheetItemNode node, double dpi)
    {
      var renderer = new SheetItemImageRenderer{ DPI = dpi };
      return renderer.RenderSheetItem(node);
    }

    /// <summary>
    /// Raises LoadedEvent on every UIElement in the tree, because the tree is never shown in a
    /// window.
    /// </summary>
    private static void Load(DependencyObject obj)
    {
      obj.WalkVisualTree(a =>
      {
        var ia = a as UIElement;
        if (ia != null)
          ia.RaiseEvent(new RoutedEventArgs(FrameworkElement.LoadedEvent, ia));
      });
    }
    
    private static void Unload(DependencyObject obj)
    {
      obj.WalkVisualTree(a =>
      {
        var ia = a as UIElement;
        if (ia != null)
          ia.RaiseEvent(new RoutedEventArgs(FrameworkElement.UnloadedEvent, ia));
      });
    }
    
    /// <summary>
    /// Minimal host for rendering: selection tool, Print mode, scale 1, no transform and no
    /// adorner, with Invalidate doing nothing. The sheet, entry and model are taken from the node.
    /// </summary>
    private class RenderingHost : ISheetItemHost
    {
      public RenderingHost(SheetItemNode node)
      {
        Sheet = node.Sheet;
        WorklistEntry = node.Item.Protocol.Owner;
        // Position of the entry within its owner collection.
        WorklistEntryIndex = WorklistEntry.Owner.IndexOf(WorklistEntry);
        Model = WorklistEntry.Analysis.Model;
      }
      
      public SheetTool CurrentSheetToolType
      {
        get { return SheetTool.Selection; }
      }

      public InteractionMode InteractionMode
      {
        get { return InteractionMode.Print; }
      }

      public AnalysisModel Model
      {
        get; private set;
      }

      public bool IsModelValid
      {
        get
        {
          return Model != null;
        }
      }

      public Model.Sheet Sheet
      {
        get; private set;
      }

      public WorklistEntry WorklistEntry
      {
        get; private set;
      }

      public int WorklistEntryIndex
      {
        get; private set;
      }

      public double ScaleFactor
      {
        get { return 1.0; }
      }

      public ScaleTransform ScaleTransform
      {
        get { return null; }
      }
      
      public Adorner CreateSelectionAdorner(Sheet.SheetItems.BaseSheetItemView itemView)
      {
        return null;
      }

      public void Invalidate() { }
      
      public bool ResetToDefaultTool()
      {
        return true;
      }
    }
  }
}
