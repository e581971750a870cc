namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Provides an efficient mechanism for counting sheet items by sheet item type.
    /// </summary>
    public class CountSheetItemVisitor : ISheetItemVisitor
    {
        /// <summary>
        /// Each count starts at zero and only ever increases; a fresh visitor is needed for a new
        /// count.
        /// </summary>
        private int _CorrelationSheetItemCount;
        private int _DateTimeSheetItemCount;
        private int _HistogramPlotSheetItemCount;
        private int _ImageSheetItemCount;
        private int _InformationSheetItemCount;
        private int _InformationExSheetItemCount;
        private int _OverlaySheetItemCount;
        private int _PageNumberSheetItemCount;
        private int _RadarPlotSheetItemCount;
        private int _ScatterPlotSheetItemCount;
        private int _StatisticsSheetItemCount;
        private int _TextSheetItemCount;
        private int _TreePlotSheetItemCount;
        private int _CytoSettingsSheetItemCount;
        private int _CellCyclePlotSheetItemCount;
        private int _QCSheetItemCount;

        // public
        /// <summary>
        /// Gets the correlation sheet item count.
        /// </summary>
        /// <value>
        /// The correlation sheet item count.
        /// </value>
        public int CorrelationSheetItemCount
        {
            get { return _CorrelationSheetItemCount; }
        }

        /// <summary>
        /// Gets the date-time sheet item count.
        /// </summary>
        /// <value>
        /// The date-time sheet item count.
        /// </value>
        public int DateTimeSheetItemCount
        {
            get { return _DateTimeSheetItemCount; }
        }

        /// <summary>
        /// Gets the histogram plot sheet item count.
        /// </summary>
        /// <value>
        /// The histogram plot sheet item count.
        /// </value>
        public int HistogramPlotSheetItemCount
        {
            get { return _HistogramPlotSheetItemCount; }
        }

        /// <summary>
        /// Gets the cell cycle plot sheet item count.
        /// </summary>
        /// <value>
        /// The CellCycle plot sheet item count.
        /// </value>
        public int CellCyclePlotSheetItemCount
        {
            get { return _CellCyclePlotSheetItemCount; }
        } 

        /// <summary>
        /// Gets the image sheet item count.
        /// </summary>
        /// <value>
        /// The image sheet item count.
        /// </value>
        public int ImageSheetItemCount
        {
            get { return _ImageSheetItemCount; }
        }

        /// <summary>
        /// Gets the cytometer settings sheet item count.
        /// </summary>
        /// <value>
        /// The cytometer settings sheet item count.
        /// </value>
        public int CytoSettingsSheetItemCount
        {
            get { return _CytoSettingsSheetItemCount; }
        }

        /// <summary>
        /// Gets the information sheet item count.
        /// </summary>
        /// <value>
        /// The information sheet item count.
        /// </value>
        public int InformationSheetItemCount
        {
            get { return _InformationSheetItemCount; }
        }

        /// <summary>
        /// Gets the extended information sheet item count.
        /// </summary>
        /// <value>
        /// The extended information sheet item count.
        /// </value>
        public int InformationExSheetItemCount
        {
            get { return _InformationExSheetItemCount; }
        }

        /// <summary>
        /// Gets the overlay sheet item count.
        /// </summary>
        /// <value>
        /// The overlay sheet item count.
        /// </value>
        public int OverlaySheetItemCount
        {
            get { return _OverlaySheetItemCount; }
        }

        /// <summary>
        /// Gets the page number sheet item count.
        /// </summary>
        /// <value>
        /// The page number sheet item count.
        /// </value>
        public int PageNumberSheetItemCount
        {
            get { return _PageNumberSheetItemCount; }
        }

        /// <summary>
        /// Gets the radar plot sheet item count.
        /// </summary>
        /// <value>
        /// The radar plot sheet item count.
        /// </value>
        public int RadarPlotSheetItemCount
        {
            get { return _RadarPlotSheetItemCount; }
        }

        /// <summary>
        /// Gets the scatter plot sheet item count.
        /// </summary>
        /// <value>
        /// The scatter plot sheet item count.
        /// </value>
        public int ScatterPlotSheetItemCount
        {
            get { return _ScatterPlotSheetItemCount; }
        }

        /// <summary>
        /// Gets the statistics sheet item count.
        /// </summary>
        /// <value>
        /// The statistics sheet item count.
        /// </value>
        public int StatisticsSheetItemCount
        {
            get { return _StatisticsSheetItemCount; }
        }

        /// <summary>
        /// Gets the text sheet item count.
        /// </summary>
        /// <value>
        /// The text sheet item count.
        /// </value>
        public int TextSheetItemCount
        {
            get { return _TextSheetItemCount; }
        }

        /// <summary>
        /// Gets the tree plot sheet item count.
        /// </summary>
        /// <value>
        /// The tree plot sheet item count.
        /// </value>
        public int TreePlotSheetItemCount
        {
            get { return _TreePlotSheetItemCount; }
        }

        /// <summary>
        /// Gets the total count.
        /// </summary>
        /// <value>
        /// The total count.
        /// </value>
        public int TotalCount
        {
            // Sums every per-type count, including the QC count, which has no public property of
            // its own.
            get 
            { 
                return _CorrelationSheetItemCount + 
                    _DateTimeSheetItemCount + 
                    _HistogramPlotSheetItemCount + 
                    _ImageSheetItemCount + 
                    _InformationSheetItemCount + 
                    _InformationExSheetItemCount + 
                    _OverlaySheetItemCount + 
                    _PageNumberSheetItemCount + 
                    _RadarPlotSheetItemCount + 
                    _ScatterPlotSheetItemCount + 
                    _StatisticsSheetItemCount + 
                    _TextSheetItemCount + 
                    _TreePlotSheetItemCount + 
                    _CytoSettingsSheetItemCount +
                    _QCSheetItemCount +
                    _CellCyclePlotSheetItemCount;
            }
        }

        // ISheetItemVisitor
        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(CorrelationSheetItem item)
        {
            // Each Visit adds one to the count for its item type and ignores the item's content,
            // so a null item is counted too.
            ++_CorrelationSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(DateTimeSheetItem item)
        {
            ++_DateTimeSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(HistogramPlotSheetItem item)
        {
            ++_HistogramPlotSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(CellCyclePlotSheetItem item)
        {
            ++_CellCyclePlotSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(ImageSheetItem item)
        {
            ++_ImageSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(CytoSettingsSheetItem item)
        {
            ++_CytoSettingsSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(InformationSheetItem item)
        {
            ++_InformationSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(InformationExSheetItem item)
        {
            ++_InformationExSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(OverlaySheetItem item)
        {
            ++_OverlaySheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(PageNumberSheetItem item)
        {
            ++_PageNumberSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(RadarPlotSheetItem item)
        {
            ++_RadarPlotSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(ScatterPlotSheetItem item)
        {
            ++_ScatterPlotSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(StatisticsSheetItem item)
        {
            ++_StatisticsSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(TextSheetItem item)
        {
            ++_TextSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(QCSheetItem item)
        {
            // This count is only reachable through TotalCount.
            ++_QCSheetItemCount;
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(TreePlotSheetItem item)
        {
            ++_TreePlotSheetItemCount;
        }
    }
}
