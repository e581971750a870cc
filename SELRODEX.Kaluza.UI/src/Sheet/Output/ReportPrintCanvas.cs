using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
  /// <summary>
  /// Places report items at their fixed positions: master items on every page, then the items
  /// assigned to this page.
  /// </summary>
  internal class ReportPrintCanvas : PrintCanvas
  {
    private readonly ReportSheet _Sheet;
    private bool _isComposite;
    private readonly double Spacing = 34;

    public ReportPrintCanvas(ReportSheet sheet, WorklistEntry entry, AnalysisModel model, Size size, bool isComposite)
      : base(sheet, entry, model, size)
    {
      _Sheet = sheet;
      _isComposite = isComposite;
    }

    /// <summary>
    /// pageOfTotal is the page within this report, while pageNumber is the number printed in the
    /// header and footer; they differ only in composite output.
    /// </summary>
    public void Load(int pageOfTotal, int totalPages, int pageNumber)
    {
      // Composite pages may run past totalPages, so the upper bound is checked only for simple
      // output.
      ValidPageNumber(pageOfTotal, totalPages, _isComposite);
      SetStartAndEndText(pageNumber);
      foreach (var node in _Sheet.MasterNodes)
      {
        var wrapper = new RegularNodeWrapper(node, this);
        wrapper.Presenter.IsSheetItemDisplayed = true;
        wrapper.Update();

        // If white backgrounds are required, update now
        var plotView = wrapper.Element.FindVisualChild<PlotSheetItemView>();
        if (plotView != null && Properties.Settings.Default.User_Options_PrintWhiteBackground)
        {
          plotView.PlotDisplay.PlotSurface.UpdatePlotSurfaceDisplay(false, node.Item.TextFormat); // Plot text will be the same as overlay text so use that
        }

        // Adding comes before the load and measure steps so the element is in the canvas tree when
        // they run.
        AddNode(pageOfTotal, totalPages, _isComposite, wrapper);

        // Force SheetItem to load, so visual tree elements are fully realised and sized correctly
        TriggerLoadedEvent(wrapper.Element);
        // Items are measured at their stored size rather than unbounded, since report layout is
        // fixed.
        wrapper.Element.MeasureWithComputedData(new Size(wrapper.BaseWidth, wrapper.BaseHeight)); // Pass node width and height
      }

      // After the master items are loaded, load the items that belong to this page
      foreach (var node in _Sheet.Where(node => node.Item.Page == pageOfTotal))
      {
        var wrapper = new RegularNodeWrapper(node, this);
        wrapper.Presenter.IsSheetItemDisplayed = true;
        wrapper.Update();

        // If white backgrounds are required, update now
        var plotView = wrapper.Element.FindVisualChild<PlotSheetItemView>();
        if (plotView != null && Properties.Settings.Default.User_Options_PrintWhiteBackground)
        {
          plotView.PlotDisplay.PlotSurface.UpdatePlotSurfaceDisplay(false, node.Item.TextFormat); // Plot text will be the same as overlay text so use that
        }

        AddNode(pageOfTotal, totalPages, _isComposite, wrapper);

        // Force SheetItem to load, so visual tree elements are fully realised and sized correctly
        TriggerLoadedEvent(wrapper.Element);
        wrapper.Element.MeasureWithComputedData(new Size(wrapper.BaseWidth, wrapper.BaseHeight)); // Pass node width and height
      }

      // Once the page is fully defined, call the base Load
      Load();
    }

    private static void ValidPageNumber(int simplePageNumber, int totalPages, bool isComposite)
    {
      // Invalid page count is fatal error. Kaluza can't save reports 
      if (totalPages < 0)
        throw new ArgumentOutOfRangeException("totalPages");
      if (simplePageNumber < 0)
        throw new ArgumentOutOfRangeException("simplePageNumber");
      if (!isComposite && simplePageNumber >= totalPages)
        throw new ArgumentOutOfRangeException("simplePageNumber");
    }

    /// <summary>
    /// Composite output skips page number items entirely; otherwise they are given the one-based
    /// current page and the total.
    /// </summary>
    private void AddNode(int pageNumber, int totalPages, bool isComposite, RegularNodeWrapper rnw)
    {
      if (isComposite)
      {
        // The Page numbers sheets item and the end of the page has already been looped once, so ignore it now
        var pageNumberPresenter = rnw.Presenter as PageNumberSheetItemPresenter;
        if (pageNumberPresenter != null) return;
      }
      else
      {
        // Set actual total-pages and current-pages number on the Page Number Sheet Item view
        rnw.Instance.UpdatePageNumberInfo(pageNumber + 1, totalPages);
      }

      Wrappers.Add(rnw);
      Children.Add(rnw.Element);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
      foreach (RegularNodeWrapper w in Wrappers)
      {
        // Each item keeps its stored position; its size is the larger of its measured size and its
        // scaled stored size.
        w.Rectangle = new Rect(w.XPos, w.YPos, Math.Max(w.Element.DesiredSize.Width, w.ScaledWidth), Math.Max(w.Element.DesiredSize.Height, w.ScaledHeight));
      }
      return availableSize;
    }

    protected override void OnRender(DrawingContext dc)
    {
      base.OnRender(dc);
      if (_isComposite)
      {
        // Composite pages draw header and footer text inset by Spacing from the top and bottom
        // edges.
        dc.DrawText(_StartTextRow1, new Point((Width - _StartTextRow1.Width) / 2, Spacing));
        dc.DrawText(_StartTextRow2, new Point((Width - _StartTextRow2.Width) / 2, Spacing + _StartTextRow1.Height));
        dc.DrawText(_EndText, new Point((Width - _EndText.Width) / 2, Height - _EndText.Height - Spacing));
      }
    }
  }
}
