/*
 * Works out one image size for a selection of sheet items by visiting each item. Radar and scatter
 * plot items lower a running minimum of their image size's numeric value, and any other item type
 * forces the result to none. A new visitor is needed for each selection, because MergedIndex is
 * set to its start value only once, at construction.
 */
using System;
using System.Globalization;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public class MergeSelectedImageSizeVisitor : ISheetItemVisitor
    {
        public ImageSize? SelectedImageSize
        {
            get
            {
                // Int32.MaxValue means no item was visited. A negative value means a non-plot item
                // was seen.
                if (MergedIndex == Int32.MaxValue || MergedIndex < 0)
                {
                    return null;
                }

                // Gives the smallest visited value back as a size, so plot items with sizes of
                // values 2 and 3 give the size of value 2.
                return (ImageSize)Enum.ToObject(typeof(ImageSize), MergedIndex);
            }
        }

        /// <summary>
        /// Non-plot items set -1, and no later Math.Min can raise it, so one such item anywhere in
        /// the selection makes the result null.
        /// </summary>
        public void Visit(CorrelationSheetItem item) { MergedIndex = -1; }
        public void Visit(DateTimeSheetItem item) { MergedIndex = -1; }
        public void Visit(CytoSettingsSheetItem item) { MergedIndex = -1; }
        public void Visit(HistogramPlotSheetItem item) { MergedIndex = -1; }
        public void Visit(CellCyclePlotSheetItem item) { MergedIndex = -1; }
        public void Visit(ImageSheetItem item) { MergedIndex = -1; }
        public void Visit(QCSheetItem item) { MergedIndex = -1; }
        public void Visit(InformationSheetItem item) { MergedIndex = -1; }
        public void Visit(InformationExSheetItem item) { MergedIndex = -1; }
        public void Visit(OverlaySheetItem item) { MergedIndex = -1; }
        public void Visit(PageNumberSheetItem item) { MergedIndex = -1; }

        public void Visit(RadarPlotSheetItem item)
        {
            // Math.Min keeps the smaller value, so an earlier -1 stays.
            MergedIndex = Math.Min(MergedIndex, Convert.ToInt32(item.ImageSize, CultureInfo.InvariantCulture));
        }

        public void Visit(ScatterPlotSheetItem item)
        {
            MergedIndex = Math.Min(MergedIndex, Convert.ToInt32(item.ImageSize, CultureInfo.InvariantCulture));
        }

        public void Visit(StatisticsSheetItem item) { MergedIndex = -1; }
        public void Visit(TextSheetItem item) { MergedIndex = -1; }
        public void Visit(TreePlotSheetItem item) { MergedIndex = -1; }

        /// <summary>
        /// Starts at Int32.MaxValue so that the first plot item's value always wins the Math.Min.
        /// </summary>
        private int MergedIndex = Int32.MaxValue;
    }
}
