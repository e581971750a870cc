using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Lays every item of a report sheet out left to right and top to bottom across pages, with no
    /// item overlapping another or a master item.
    /// </summary>
    [Serializable]
    public class QuickArrangeAction : BaseAction
    {
        /// <summary>
        /// Gap left between neighbouring items and between rows, in the same units as the page size
        /// and margins.
        /// </summary>
        public const double QuickArrangeSpacing = .125;

        public QuickArrangeAction(SheetSelection selection)
            : base(selection)
        {
        }

        public override string Description
        {
            get { return Properties.Resources.Sheet_QuickArrangeActionDescription; }
        }

        public new SheetSelection Selection
        {
            get
            {
                return (SheetSelection)base.Selection;
            }
        }

        protected override void Execute(IModel model)
        {
            ReportSheet sheet = Selection.GetSheet(model) as ReportSheet;
            if (sheet == null)
            {
                throw new KaluzaException(SheetMessages.ReportOnlyError);
            }

            // Get all items sorted primarily by page, and then by X and then Y
            var items = sheet.ToList();
            // The sort runs by page, then by Y, then by X, so items keep their reading order when
            // they are laid out again.
            items.Sort((a, b) =>
                       {
                           if (a == b)
                           {
                               return 0;
                           }

                           if (a.Item.Page < b.Item.Page)
                           {
                               return -1;
                           }
                           else if (a.Item.Page > b.Item.Page)
                           {
                               return 1;
                           }

                           if (a.Item.Location.Y < b.Item.Location.Y)
                           {
                               return -1;
                           }
                           else if (a.Item.Location.Y > b.Item.Location.Y)
                           {
                               return 1;
                           }

                           if (a.Item.Location.X < b.Item.Location.X)
                           {
                               return -1;
                           }
                           else
                           {
                               return 1;
                           }
                       });

            // Current positions are ignored here, so the layout starts over from the top-left
            // margin of page 0 and only master items block space.
            new SmartAddHelper(sheet, items, true, false, null).SmartAdd();
            // Placement sets every layer to 0, so layer values are rebuilt afterwards.
            SetSheetItemsLayerAction.UpdateLayerValues(sheet, model);
        }

        /// <summary>
        /// Repositions a number of items in the current sheet to a place on the sheet for empty space
        /// </summary>
        /// <param name="items">A collection of sheet items to be repositioned</param>
        public static void SmartAdd(ReportSheet sheet, IEnumerable<SheetItemNode> items, bool isMaster)
        {
            // Keeps the space that other items already use, so the new items go only into free
            // space.
            new SmartAddHelper(sheet, items, false, isMaster, null).SmartAdd();
        }

        public static void ForceAddAtPoint(ReportSheet sheet, IEnumerable<SheetItemNode> items, bool isMaster, Point startPoint, int startPage)
        {
            // Starts at the given point and page, and ignores the space held by items already on
            // the sheet.
            new SmartAddHelper(sheet, items, true, isMaster, startPoint, startPage).SmartAdd();
        }

        /// <summary>
        /// A helper class that keeps track of the progress of the positioning algorithm.
        /// Used because the algorithm is long with lots of branches.
        /// </summary>
        private class SmartAddHelper
        {
            private double _CurrentX = 0;
            private double _CurrentY = 0;
            private int _CurrentPage = 0;

            /// <summary>
            /// Smallest bottom edge seen in the current row. When a row wraps, the next row starts
            /// below it. Positive infinity means nothing has been recorded yet.
            /// </summary>
            private double _MinimumNextY;
            private Point? _StartingPoint;

            // A list of lists (for each page) of the occupied spaces per page
            private List<List<Rect>> _Pages = new List<List<Rect>>();
            private ReportSheet _Sheet;
            private bool _IsMaster;
            private IEnumerable<SheetItemNode> _Items;

            public SmartAddHelper(ReportSheet sheet, IEnumerable<SheetItemNode> items, bool ignoreCurrentItems, bool isMaster, Point? startingPoint, int? startingPage = 0)
            {
                _CurrentPage = startingPage ?? 0;
                _StartingPoint = startingPoint;
                _Sheet = sheet;
                _Items = items;
                _IsMaster = isMaster;
                // A starting point is clamped to non-negative coordinates. Without one, placement
                // starts at the sheet margins.
                _CurrentX = _StartingPoint == null ? _Sheet.LeftMargin : Math.Max(0, _StartingPoint.Value.X);
                _CurrentY = _StartingPoint == null ? _Sheet.TopMargin : Math.Max(0, _StartingPoint.Value.Y);

                _MinimumNextY = double.PositiveInfinity;

                // Don't ignore the current items if for some reason they are part of the list of items we're adding
                if (!ignoreCurrentItems)
                {
                    // When current items are kept, their space is recorded first, so the padding
                    // loop below adds only the pages still missing.
                    AccumulateCurrent();
                }

                // Make sure we have enough pages
                while (_CurrentPage >= _Pages.Count)
                {
                    AddPage();
                }
            }

            /// <summary>
            /// Takes the current page and accumulates all of the available, visible spaces on the Sheet
            /// </summary>
            private void AccumulateCurrent()
            {
                // We don't need to accumulate currently occupied space for master pages because master 
                // pages are at the end and everything can go over master spaces
                if (!_IsMaster)
                {
                    // Accumulate current page conents
                    foreach (var item in _Sheet)
                    {
                        // Items being placed are skipped so their old positions do not block their
                        // new ones.
                        if (!_Items.Contains(item))
                        {
                            while (item.Item.Page >= _Pages.Count)
                            {
                                _Pages.Add(new List<Rect>());
                            }

                            _Pages[item.Item.Page]
                                .Add(new Rect(item.Item.Location.X,
                                              item.Item.Location.Y,
                                              item.Item.Size.Width,
                                              item.Item.Size.Height));
                        }
                    }
                }

                // Accumulate master page contents
                _Pages.Add(new List<Rect>());
                // One extra empty page is appended, and master rectangles are then stamped onto
                // every page list, including that extra one.
                foreach (var item in _Sheet.MasterNodes)
                {
                    if (!_Items.Contains(item))
                    {
                        foreach (List<Rect> page in _Pages)
                        {
                            page.Add(new Rect(item.Item.Location.X,
                                              item.Item.Location.Y,
                                              item.Item.Size.Width,
                                              item.Item.Size.Height));
                        }
                    }
                }
            }

            /// <summary>
            /// Adds a new page to the end of the document
            /// </summary>
            private void AddPage()
            {
                var page = new List<Rect>();
                _Pages.Add(page);

                // Include all master items on each new page
                foreach (var item in _Sheet.MasterNodes)
                {
                    // A new page starts out holding only the master items, because masters appear
                    // on every page.
                    if (!_Items.Contains(item))
                    {
                        page.Add(new Rect(item.Item.Location.X,
                                          item.Item.Location.Y,
                                          item.Item.Size.Width,
                                          item.Item.Size.Height));
                    }
                }
            }

            /// <summary>
            /// Finds the nearest empty location for the specified item sheet item, starting at the lastHitRect location,
            /// and keeping everything within the bounds of the current page size and current margins.  If all sheet items
            /// do not fit completely withing these bounds, the positions may overlap exiting bounds and/or what other items are there.
            /// The function works from top-left working its way to bottom-right.
            /// </summary>
            /// <param name="itemRect">The size and position of the current item</param>
            /// <returns>An empty location (empty according to the last hit rect) for the given item size</returns>
            private Rect FindSpot(Rect itemRect)
            {
                // Each pass tests one candidate position. Any change to the position clears found,
                // so the new position is tested again.
                bool found = false;
                bool newPageForMasters = false;

                while (!found)
                {
                    found = true;

                    // Running past the known pages adds a page. From then on, vertical overflow
                    // goes to the bottom-right corner instead of moving on to yet another page.
                    if (_CurrentPage >= _Pages.Count)
                    {
                        newPageForMasters = true;
                        AddPage();
                    }

                    Rect lastHitRect = Rect.Empty;

                    // Ensure an empty space for the sheet item
                    foreach (Rect item in _Pages[_CurrentPage])
                    {
                        if (itemRect.IntersectsWith(item))
                        {
                            lastHitRect = item;
                            found = false;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // Moves just past the blocking rectangle. For example, a blocker whose
                        // right edge is 3.0 gives a new X of 3.125.
                        itemRect.X = lastHitRect.Right + QuickArrangeSpacing;
                        // The lowest bottom among the blockers decides how far the next row drops.
                        if (lastHitRect.Bottom < _MinimumNextY)
                        {
                            _MinimumNextY = lastHitRect.Bottom;
                        }
                    }

                    // Ensure the sheet item stays within the horizontal range of the sheet
                    if (!DoubleUtilities.AreClose(itemRect.X, _Sheet.LeftMargin) &&
                        (_StartingPoint == null || !DoubleUtilities.AreClose(itemRect.X, _StartingPoint.Value.X)) &&
                        DoubleUtilities.GreaterThan(itemRect.Right, _Sheet.PageSize.Width - _Sheet.RightMargin))
                    {
                        // An item already at the left margin or the start X is never wrapped, even
                        // when it is too wide. Wrapping would put it back at the same X and loop
                        // forever.
                        itemRect.X = _StartingPoint == null ? _Sheet.LeftMargin
                                                            : Math.Max(0, Math.Min(_StartingPoint.Value.X, _Sheet.LeftMargin));
                        // The next row starts one spacing below the lowest bottom recorded in the
                        // row just ended.
                        itemRect.Y = _MinimumNextY + QuickArrangeSpacing;
                        _MinimumNextY = double.PositiveInfinity;
                        found = false;
                    }

                    // Ensure the sheet item stays within the vertical range of the sheet
                    if (!DoubleUtilities.AreClose(itemRect.Y, _Sheet.TopMargin) &&
                        (_StartingPoint == null || !DoubleUtilities.AreClose(itemRect.Y, _StartingPoint.Value.Y)) &&
                        DoubleUtilities.GreaterThan(itemRect.Bottom, _Sheet.PageSize.Height - _Sheet.BottomMargin))
                    {
                        // For regular pages, go to a new page if the y is out of range
                        if (!_IsMaster && !newPageForMasters)
                        {
                            // Vertical overflow on a regular page moves placement to the top-left
                            // of the next page and starts a fresh row there.
                            _CurrentPage++;
                            itemRect.X = _StartingPoint == null ? _Sheet.LeftMargin
                                                                : Math.Max(0, Math.Min(_StartingPoint.Value.X, _Sheet.LeftMargin));
                            itemRect.Y = _StartingPoint == null ? _Sheet.TopMargin
                                                                : Math.Max(0, Math.Min(_StartingPoint.Value.Y, _Sheet.TopMargin));
                            _MinimumNextY = double.PositiveInfinity;
                            found = false;
                        }
                        else // For master pages, put everything overlapped in the bottom right hand corner
                        {
                            // Overflowing master items are pinned to the bottom-right inside the
                            // margins and may overlap other items there.
                            itemRect.X = _Sheet.PageSize.Width - _Sheet.RightMargin - itemRect.Width;
                            itemRect.Y = _Sheet.PageSize.Height - _Sheet.BottomMargin - itemRect.Height;
                            found = true;
                        }
                    }
                }

                return itemRect;
            }

            public void SmartAdd()
            {
                Rect itemRect;

                foreach (var item in _Items)
                {
                    itemRect = new Rect(_CurrentX, _CurrentY, item.Item.Size.Width, item.Item.Size.Height);
                    itemRect = FindSpot(itemRect);

                    // The next item starts on the same row, to the right of this one plus the
                    // spacing.
                    _CurrentX = itemRect.X + itemRect.Width + QuickArrangeSpacing;
                    _CurrentY = itemRect.Y;

                    if (itemRect.Bottom < _MinimumNextY)
                    {
                        _MinimumNextY = itemRect.Bottom;
                    }

                    // Sanity check to not put the point off the page
                    if (DoubleUtilities.LessThanOrClose(itemRect.X, 0))
                    {
                        // Negative or near-zero coordinates are clamped to the page edge.
                        itemRect.X = 0;
                    }

                    if (DoubleUtilities.LessThanOrClose(itemRect.Y, 0))
                    {
                        itemRect.Y = 0;
                    }

                    // Make sure that if any items, when moved into position, extends beyond
                    // the bounds of the page then the item's size is reduced so that it fits
                    if (DoubleUtilities.GreaterThanOrClose(itemRect.Right, _Sheet.PageSize.Width))
                    {
                        // An item that runs past the right edge is shifted left. If it is still
                        // wider than the page, it is cut to the page width. For example, with a
                        // page width of 8.5, an item 9 wide at X 0.2 moves to X -0.3 and then
                        // becomes 8.7 wide at X 0.
                        itemRect.X -= itemRect.Right - _Sheet.PageSize.Width;

                        if (DoubleUtilities.LessThanOrClose(itemRect.X, 0))
                        {
                            itemRect.Width += itemRect.X;
                            itemRect.X = 0;
                        }
                    }

                    if (DoubleUtilities.GreaterThanOrClose(itemRect.Bottom, _Sheet.PageSize.Height))
                    {
                        // The same rule applies vertically, using the page height.
                        itemRect.Y -= itemRect.Bottom - _Sheet.PageSize.Height;

                        if (DoubleUtilities.LessThanOrClose(itemRect.Y, 0))
                        {
                            itemRect.Height += itemRect.Y;
                            itemRect.Y = 0;
                        }
                    }

                    // Move the item into position
                    item.Item.Location = new PointM(itemRect.X, itemRect.Y);
                    item.Item.Size = new SizeM(itemRect.Width, itemRect.Height);
                    item.Item.Page = _CurrentPage;
                    item.Item.Layer = 0;

                    // Add the item position to the occupied list for the current page
                    _Pages[_CurrentPage].Add(itemRect);
                }
            }
        }
    }
}
