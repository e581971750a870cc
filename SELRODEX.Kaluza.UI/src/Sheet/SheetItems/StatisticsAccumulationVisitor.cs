/*
 * Works out which kinds of statistics a set of sheet items needs: each Visit overload looks at one
 * item type and may raise one of the public flags. Flags are only ever set to true and never
 * cleared, so one visitor can visit many items and the caller reads the combined answer
 * afterwards. Visiting a date/time, cyto settings, image, QC, page number or text item leaves
 * every flag as it was.
 */
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Checks if the visited sheets need certain statistics.
    /// </summary>
    public class StatisticsAccumulationVisitor : ISheetItemVisitor
    {
        /// <summary>
        /// Gets whether the sheets need population and scale statistics.
        /// </summary>
        public bool PopulationAndParameterStatistics { get; private set; }

        /// <summary>
        /// Gets whether the sheets need information statistics.
        /// </summary>
        public bool InformationStatistics { get; private set; }

        /// <summary>
        /// Gets whether the sheets need comparison statistics.
        /// </summary>
        public bool ComparisonStatistics { get; private set; }

        /// <summary>
        /// Gets whether the sheets need cell cycle statistics.
        /// </summary>
        public bool CellCycleStatistics { get; private set; }

        /// <summary>
        /// Gets whether the sheets need information sheet statistics.
        /// </summary>
        public bool InformationSheetStatistics { get; private set; }

        /// <summary>
        /// Default-constructed instances act as the baseline: a plot whose settings equal these
        /// asks for no population or scale statistics.
        /// </summary>
        private PopulationStatistics EmptyPopulationStatistics = new PopulationStatistics();
        private ScaleStatistics EmptyScaleStatistics = new ScaleStatistics();

        /// <inheritdoc />
        public void Visit(CorrelationSheetItem item)
        {
            // Correlation items always need comparison statistics, whatever their settings.
            ComparisonStatistics = true;
        }

        /// <inheritdoc />
        public void Visit(DateTimeSheetItem item)
        {
        }

        /// <inheritdoc />
        public void Visit(CytoSettingsSheetItem item)
        {
        }

        /// <inheritdoc />
        public void Visit(HistogramPlotSheetItem item)
        {
            // The cast reads Statistics as declared on PlotSheetItem. A histogram needs statistics
            // if its population settings or its single axis's scale settings differ from the empty
            // baseline.
            if (!((PlotSheetItem)item).Statistics.Equals(EmptyPopulationStatistics) ||
                !item.Axis.Statistics.Equals(EmptyScaleStatistics))
            {
                PopulationAndParameterStatistics = true;
            }
        }

        /// <inheritdoc />
        public void Visit(CellCyclePlotSheetItem item)
        {
            // Cell cycle, information and extended information items each set their own flag
            // unconditionally.
            CellCycleStatistics = true;
        }

        /// <inheritdoc />
        public void Visit(ImageSheetItem item)
        {
        }

        /// <inheritdoc />
        public void Visit(QCSheetItem item)
        {
        }

        /// <inheritdoc />
        public void Visit(InformationSheetItem item)
        {
            InformationStatistics = true;
        }

        /// <inheritdoc />
        public void Visit(InformationExSheetItem item)
        {
            InformationSheetStatistics = true;
        }

        /// <inheritdoc />
        public void Visit(OverlaySheetItem item)
        {
            // Overlay items carry their scale settings on the item itself rather than on an axis,
            // so both are compared directly without a cast.
            if (!item.Statistics.Equals(EmptyPopulationStatistics) ||
                !item.ScaleStatistics.Equals(EmptyScaleStatistics))
            {
                PopulationAndParameterStatistics = true;
            }
        }

        /// <inheritdoc />
        public void Visit(PageNumberSheetItem item)
        {
        }

        /// <inheritdoc />
        public void Visit(RadarPlotSheetItem item)
        {
            // Radar plots are checked only against the population baseline, since no scale
            // settings are read here.
            if (!((PlotSheetItem)item).Statistics.Equals(EmptyPopulationStatistics))
            {
                PopulationAndParameterStatistics = true;
            }
        }

        /// <inheritdoc />
        public void Visit(ScatterPlotSheetItem item)
        {
            // A scatter plot needs statistics if its population settings or the scale settings of
            // either axis differ from the baseline.
            if (!((PlotSheetItem)item).Statistics.Equals(EmptyPopulationStatistics) ||
                !item.XAxis.Statistics.Equals(EmptyScaleStatistics) ||
                !item.YAxis.Statistics.Equals(EmptyScaleStatistics))
            {
                PopulationAndParameterStatistics = true;
            }
        }

        /// <inheritdoc />
        public void Visit(StatisticsSheetItem item)
        {
            // Statistics items always need population and parameter statistics, with no baseline
            // check.
            PopulationAndParameterStatistics = true;
        }

        /// <inheritdoc />
        public void Visit(TextSheetItem item)
        {
        }

        /// <inheritdoc />
        public void Visit(TreePlotSheetItem item)
        {
            // Tree plots, like radar plots, compare only their population settings.
            if (!((PlotSheetItem)item).Statistics.Equals(EmptyPopulationStatistics))
            {
                PopulationAndParameterStatistics = true;
            }
        }
    }
}
