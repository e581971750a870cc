/*
 * Holds the sizes and visible columns used to lay out a statistics table. MeasureString rounds a
 * text size up to whole units and adds the column margin to the width. For example, text of 12.2
 * by 15.6 with ColumnMargin 4 measures 17 by 16.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
    internal class StatisticsLayout
    {
        public double ColumnMargin { get; set; }
        public double MinColumnWidth { get; set; }
        public double RowMargin { get; set; }
        public bool IsOverlayPlot { get; set; }
        public double RowHeight { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public IList<StatisticsColumn> VisibleColumns { get; set; }
        public int Groups { get; set; }
        
        public Size MeasureString(Size text)
        {
            return new Size(Math.Ceiling(text.Width) + ColumnMargin, Math.Ceiling(text.Height));
        }
    }
}
