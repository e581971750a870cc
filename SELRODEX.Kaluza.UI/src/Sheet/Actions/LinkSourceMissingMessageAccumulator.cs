/*
 * Counts sheet items by plot kind as a visitor walks them, then turns those counts into one
 * notification message. Each Visit overload adds to a per-kind counter or only checks state. The
 * first read of Message ends accumulation and builds the message from the counts. Visit calls
 * after that read throw InvalidOperationException, so every item has to be visited before Message
 * is read.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    class LinkSourceMissingMessageAccumulator : ISheetItemVisitor
    {
        /// <summary>
        /// Sum of the eight per-kind counters. Example: one histogram and two tree plots visited
        /// gives 3.
        /// </summary>
        public int ItemsMissingSources
        {
            get
            {
                return
                    ComparisonPlotCount +
                    ContourPlotCount +
                    DensityPlotCount +
                    HistogramCount +
                    OverlayCount +
                    RadarPlotCount +
                    ScatterPlotCount +
                    TreePlotCount;
            }
        }

        /// <summary>
        /// Ends accumulation on its first read and builds the message only if at least one item was
        /// counted. With no counted items _Message keeps its default of null. Later reads return
        /// the same cached value without rebuilding it.
        /// </summary>
        public KaluzaMessage Message
        {
            get
            {
                if (Accumulating)
                {
                    Accumulating = false;
                    if (ItemsMissingSources > 0)
                        _Message = SheetMessages.LinkSourceMissingNotification(
                            ComparisonPlotCount,
                            ContourPlotCount,
                            DensityPlotCount,
                            HistogramCount,
                            OverlayCount,
                            RadarPlotCount,
                            ScatterPlotCount,
                            TreePlotCount);
                }
                return _Message;
            }
        }

        /// <summary>
        /// Correlation items are counted under ComparisonPlotCount, which is the counter passed
        /// first to the message.
        /// </summary>
        public void Visit(CorrelationSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
            ComparisonPlotCount++;
        }

        public void Visit(HistogramPlotSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
            HistogramCount++;
        }

        /// <summary>
        /// Information, date/time, image, settings, QC, page number, statistics, text and
        /// cell-cycle items add to no counter. They only enforce that accumulation is still open.
        /// </summary>
        public void Visit(InformationExSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
        }

        public void Visit(OverlaySheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
            OverlayCount++;
        }

        public void Visit(RadarPlotSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
            RadarPlotCount++;
        }

        public void Visit(ScatterPlotSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
            // One scatter item lands in exactly one of three counters. Density colouring with
            // contours shown counts as a contour plot, density colouring without contours counts
            // as a density plot, and any other colour mode counts as a plain scatter plot.
            switch (item.ColorMode)
            {
                case ColorMode.Density:
                    if (item.ShowContours)
                        ContourPlotCount++;
                    else
                        DensityPlotCount++;
                    break;
                default:
                    ScatterPlotCount++;
                    break;
            }
        }

        public void Visit(TreePlotSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
            TreePlotCount++;
        }

        public void Visit(DateTimeSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
        }

        public void Visit(ImageSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
        }

        public void Visit(CytoSettingsSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
        }
        public void Visit(QCSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
        }
        public void Visit(InformationSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
        }

        public void Visit(PageNumberSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
        }

        public void Visit(StatisticsSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
        }

        public void Visit(TextSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
        }

        public void Visit(CellCyclePlotSheetItem item)
        {
            if (!Accumulating) throw new InvalidOperationException();
        }

        /// <summary>
        /// Starts true and is set false only by the first read of Message, after which every Visit
        /// throws.
        /// </summary>
        private bool Accumulating = true;
        private int ComparisonPlotCount;
        private int ContourPlotCount;
        private int DensityPlotCount;
        private int HistogramCount;
        private int OverlayCount;
        private int RadarPlotCount;
        private int ScatterPlotCount;
        private int TreePlotCount;

        /// <summary>
        /// Built lazily by Message; stays null when nothing was counted.
        /// </summary>
        private KaluzaMessage _Message;
    }
}
