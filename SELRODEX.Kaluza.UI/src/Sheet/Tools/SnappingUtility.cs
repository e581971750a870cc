/*
 * Turns a sheet's zoom, and for report sheets its page size and margins, into scaled screen units,
 * then snaps and clamps item positions and sizes against them. An instance is built per operation
 * from one sheet and keeps no other state. Sheets that are not report sheets keep infinite margins
 * and page size, so margin snapping never triggers and positions are clamped only at zero.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System.Windows;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    #region Snapping Utility
    internal class SnappingUtility
    {
        public double Scale { get; private set; }
        
        private double _LeftMargin = double.NegativeInfinity;
        private double _TopMargin = double.NegativeInfinity;
        private double _RightMargin = double.PositiveInfinity;
        private double _BottomMargin = double.PositiveInfinity;
        private double _GridSize;
        private Size _ScreenPageSize = new Size(double.PositiveInfinity, double.PositiveInfinity);

        public SnappingUtility(Kaluza.Model.Sheet sheet)
        {
            // Zoom is a percentage, so a zoom of 150 gives a scale of 1.5 for every later
            // conversion.
            this.Scale = sheet.Zoom / 100.0;

            ReportSheet report = sheet as ReportSheet;
            if (report != null)
            {
                _ScreenPageSize = new Size(UnitConverter.InchesToUnitsScaled(report.PageSize.Width, this.Scale), UnitConverter.InchesToUnitsScaled(report.PageSize.Height, this.Scale));
                _LeftMargin = UnitConverter.InchesToUnitsScaled(report.LeftMargin, this.Scale);
                _TopMargin = UnitConverter.InchesToUnitsScaled(report.TopMargin, this.Scale);
                // The right and bottom margins are stored as positions measured from the page's
                // left or top edge, not as widths, so the snap methods can compare them directly
                // against item positions.
                _RightMargin = _ScreenPageSize.Width - UnitConverter.InchesToUnitsScaled(report.RightMargin, this.Scale);
                _BottomMargin = _ScreenPageSize.Height - UnitConverter.InchesToUnitsScaled(report.BottomMargin, this.Scale);
            }

            // The grid is an eighth of an inch at the current zoom, and the same value is also the
            // distance within which margins attract.
            _GridSize = UnitConverter.InchesToUnitsScaled(0.125, this.Scale);
        }

        #region Snap Value
        /// <summary>
        /// <para>In order to support snapping to page margins LeftMargin and TopMargin must initialized to Double.NEGATIVE_INFINITY</para>
        /// <para>In order to support snapping to page margins RightMargin and BottomMargin must initialized to Double.POSITIVE_INFINITY so the value returned from MoveConstrainXYLocation</para>
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public double SnapXValue(double value)
        {
            // Margin attraction takes priority over the grid; the left margin is tested first, so
            // if both margins are within one grid step, the left one wins.
            if (Math.Abs(value - _LeftMargin) < _GridSize)
                return _LeftMargin;

            else if (Math.Abs(value - _RightMargin) < _GridSize)
                return _RightMargin;

            // With a grid of 12 units, a value of 29 gives Round(2.42) = 2, so it snaps to 24.
            return Math.Round(value / _GridSize) * _GridSize;
        }

        public double SnapYValue(double value)
        {
            if (Math.Abs(value - _TopMargin) < _GridSize)
                return _TopMargin;

            else if (Math.Abs(value - _BottomMargin) < _GridSize)
                return _BottomMargin;

            return Math.Round(value / _GridSize) * _GridSize;
        } 
        #endregion


        #region Resizing Methods
        public double ResizeConstrainXLocation(double newX, double originalX, double originalWidth, double minWidth, double maxWidth)
        {
            return ResizeConstrainLocation(newX, originalX, originalWidth, minWidth, maxWidth, _ScreenPageSize.Width);
        }

        public double ResizeConstrainYLocation(double newY, double originalY, double originalHeight, double minHeight, double maxHeight)
        {
            return ResizeConstrainLocation(newY, originalY, originalHeight, minHeight, maxHeight, _ScreenPageSize.Height);
        }

        private static double ResizeConstrainLocation(double newPos, double oldPos, double oldSize, double minSize, double maxSize, double pageSize)
        {
            // Clamps the moving leading edge to the page, then keeps the opposite edge (oldPos +
            // oldSize) fixed: with oldPos 100, oldSize 50, minSize 20 and maxSize 80, newPos ends
            // up between 70 and 130.
            newPos = Math.Max(Math.Min(newPos, pageSize - minSize), 0);
            newPos = Math.Min(newPos, oldPos + oldSize - minSize);
            newPos = Math.Max(newPos, oldPos - (maxSize - oldSize));
            return newPos;
        }

        public void ResizeConstrainAll(ref double newX, ref double newY, ref double newW, ref double newH, double minWidth, double maxWidth, double minHeight, double maxHeight)
        {
            // Position is clamped first so that the page-fit trim of the size uses the final
            // position; min and max are applied last, so minWidth can still push the size past the
            // page edge.
            newX = Math.Max(Math.Min(newX, _ScreenPageSize.Width - minWidth), 0);
            newY = Math.Max(Math.Min(newY, _ScreenPageSize.Height - minHeight), 0);
            newW = Math.Min(_ScreenPageSize.Width - newX, newW);
            newH = Math.Min(_ScreenPageSize.Height - newY, newH);
            newW = Math.Max(Math.Min(newW, maxWidth), minWidth);
            newH = Math.Max(Math.Min(newH, maxHeight), minHeight);
        }
        #endregion

        #region Moving Methods
        public double MoveConstrainXLocation(double newX, double width)
        {
            return MoveConstrainLocation(newX, width, _ScreenPageSize.Width);
        }

        public double MoveConstrainYLocation(double newY, double height)
        {
            return MoveConstrainLocation(newY, height, _ScreenPageSize.Height);
        }

        public static double MoveConstrainLocation(double newPos, double size, double pageSize)
        {
            // The item is kept within zero and pageSize - size; if the item is larger than the
            // page, the result is 0.
            return Math.Max(Math.Min(pageSize - size, newPos), 0);
        }

        public static void MoveConstrainAll(ref double pos, ref double size, double pageSize, double minSize, double maxSize)
        {
            pos = MoveConstrainLocation(pos, size, pageSize);
            // The size is trimmed to the space left after the clamped position, then bounded by
            // minSize and then maxSize, so maxSize wins if the two conflict.
            size = Math.Min(Math.Max(Math.Min(size, pageSize - pos), minSize), maxSize);
        }
        #endregion

        public Size ScreenPageSize
        {
            get { return _ScreenPageSize; }
        }

        public double ScreenGridSize
        {
            get { return _GridSize; }
        }
    }
    #endregion
}
