/*
 * Lays out one printed page of a flow sheet and returns the first node that did not fit, so a
 * caller can call Load again with that node for the next page. Items are placed left to right in
 * rows, each one measured, shrunk when too big for the page, and wrapped to a new row when the
 * current row is full. In DataSet grouping mode, AddGroupHeader opens a new header whenever an
 * item's dataset index changes, and OnRender draws those headers with a separator bar. Load resets
 * the layout cursor fields and AddGroupHeader moves them, so the two share that state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
  public class FlowPrintCanvas : PrintCanvas
  {
    /// <summary>
    /// Applied on each side, so the usable area is Width minus 150 by Height minus 26 (see Load).
    /// </summary>
    private const double FlowWidthMargin = 75;
    private const double FlowHeightMargin = 13;
    private const double Spacing = 6;
    private const double DataSetGroupingSpacing = 15;
    private const double QCTitleSpacing = 15;
    /// <summary>
    /// Filled when AddGroupHeader closes a group and when Load closes the last group of the page;
    /// OnRender reads it.
    /// </summary>
    private readonly List<DataSetGroup> _DataSetGroups = new List<DataSetGroup>();
    private readonly PlotSheet _Sheet;
    /// <summary>
    /// Layout cursor: X position within the current row, measured from the usable area's left edge.
    /// </summary>
    private double CurrentX;
    /// <summary>
    /// Top of the current row; it starts below the header text rows.
    /// </summary>
    private double CurrentY;
    /// <summary>
    /// Height of the tallest item in the current row; zero means the row is still empty.
    /// </summary>
    private double CurrentLineHeight;
    /// <summary>
    /// The header being filled; it is null when no group is open.
    /// </summary>
    private DataSetGroup CurrentGroup;

    public FlowPrintCanvas(PlotSheet sheet, WorklistEntry entry, AnalysisModel model, Size size)
      : base(sheet, entry, model, size)
    {
      Width = size.Width;
      Height = size.Height;
      Margin = new Thickness(FlowWidthMargin, FlowHeightMargin, FlowWidthMargin, FlowHeightMargin);
      _Sheet = sheet;
    }

    public SheetItemNode Load(SheetItemNode node, int pageNumber)
    {
      SetStartAndEndText(pageNumber);
      // Usable area after margins and the start and end text rows; for example, a width of 850
      // gives 700.
      var size = new Size(Width - (2 * FlowWidthMargin), Height - (2 * FlowHeightMargin) - _StartTextRow1.Height - _StartTextRow2.Height - _EndText.Height);
      CurrentX = 0;
      CurrentY = _StartTextRow1.Height + _StartTextRow2.Height;
      CurrentLineHeight = 0;

      // QC mode reserves room for a title above the items.
      if (Model.IsQCMode)
      {
        size.Height -= QCTitleSpacing;
        CurrentY += QCTitleSpacing;
      }

      // Headers are used only in DataSet grouping mode and only when there is something to print.
      var includeDataSetGroupingHeaders = _Sheet.GroupingMode == GroupingMode.DataSet && node != null;

      CurrentGroup = null;

      // The first header of a page is always created, and it is marked as continued when the
      // previous node is in the same dataset.
      if (includeDataSetGroupingHeaders)
        AddGroupHeader(node, true);

      // The loop ends when the nodes run out or an item does not fit; node then points at the
      // first unplaced item, which is returned.
      while (node != null)
      {
        var wrapper = new RegularNodeWrapper(node, this);
        wrapper.Presenter.IsSheetItemDisplayed = true;
        wrapper.Update();

        // If white backgrounds are required, update now
        var plotView = wrapper.Element.FindVisualChild<PlotSheetItemView>();
        if (plotView != null && Settings.Default.User_Options_PrintWhiteBackground)
        {
          plotView.PlotDisplay.PlotSurface.UpdatePlotSurfaceDisplay(false, node.Item.TextFormat); // Plot text will be the same as overlay text so use that
        }

        // Add to canvas in order to measure
        Children.Add(wrapper.Element);

        // If legend plot, the offset of the payload needs to be set, because the plot is not updated
        if (plotView != null && plotView.PlotDisplay.PlotSurface.PlotLayer is LegendPlot)
        {
          var legend = plotView.PlotDisplay.PlotSurface.PlotLayer as LegendPlot;
          var item = node.Item as StatisticsSheetItem;
          if (item != null)
            legend.SetCanvasOffset(item.Offset);
        }

        // Force SheetItem to load, so visual tree elements are fully realised and sized correctly
        TriggerLoadedEvent(wrapper.Element);
        wrapper.Element.MeasureWithComputedData(SheetItemPanel.InfiniteSize);

        // The larger of the item's scaled size and its measured desired size is used.
        var width = Math.Max(wrapper.ScaledWidth, wrapper.Element.DesiredSize.Width);
        var height = Math.Max(wrapper.ScaledHeight, wrapper.Element.DesiredSize.Height);

        // AddGroupHeader returns true only on a dataset change, after it has closed the previous
        // group and moved CurrentY below the new header. If the item then cannot fit, the new
        // header is dropped and the item starts the next page.
        if (includeDataSetGroupingHeaders && AddGroupHeader(node, false))
        {
          // If adding this item will take it beyond the vertical maximum, start a new page
          if ((CurrentY + height) > size.Height)
          {
            CurrentGroup = null;
            Children.Remove(wrapper.Element);
            wrapper.Dispose();
            break;
          }
        }

        // With headers on, the item height is capped so the item fits under a header name plus
        // spacing.
        var maxItemHeight = (includeDataSetGroupingHeaders) ? size.Height - CurrentGroup.Name.Height - QCTitleSpacing : size.Height;
        // Scale item if too wide
        if ((width > size.Width) || (height > maxItemHeight))
        {
          // Scale to fit page
          var scaleX = size.Width / width;
          var scaleY = maxItemHeight / height;
          var scaleXY = Math.Min(scaleX, scaleY);

          // Only scale wrappers if they wouldn't be too small
          // If a wrapper would be too small, just treat it as an oversize item, and leave it unscaled
          if (((scaleXY * 100) > SELRODEX.Kaluza.Model.Sheet.MinimumZoom))
          {
            wrapper.Element.LayoutTransform = new ScaleTransform(scaleXY, scaleXY);
            width *= scaleXY;
            height *= scaleXY;
          }
          else
          {
            // The item is left unscaled, re-measured against the page size, and may overflow the
            // page.
            wrapper.Element.Measure(size);
            var oversize = wrapper.Element.DesiredSize;
            width = oversize.Width;
            height = wrapper.Element.DesiredSize.Height;
          }
        }

        // If after first item and not first on a line
        if (!CurrentLineHeight.IsZero())
        {
          // If new item will be on next line
          if ((CurrentX + width).GreaterThan(size.Width))
          {
            // Update current state to next line
            CurrentY += CurrentLineHeight + Spacing;
            CurrentX = 0;
            CurrentLineHeight = 0;
          }

          // If  item not will fit vertically
          if ((CurrentY + height).GreaterThan(size.Height))
          {
            Children.Remove(wrapper.Element);
            wrapper.Dispose();
            break;
          }
        }

        // The position is relative to the usable area, below the start text.
        wrapper.Rectangle = new Rect(CurrentX, CurrentY, width, height);
        Wrappers.Add(wrapper);

        CurrentX += width + Spacing;
        if (height > CurrentLineHeight)
          CurrentLineHeight = height;

        node = node.NextNode;
      }

      // Closes the final group so that OnRender draws it.
      if (includeDataSetGroupingHeaders && CurrentGroup != null)
        _DataSetGroups.Add(CurrentGroup);

      // Passes the placed Wrappers to the base class Load once the page is fully laid out.
      Load();
      return node;
    }

    /// <summary>
    /// Returns false when the item belongs to the current group. Otherwise it closes that group,
    /// starts a new row with extra spacing and builds the header. A dataset index of int.MaxValue
    /// gives the "other" header with an empty event count, and other indexes are shown one-based.
    /// </summary>
    private bool AddGroupHeader(SheetItemNode node, bool firstHeader)
    {
      var useThousands = Settings.Default.User_Options_Statistics_Integer_UseThousandsSeparator; // method wide use value, can't change during printing etc
      var headerTemplate = useThousands ? Properties.Resources.Sheet_DataSetGroupingHeaderWithThousands : Properties.Resources.Sheet_DataSetGroupingHeaderWithoutThousands;
      var myDataSetIndex = node.Item.GetDataSetIndex();
      if (!firstHeader && myDataSetIndex == CurrentGroup.DataSetIndex)
        return false;

      if (!firstHeader)
      {
        CurrentY += CurrentLineHeight + Spacing + DataSetGroupingSpacing;
        CurrentX = 0;
        CurrentLineHeight = 0;
        _DataSetGroups.Add(CurrentGroup);
      }

      var headerText = (myDataSetIndex != int.MaxValue) ? string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_GroupByDataSetHeader, myDataSetIndex + 1,
        WorklistEntry.Children[myDataSetIndex].DataSet.DisplayName) : Properties.Resources.Sheet_DataSetGroupingHeaderOther;
      var eventCount = (myDataSetIndex != int.MaxValue) ? string.Format(CultureInfo.CurrentCulture, headerTemplate, WorklistEntry.Children[myDataSetIndex].DataSet.EventCount) : string.Empty;
      // Only the first header on a page can be a continuation of the previous page's group.
      if (firstHeader && node.PreviousNode != null && node.PreviousNode.Item.GetDataSetIndex() == myDataSetIndex)
        headerText = headerText + Properties.Resources.Sheet_DataSetGroupingContinued;

      // The header uses the error brush when the dataset's display name has an error.
      var inError = myDataSetIndex != int.MaxValue && WorklistEntry.Children[myDataSetIndex].DataSet.DisplayNameError != null;
      CurrentGroup = new DataSetGroup
      {
        YPos = CurrentY,
        DataSetIndex = myDataSetIndex,
        Name = PrintCanvas.MakeFormattedText(headerText, inError ? ErrorTextBrush : TextBrush),
        EventCount = PrintCanvas.MakeFormattedText(eventCount, TextBrush),
      };

      // Moves the cursor below the header so the group's items start under it.
      CurrentY += DataSetGroupingSpacing + CurrentGroup.Name.Height;
      return true;
    }

    protected override void OnRender(DrawingContext dc)
    {
      base.OnRender(dc);
      // The start and end texts are centred using the clip width; the end text sits at the bottom
      // edge.
      dc.DrawText(_StartTextRow1, new Point((VisualClip.Bounds.Width - _StartTextRow1.Width) / 2, 0));
      dc.DrawText(_StartTextRow2, new Point((VisualClip.Bounds.Width - _StartTextRow2.Width) / 2, _StartTextRow1.Height));
      dc.DrawText(_EndText, new Point((VisualClip.Bounds.Width - _EndText.Width) / 2, VisualClip.Bounds.Height - _EndText.Height));

      if (_DataSetGroups == null || _DataSetGroups.Count <= 0)
        return;

      foreach (var group in _DataSetGroups)
      {
        // The name is drawn at x 10, with the event count right after it. The bar is 4 units tall,
        // 3 units below the name, and runs across the full width.
        dc.DrawText(group.Name, new Point(10, group.YPos));
        dc.DrawText(group.EventCount, new Point(group.Name.Width + 10, group.YPos));
        // Draw group line
        dc.DrawRectangle(PlotSheetSeparatorLineBrush, null, new Rect(2, group.YPos + group.Name.Height + 3, Math.Max(0, RenderSize.Width - 2), 4));
      }
    }
  }
}
