/*
 * Lays out sheet items left to right in wrapping rows, and when the plot sheet groups by data set,
 * opens a new headed section whenever one item's data set index differs from the previous item's.
 * MeasureFlowPanel computes every item's Rectangle, the group list and the content Extent.
 * ArrangeOverride then updates which items are displayed, clamps scrolling through the base class
 * and arranges the items shifted by the scroll offsets. OnRender draws the group headers from the
 * same group list. GetItemRectanglesForDataSet and the static HitTest together turn a point into
 * an item position within one group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Resources;

namespace SELRODEX.Kaluza.UI.Sheet
{
    public class FlowPanel : SheetItemPanel
    {
        #region Properties

        /// <summary>
        /// Vertical gap around each data set header; with a header 20 high, a group's first items
        /// sit 15 + 20 = 35 below the header's top.
        /// </summary>
        public const double DataSetGroupingSpacing = 15;

        #region ItemMargin Property

        /// <summary>
        /// Gap between neighbouring items and from the panel's left and top edges; item rectangles
        /// are also inflated by it for hit testing.
        /// </summary>
        public override double ItemMargin
        {
            get { return 7.0; }
        }

        #endregion
        #region RetainScrollArea Property

        /// <summary>
        /// True lets the base class clamp the offset to the extent less two line sizes rather than
        /// less the viewport, so content can scroll until only a short strip remains in view.
        /// </summary>
        protected override bool RetainScrollArea
        {
            get { return true; }
        }

        #endregion

        #endregion

        /// <summary>
        /// Content taller than this height on the previous measure is taken to mean the vertical
        /// scroll bar is already showing.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return this.MeasureFlowPanel(availableSize, this.Extent.Height > availableSize.Height);
        }
        /// <summary>
        /// Rebuilds _DataSetGroups on every call. The flag argument keeps the scroll bar retry at
        /// the end from narrowing the width more than once.
        /// </summary>
        internal Size MeasureFlowPanel(Size availableSize, bool isVerticalScrollBarVisible)
        {
            if (this.SheetParent == null)
                return availableSize;

            _DataSetGroups.Clear();
            var sheet = this.SheetParent.Presenter.Sheet as PlotSheet;
            // Grouping needs at least one item and one data set entry, because the first item's
            // group is opened before the loop.
            bool IsGroupByDataSet = sheet.GroupingMode == GroupingMode.DataSet && this.Items.Count > 0 && this.Entry.Children.Count > 0;
            // The cursor for the next item's top-left corner, the tallest item in the current row,
            // and the furthest row end so far, which becomes the extent width.
            double x = this.ItemMargin;
            double y = this.ItemMargin;
            double maxYPosInRow = 0;
            double width = 0.0;
            int currentIndex = 0;
            //dataset info;            
            DataSetGroup currentGroup = null;
            int dsIndex = -1;
            FontTheme ft = null;
            Typeface tf = null;
            string eventCountFormat = Properties.Settings.Default.User_Options_Statistics_Integer_UseThousandsSeparator ? SELRODEX.Kaluza.UI.Properties.Resources.Sheet_DataSetGroupingHeaderWithThousands : SELRODEX.Kaluza.UI.Properties.Resources.Sheet_DataSetGroupingHeaderWithoutThousands;
            // The first item's group is opened here so that the loop only has to detect changes of
            // data set index.
            if (IsGroupByDataSet)
            {
                ft = Themes.FindFontTheme(FontThemes.Heading);
                tf = new Typeface(ft.FontFamily, ft.FontStyle, ft.FontWeight, FontStretches.Normal);
                dsIndex = GetDataSetIndex(this.Items[currentIndex].Presenter);
                // int.MaxValue marks items with no data set: their group gets the shared 'other'
                // heading and no event count, and Entry is not read. Otherwise the heading shows
                // the one-based index and the data set name.
                var dsName = (dsIndex != int.MaxValue) ? string.Format(System.Globalization.CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Sheet_GroupByDataSetHeader, dsIndex + 1, this.Entry.Children[dsIndex].DataSet.DisplayName) : UI.Properties.Resources.Sheet_DataSetGroupingHeaderOther;
                var dsCntText = (dsIndex != int.MaxValue) ? string.Format(System.Globalization.CultureInfo.CurrentCulture, eventCountFormat, this.Entry.Children[dsIndex].DataSet.EventCount) : string.Empty;
                // A data set with a display name error gets its heading in the error brush; the
                // event count keeps the normal brush.
                bool hasDatasetError = (dsIndex != int.MaxValue && this.Entry.Children[dsIndex].DataSet.DisplayNameError != null);
                currentGroup = new DataSetGroup
                {
                    StartIndex = currentIndex,
                    YPos = y,
                    DataSetIndex = dsIndex,
                    Name = new FormattedText(dsName, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, tf, ft.FontSize, 
                        hasDatasetError ? this._ErrorTextBrush : _TextBrush),
                    EventCount = new FormattedText(dsCntText, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, tf, ft.FontSize, _TextBrush)
                };                              
                y += DataSetGroupingSpacing + currentGroup.Name.Height;
            }
            foreach (RegularNodeWrapper item in this.Items)
            {
                // Measure the item's size.
                item.Element.Measure(InfiniteSize);

                // The larger of the scaled size and the unconstrained desired size is used on each
                // axis.
                Size size = new Size(
                    Math.Max(item.ScaledWidth, item.Element.DesiredSize.Width),
                    Math.Max(item.ScaledHeight, item.Element.DesiredSize.Height));

                if (IsGroupByDataSet)
                {
                    dsIndex = GetDataSetIndex(item.Presenter);
                    // Any change of index closes the current group, so data sets that are not
                    // contiguous in Items produce several groups with the same DataSetIndex.
                    if (dsIndex != currentGroup.DataSetIndex)
                    {
                        // Finishes the current row, then leaves a margin plus the grouping spacing
                        // before the next header.
                        y += (maxYPosInRow + this.ItemMargin + DataSetGroupingSpacing);
                        x = this.ItemMargin;
                        maxYPosInRow = 0;
                        currentGroup.EndIndex = currentIndex - 1;
                        _DataSetGroups.Add(currentGroup);
                        var dsName = (dsIndex != int.MaxValue) ? string.Format(System.Globalization.CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Sheet_GroupByDataSetHeader, dsIndex + 1, this.Entry.Children[dsIndex].DataSet.DisplayName) : UI.Properties.Resources.Sheet_DataSetGroupingHeaderOther;
                        var dsCntText = (dsIndex != int.MaxValue) ? string.Format(System.Globalization.CultureInfo.CurrentCulture, eventCountFormat, this.Entry.Children[dsIndex].DataSet.EventCount) : string.Empty;
                        bool hasDatasetError = (dsIndex != int.MaxValue && this.Entry.Children[dsIndex].DataSet.DisplayNameError != null);
                        currentGroup = new DataSetGroup
                        {
                            StartIndex = currentIndex,
                            YPos = y,
                            DataSetIndex = dsIndex,
                            Name = new FormattedText(dsName, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, tf, ft.FontSize,
                                hasDatasetError ? this._ErrorTextBrush : _TextBrush),
                            EventCount = new FormattedText(dsCntText, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, tf, ft.FontSize, _TextBrush)
                        };
                        
                        y += currentGroup.Name.Height + DataSetGroupingSpacing;
                    }                   
                }
                // Wraps when the item plus its trailing margin would pass the available width.
                // Example with margin 7 and width 300: items 100 wide go at x = 7 and x = 114,
                // leaving x at 221; the third needs 221 + 100 + 7 = 328 > 300, so it starts a new
                // row at x = 7.
                if (x + size.Width + this.ItemMargin > availableSize.Width)
                {
                    // Go to the next row
                    y += maxYPosInRow + this.ItemMargin;
                    x = this.ItemMargin;
                    maxYPosInRow = 0;
                }
                // Stored in content coordinates; scroll offsets are subtracted only when arranging
                // and checking visibility.
                item.Rectangle = new Rect(x, y, size.Width, size.Height);

                x += size.Width + this.ItemMargin;
                if (x > width)
                    width = x;

                if (size.Height > maxYPosInRow)
                    maxYPosInRow = size.Height;

                currentIndex++;
            }            
            // No later index change closes the last group, so it is closed here.
            if (IsGroupByDataSet)
            {
                currentGroup.EndIndex = currentIndex - 1;
                _DataSetGroups.Add(currentGroup);               
            }            
            // Increment by one row to accommodate the last row.
            y += maxYPosInRow + this.ItemMargin;

            // Deal with vertical scroll bar.
            if (y > availableSize.Height && !isVerticalScrollBarVisible && width > availableSize.Width - SystemParameters.VerticalScrollBarWidth && availableSize.Width >= SystemParameters.VerticalScrollBarWidth)
            {
                // Content overflows vertically, no scroll bar was assumed, and the rows would not
                // fit beside one. Measure again with the bar's width removed and the flag set, so
                // this retry happens at most once.
                availableSize.Width -= SystemParameters.VerticalScrollBarWidth;
                return this.MeasureFlowPanel(availableSize, true);
            }
            else
            {
                // The returned size is clipped to the extent, so the panel never asks for more
                // room than its content fills.
                this.Extent = new Size(width, y);
                availableSize.Width = Math.Min(availableSize.Width, this.Extent.Width);
                availableSize.Height = Math.Min(availableSize.Height, this.Extent.Height);
                return availableSize;
            }
        }

        /// <summary>
        /// For a given dataset index, returns the item rects of the items in the group
        /// along with the index of the starting item in the Nodes collection.
        /// Method is valid only if grouping mode is dataset.
        /// </summary>
        public IList<Rect> GetItemRectanglesForDataSet(int dsIndex, out int indexOffset)
        {
            // Only the first group with a matching index is used. indexOffset is that group's
            // StartIndex, so HitTest results map back to positions in Items.
            var itemRects = new List<Rect>();
            indexOffset = 0;
            if (this._DataSetGroups == null || _DataSetGroups.Count == 0)
                return itemRects;            
            DataSetGroup firstGroup = null;
            foreach (var group in this._DataSetGroups)
            {
                if (group.DataSetIndex == dsIndex)
                {
                    firstGroup = group;
                    break;
                }
            }
            if (firstGroup == null)
                return itemRects;
            indexOffset = firstGroup.StartIndex;
            for (int i = firstGroup.StartIndex; i <= firstGroup.EndIndex; ++i)
            {
                var rect = this.Items[i].Rectangle;
                rect.Inflate(this.ItemMargin, this.ItemMargin);
                itemRects.Add(rect);
            }
            return itemRects;
        }

        /// <summary>
        /// Returns the offset index of the first rectangle containing the point, or else of the one
        /// with the nearest centre, the earlier one winning ties. If the nearest is the last
        /// rectangle and the point lies right of its centre, it returns one past the end. Example:
        /// three rectangles, offset 4, point right of the last centre gives 3 + 4 = 7. An empty
        /// list gives -1.
        /// </summary>
        public static int HitTest(Point point, IList<Rect> itemRects, int rectIndexOffset)
        {
            if (itemRects.Count == 0)
                return -1;

            for (int index = 0; index < itemRects.Count; ++index)
            {
                if (itemRects[index].Contains(point))
                    return index + rectIndexOffset;
            }

            // Didn't hit a child directly, find the nearest one.
            int closestIndex = -1;
            double closestMagnitude = double.PositiveInfinity;
            for (int index = 0; index < itemRects.Count; ++index)
            {
                Rect rect = itemRects[index];

                Point itemPoint = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
                Vector itemVector = Point.Subtract(itemPoint, point);
                double itemLength = itemVector.LengthSquared;
                if (itemLength < closestMagnitude)
                {
                    closestMagnitude = itemLength;
                    closestIndex = index;
                }
            }

            // Compute side
            if (closestIndex == itemRects.Count - 1)
            {
                Rect rect = itemRects[closestIndex];
                if (point.X > rect.X + rect.Width / 2)
                    closestIndex = itemRects.Count;
            }
            closestIndex += rectIndexOffset;
            return closestIndex;
        }

        #region CalculateComputeEngineVisibility

        /// <summary>
        /// Marks an item displayed when its scrolled rectangle meets the viewport, plus the first
        /// hidden item after each visible run. Example: hidden, visible, visible, hidden, hidden
        /// displays the second to fourth. Returns true when any item became displayed.
        /// </summary>
        private bool CalculateComputeEngineVisibility(Size finalSize)
        {
            var viewport = new Rect(0, 0, finalSize.Width, finalSize.Height);

            bool foundVisible = false;
            bool allHidden = true;
            foreach (RegularNodeWrapper node in this.Items)
            {
                var arrangeRectangle = node.Rectangle;
                arrangeRectangle.X -= this.HorizontalOffset;
                arrangeRectangle.Y -= this.VerticalOffset;

                bool isVisible = viewport.IntersectsWith(arrangeRectangle);

                if(isVisible)
                    allHidden = false;
                else if(!allHidden)
                {
                    isVisible = true;
                    allHidden = true;
                }

                bool wasVisible = node.Presenter.IsSheetItemDisplayed;
                node.Presenter.IsSheetItemDisplayed = isVisible;

                foundVisible |= !wasVisible && isVisible;
            }
            return foundVisible;
        }
        #endregion

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.SheetParent == null)
                return finalSize;

            // Headers are drawn at positions shifted by the scroll offsets, which may have
            // changed, so a redraw is requested.
            this.InvalidateVisual();
            // Must come first, because it sets the viewport and clamps the offsets that the
            // visibility pass and the item arrange read.
            this.VerifyScrollData(finalSize);

            // Newly displayed items need measuring first, so arranging is skipped and a new
            // measure is requested.
            if(this.CalculateComputeEngineVisibility(finalSize))
            {
                this.InvalidateMeasure();
                return finalSize;
            }

            var viewport = new Rect(finalSize);

            foreach (RegularNodeWrapper node in this.Items)
                node.Arrange(viewport, this.HorizontalOffset, this.VerticalOffset);

            if (this.KeepSelectedScrolledInView())
                return finalSize;

            return finalSize;
        }
        
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (this.SheetParent == null)
                return;

            if (_DataSetGroups != null && _DataSetGroups.Count > 0)
            {
                foreach (var group in _DataSetGroups)
                {
                    // Name at a left inset of 10 and the group's YPos, event count right after it,
                    // then a 4 unit separator bar 3 below the text across the render width, all
                    // shifted by the scroll offsets.
                    dc.DrawText(group.Name, new Point(10 - HorizontalOffset, group.YPos - VerticalOffset));
                    dc.DrawText(group.EventCount, new Point(10 - HorizontalOffset + group.Name.Width, group.YPos - VerticalOffset));
                    dc.DrawRectangle(_PlotSheetSeparatorLineBrush, null, new Rect(2 - HorizontalOffset, group.YPos + group.Name.Height + 3 - VerticalOffset,Math.Max(0,this.RenderSize.Width - 2),4));
                }                
            }            
        }        
        #region Grouping

        /// <summary>
        /// Placeholder presenters carry their own data set index; other presenters take it from
        /// their node's model item.
        /// </summary>
        static int GetDataSetIndex(SELRODEX.Kaluza.UI.Sheet.SheetItems.BaseSheetItemPresenter itemPresenter)
        {
            var placeholderPresenter = itemPresenter as SELRODEX.Kaluza.UI.Sheet.SheetItems.PlaceholderSheetItemPresenter;
            if (placeholderPresenter != null)
                return placeholderPresenter.DataSetIndex;
            return itemPresenter.Node.Item.GetDataSetIndex();
        }
        #endregion

        private System.Windows.Media.Brush _PlotSheetSeparatorLineBrush = AllStyles.FindGlobalResource<LinearGradientBrush>("brPlotSheetSeparatorLine");
        private System.Windows.Media.Brush _TextBrush = AllStyles.FindGlobalResource<SolidColorBrush>(SystemColors.WindowTextBrushKey);
        private System.Windows.Media.Brush _ErrorTextBrush = AllStyles.FindGlobalResource<System.Windows.Media.Brush>("brErrorHighlight");
        private List<DataSetGroup> _DataSetGroups = new List<DataSetGroup>();
    }
}
