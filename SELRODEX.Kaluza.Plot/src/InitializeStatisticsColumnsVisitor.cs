/*
 * Builds the ordered list of statistics-table column definitions for a plot layer, choosing the
 * set by the layer's concrete type through the visitor overloads. Each overload appends to one
 * private list, and StatisticsColumns exposes that list read-only. The order of the Add calls is
 * the left-to-right column order. Histogram, radar, density, scatter, tree and overlay plots get a
 * fixed parameter-plot layout. Legend plots get population columns plus columns driven by their
 * parameter statistics. Correlation plots get one column per series, and the information,
 * information-ex and Levey-Jennings overloads add nothing. Nothing here clears the list, so
 * visiting more than one layer with the same instance appends each layer's columns after the
 * earlier ones.
 */
namespace SELRODEX.Kaluza.Plot
{
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.Core;
    using System;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Initialize the statistics columns (parameter plot, legend plot and correlation plot) visitor.
    /// </summary>
    public class InitializeStatisticsColumnsVisitor : BaseStatisticsVisitor
    {
        /// <summary>
        /// The columns list.
        /// </summary>
        private readonly List<StatisticsColumn> Columns;

        /// <summary>
        /// Initializes a new instance of the <see cref="InitializeStatisticsColumnsVisitor"/> class.
        /// </summary>
        /// <param name="host">The statistics host.</param>
        public InitializeStatisticsColumnsVisitor(IStatisticsHost host)
            : base(host)
        {
            // The list starts empty. Only the Visit overloads add to it, so after visiting a layer
            // whose overload does nothing, StatisticsColumns is empty.
            Columns = new List<StatisticsColumn>();
        }

        /// <summary>
        /// Gets the statistics columns.
        /// </summary>
        /// <value>The statistics columns.</value>
        public IList<StatisticsColumn> StatisticsColumns
        {
            get
            {
                // AsReadOnly wraps the live list rather than copying it. A view taken before a
                // later Visit call still shows the columns that call adds, and callers cannot add
                // or remove columns through it.
                return Columns.AsReadOnly();
            }
        }

        /// <summary>
        /// Visits the specified layer to initialize the columns from a plot.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public override void Visit(InformationPlot layer)
        {
        }

        /// <summary>
        /// Visits the specified layer to initialize the columns from a plot.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public override void Visit(InformationExPlot layer)
        {
        }

        /// <summary>
        /// Visits the specified layer to initialize the columns from a legend plot.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public override void Visit(LegendPlot layer)
        {
            // Legend plots take the statistics-table layout, whose value columns read through
            // LegendStatisticsValueReader delegates. The parameter-plot layout uses
            // StatisticsValueReader delegates instead, and the legend layout also adds
            // per-parameter columns taken from the layer.
            InitializeStatisticsTableColumns(PlotConstants.GateColumnTitle, layer);
        }

        /// <summary>
        /// Visits the specified layer to initialize the columns from a tree plot.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public override void Visit(TreePlot layer)
        {
            // Tree plots share the fixed parameter-plot layout. The layer itself is not consulted,
            // so every tree plot gets the same 27 columns.
            InitializeParameterPlotStatisticsColumns(PlotConstants.GateColumnTitle);
        }

        /// <summary>
        /// Visits the specified layer to initialize the columns from an overlay plot.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public override void Visit(OverlayPlot layer)
        {
            // Overlay plots get the same layout as histograms and the other parameter plots. The
            // only difference is that the first column is titled with MarkerColumnTitle instead of
            // GateColumnTitle.
            InitializeParameterPlotStatisticsColumns(PlotConstants.MarkerColumnTitle);
        }

        /// <summary>
        /// Visits the specified layer to initialize the columns from a correlation plot.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public override void Visit(CorrelationPlot layer)
        {
            // Initialize the 'data set' column.
            Columns.Add(new StatisticsColumn("Data Set", new StatisticsVisibleReader(StatisticsVisibleReaders.ShowStatistics), ColumnJustification.Left, 0, true));

            // One format provider is chosen per layer and shared by every series column below, so
            // all series in a correlation plot format their values the same way.
            StatisticsFormatProvider provider;
            // The chosen statistic only decides the number format here. The series columns
            // themselves carry no statistic.
            switch (layer.CorrelationStatistic)
            {
                // Count is shown as whole numbers.
                case CorrelationStatistic.Count: provider = new StatisticsFormatProvider(StatisticsFormatProviders.GetWholeNumberColumnFormat); break;
                // PercentTotal has no body of its own and falls through to the PercentGated case,
                // so both use the percent format.
                case CorrelationStatistic.PercentTotal:
                case CorrelationStatistic.PercentGated: provider = new StatisticsFormatProvider(StatisticsFormatProviders.GetPercentValueColumnFormat); break;
                // Any other statistic, for example ArithmeticMean or StdDev, falls to the
                // fractional-number format.
                default: provider = new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat); break;
            }

            // offset is the zero-based position of the current series. It is used only to number
            // unlabeled series.
            int offset = 0;
            // One column is added per series in enumeration order, so a layer with N series yields
            // N + 1 columns, counting the leading 'Data Set' column. With no series, only 'Data
            // Set' is added.
            foreach (CorrelationSeries series in layer.CorrelationSeries)
            {
                String label = series.Label;
                // Null and empty labels are treated alike, and a label of only spaces is kept as
                // it is.
                if (string.IsNullOrEmpty(label))
                {
                    // The number is the one-based position among all series, not a count of
                    // unlabeled ones. For example, labels "A", "", "B", null produce the columns
                    // "A", "Series 2", "B", "Series 4".
                    label = string.Format(CultureInfo.CurrentCulture, "Series {0}", offset + 1);
                }

                // Series columns are right-justified with indent 0. They use the ShowStatistics
                // visibility reader, the same one as the 'Data Set' column.
                Columns.Add(new FormattedStatisticsColumn(label, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowStatistics), ColumnJustification.Right, 0, provider, true));
                // offset advances for labeled series too, which keeps the generated numbers
                // positional.
                ++offset;
            }
        }

        /// <summary>
        /// Visits the specified layer to initialize the columns from a Levey-Jennings plot.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public override void Visit(LeveyJenningsPlot layer)
        {
        }

        /// <summary>
        /// Visits the specified layer to initialize the columns from a Histogram.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public override void Visit(Histogram layer)
        {
            // Histograms use the fixed parameter-plot layout: gate, five population, ten X, ten Y
            // and logic columns.
            InitializeParameterPlotStatisticsColumns(PlotConstants.GateColumnTitle);
        }

        /// <summary>
        /// Visits the specified layer to initialize the columns from a Radar.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public override void Visit(RadarPlot layer)
        {
            // Radar plots get the same fixed layout as histograms, built without reading the
            // layer.
            InitializeParameterPlotStatisticsColumns(PlotConstants.GateColumnTitle);
        }

        /// <summary>
        /// Visits the specified layer to initialize the columns from a Density.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public override void Visit(DensityPlot layer)
        {
            // Density plots get the same fixed layout as histograms, built without reading the
            // layer.
            InitializeParameterPlotStatisticsColumns(PlotConstants.GateColumnTitle);
        }

        /// <summary>
        /// Visits the specified layer to initialize the columns from a Scatter.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public override void Visit(ScatterPlot layer)
        {
            // Scatter plots get the same fixed layout as histograms, built without reading the
            // layer.
            InitializeParameterPlotStatisticsColumns(PlotConstants.GateColumnTitle);
        }

        /// <summary>
        /// Initializes the parameter plot statistics columns.
        /// </summary>
        /// <param name="gateColumnTitle">The gate column title.</param>
        private void InitializeParameterPlotStatisticsColumns(string gateColumnTitle)
        {
            // Initialize the gate column.
            Columns.Add(new StatisticsColumn(gateColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowGate), ColumnJustification.Left, 0, true, true, false));

            // The call order fixes the column order: the gate column, then #, %, % Gated, (g|p)%
            // Gated and Abs Cnt, then the ten X columns, the ten Y columns and finally the logic
            // column, for 27 columns in all.
            InitializePopulationStatisticPlotColumns();
            // The X columns are added for every parameter plot, including histograms. Whether each
            // one shows is left to its Show... visibility reader.
            InitializeXParameterStatisticPlotColumns();
            // The Y columns pass false where the X columns pass true in the sixth constructor
            // argument. Otherwise the two sets are built the same way, in the same statistic
            // order.
            InitializeYParameterStatisticPlotColumns();

            // Initialize the logic column.
            Columns.Add(new StatisticsColumn(PlotConstants.LogicColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowLogic), ColumnJustification.Left, PlotConstants.LogicColumnIndent, true, false, true));
        }

        /// <summary>
        /// Initializes the statistics table columns.
        /// </summary>
        /// <param name="gateColumnTitle">The gate column title.</param>
        /// <param name="layer">The layer.</param>
        private void InitializeStatisticsTableColumns(string gateColumnTitle, LegendPlot layer)
        {
            // Initialize the gate column.
            Columns.Add(new StatisticsColumn(gateColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowGate), ColumnJustification.Left, 0, true, true, false));

            // The population columns come straight after the gate column. They use the same titles
            // and visibility readers as the parameter-plot population columns, but they read
            // values through LegendStatisticsValueReaders.GetPopulationStatistic and are tagged
            // with a CorrelationStatistic.
            InitializeStatisticTablePopulationStatColumns();
            // The variable per-parameter columns go between the population columns and the logic
            // column. A legend therefore has at least 7 columns: gate, five population and logic.
            InitializeStatisticTableParameterStatColumns(layer);

            // Initialize the logic column.
            Columns.Add(new StatisticsColumn(PlotConstants.LogicColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowLogic), ColumnJustification.Left, PlotConstants.LogicColumnIndent, true, false, true));
        }

        /// <summary>
        /// Initializes the statistics table population stat columns.
        /// </summary>
        private void InitializeStatisticTablePopulationStatColumns()
        {
            // Initialize the count column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.NumberColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowCount), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetPopulationStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetWholeNumberColumnFormat), true, true, true, string.Empty, Scale.Linear, CorrelationStatistic.Count));

            // Initialize the '% of total' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.PctTotalColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowPctTotal), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetPopulationStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetPercentValueColumnFormat), true, true, true, string.Empty, Scale.Linear, CorrelationStatistic.PercentTotal));

            // Initialize the '% gated' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.PctGatedColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowPctGated), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetPopulationStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetPercentValueColumnFormat), true, true, true, string.Empty, Scale.Linear, CorrelationStatistic.PercentGated));

            // Initialize the '(g|p)% gated' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.GptPctGatedColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowGptPctGated), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetPopulationStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetPercentValueColumnFormat), true, true, true, string.Empty, Scale.Linear, CorrelationStatistic.PercentGpg));

            // Initialize the 'Abs Cnt' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.AbsCntColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowAbsCnt), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetPopulationStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetWholeNumberColumnFormat), true, true, true, string.Empty, Scale.Linear, CorrelationStatistic.AbsoluteCount));
        }

        /// <summary>
        /// Initializes the statistics table parameter stat columns.
        /// </summary>
        /// <param name="layer">The layer.</param>
        private void InitializeStatisticTableParameterStatColumns(LegendPlot layer)
        {
            // A legend with no parameter statistics wrapper gets no parameter columns. The caller
            // still appends the logic column afterwards.
            if (layer.ParameterStatisticsWrapper == null)
            {
                return;
            }

            // Column order follows the enumeration order of the outer parameter dictionary and
            // then of each inner scale dictionary. Parameters are grouped together, and within a
            // parameter its scales are grouped.
            foreach(KeyValuePair<string,IDictionary<Scale,ScaleStatistics>> paramStat in layer.ParameterStatisticsWrapper.ParameterStatistics)
            {
                string parameter = paramStat.Key;
                IDictionary<Scale, ScaleStatistics> scaleStatistics = paramStat.Value;

                // Each parameter and scale pair contributes zero to ten columns, one for each Show
                // flag that is set on its ScaleStatistics.
                foreach (KeyValuePair<Scale,ScaleStatistics> scaleStat in scaleStatistics)
                {
                    Scale scale = scaleStat.Key;
                    ScaleStatistics stat = scaleStat.Value;

                    // The checks run in a fixed order: arithmetic mean, CV, geometric mean, HPCV,
                    // maximum, median, median bin, minimum, mode, standard deviation. For example,
                    // a parameter with two scales that both set only ShowArithmeticMean and
                    // ShowStdDev yields four columns: mean then std dev for the first scale, then
                    // the same pair for the second.
                    if (stat.ShowArithmeticMean)
                    {
                        // The title is produced by the layer from the parameter, the scale and the
                        // statistic, so the naming rule lives with LegendPlot rather than here.
                        string statName = layer.GenerateParamStatName(parameter, scale, CorrelationStatistic.ArithmeticMean);
                        // Unlike the population columns, these use the SetTrue visibility reader
                        // instead of a per-statistic Show reader, and they pass false for the last
                        // flag. The parameter, scale and statistic are stored on the column for
                        // the GetParameterStatistic value reader.
                        Columns.Add(new StatisticsValueColumn(statName, new StatisticsVisibleReader(StatisticsVisibleReaders.SetTrue), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetParameterStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false, parameter, scale, CorrelationStatistic.ArithmeticMean));
                    }

                    // CV uses the fractional format like every other parameter statistic here.
                    // None of these columns use the percent format.
                    if (stat.ShowCV)
                    {
                        string statName = layer.GenerateParamStatName(parameter, scale, CorrelationStatistic.CV);
                        Columns.Add(new StatisticsValueColumn(statName, new StatisticsVisibleReader(StatisticsVisibleReaders.SetTrue), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetParameterStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false, parameter, scale, CorrelationStatistic.CV));
                    }
                    // Geometric mean follows CV, which sets this column order. Reordering these
                    // blocks reorders the legend's columns.
                    if (stat.ShowGeometricMean)
                    {
                        string statName = layer.GenerateParamStatName(parameter, scale, CorrelationStatistic.GeometricMean);
                        Columns.Add(new StatisticsValueColumn(statName, new StatisticsVisibleReader(StatisticsVisibleReaders.SetTrue), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetParameterStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false, parameter, scale, CorrelationStatistic.GeometricMean));
                    }

                    // HPCV is added independently of CV, so both can appear for the same parameter
                    // and scale.
                    if (stat.ShowHPCV)
                    {
                        string statName = layer.GenerateParamStatName(parameter, scale, CorrelationStatistic.HPCV);
                        Columns.Add(new StatisticsValueColumn(statName, new StatisticsVisibleReader(StatisticsVisibleReaders.SetTrue), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetParameterStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false, parameter, scale, CorrelationStatistic.HPCV));
                    }

                    // Maximum is checked before minimum, so when both are shown the maximum column
                    // comes first.
                    if (stat.ShowMaximum)
                    {
                        string statName = layer.GenerateParamStatName(parameter, scale, CorrelationStatistic.Maximum);
                        Columns.Add(new StatisticsValueColumn(statName, new StatisticsVisibleReader(StatisticsVisibleReaders.SetTrue), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetParameterStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false, parameter, scale, CorrelationStatistic.Maximum));
                    }

                    if (stat.ShowMedian)
                    {
                        string statName = layer.GenerateParamStatName(parameter, scale, CorrelationStatistic.Median);
                        Columns.Add(new StatisticsValueColumn(statName, new StatisticsVisibleReader(StatisticsVisibleReaders.SetTrue), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetParameterStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false, parameter, scale, CorrelationStatistic.Median));
                    }

                    // Median bin is a separate statistic from median and gets its own column
                    // whenever its flag is set.
                    if (stat.ShowMedianBin)
                    {
                        string statName = layer.GenerateParamStatName(parameter, scale, CorrelationStatistic.MedianBin);
                        Columns.Add(new StatisticsValueColumn(statName, new StatisticsVisibleReader(StatisticsVisibleReaders.SetTrue), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetParameterStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false, parameter, scale, CorrelationStatistic.MedianBin));
                    }

                    if (stat.ShowMinimum)
                    {
                        string statName = layer.GenerateParamStatName(parameter, scale, CorrelationStatistic.Minimum);
                        Columns.Add(new StatisticsValueColumn(statName, new StatisticsVisibleReader(StatisticsVisibleReaders.SetTrue), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetParameterStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false, parameter, scale, CorrelationStatistic.Minimum));
                    }

                    if (stat.ShowMode)
                    {
                        string statName = layer.GenerateParamStatName(parameter, scale, CorrelationStatistic.Mode);
                        Columns.Add(new StatisticsValueColumn(statName, new StatisticsVisibleReader(StatisticsVisibleReaders.SetTrue), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetParameterStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false, parameter, scale, CorrelationStatistic.Mode));
                    }

                    // Standard deviation is always the last column added for a parameter and scale
                    // pair.
                    if (stat.ShowStdDev)
                    {
                        string statName = layer.GenerateParamStatName(parameter, scale, CorrelationStatistic.StdDev);
                        Columns.Add(new StatisticsValueColumn(statName, new StatisticsVisibleReader(StatisticsVisibleReaders.SetTrue), ColumnJustification.Right, 0, new LegendStatisticsValueReader(LegendStatisticsValueReaders.GetParameterStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false, parameter, scale, CorrelationStatistic.StdDev));
                    }
                }
            }
        }
        
        /// <summary>
        /// Initializes the population parameter plot statistics columns.
        /// </summary>
        private void InitializePopulationStatisticPlotColumns()
        {
            // Initialize the '#' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.NumberColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowCount), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetCountStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetWholeNumberColumnFormat), true, true, true));

            // Initialize the '%' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.PctTotalColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowPctTotal), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetPctTotalStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetPercentValueColumnFormat), true, true, true));

            // Initialize the '% Gated' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.PctGatedColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowPctGated), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetPctGatedStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetPercentValueColumnFormat), true, true, true));

            // Initialize the '(g|p)% Gated' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.GptPctGatedColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowGptPctGated), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetGptPctGatedStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetPercentValueColumnFormat), true, true, true));

            // Initialize the 'Abs Cnt' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.AbsCntColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowAbsCnt), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetAbsCntStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetWholeNumberColumnFormat), true, true, true));
        }

        /// <summary>
        /// Initializes the X parameter parameter plot statistics columns.
        /// </summary>
        private void InitializeXParameterStatisticPlotColumns()
        {
            // Initialize the 'X Median' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.XMedianColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowXMedian), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetXMedianStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false));

            // Initialize the 'X Median Bin' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.XMedianBinColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowXMedianBin), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetXMedianBinStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false));

            // Initialize the 'X Arithmetic Mean' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.XArithmeticMeanColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowXArithmeticMean), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetXMeanStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false));

            // Initialize the 'X Mode' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.XModeColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowXMode), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetXModeStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false));

            // Initialize the 'X Stdev' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.XStdevColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowXStdDev), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetXStdDevStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false));

            // Initialize the 'X CV' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.XCvColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowXCv), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetXCvStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false));

            // Initialize the 'X HPCV' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.XHpcvColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowXHpcv), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetXHpcvStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false));

            // Initialize the 'X Min' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.XMinColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowXMin), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetXMinStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false));

            // Initialize the 'X Max' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.XMaxColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowXMax), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetXMaxStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false));

            // Initialize the 'X Geometric Mean' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.XGeometricMeanColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowXGeometricMean), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetXGeometricMeanStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, true, false));
        }

        /// <summary>
        /// Initializes the Y parameter parameter plot statistics columns.
        /// </summary>
        private void InitializeYParameterStatisticPlotColumns()
        {
            // Initialize the 'Y Median' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.YMedianColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowYMedian), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetYMedianStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, false, false));

            // Initialize the 'Y Median Bin' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.YMedianBinColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowYMedianBin), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetYMedianBinStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, false, false));

            // Initialize the 'Y Arithmetic Mean' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.YArithmeticMeanColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowYArithmeticMean), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetYMeanStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, false, false));

            // Initialize the 'Y Mode' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.YModeColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowYMode), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetYModeStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, false, false));

            // Initialize the 'Y Stdev' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.YStdevColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowYStdDev), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetYStdDevStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, false, false));

            // Initialize the 'Y CV' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.YCvColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowYCv), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetYCvStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, false, false));

            // Initialize the 'Y HPCV' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.YHpcvColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowYHpcv), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetYHpcvStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, false, false));

            // Initialize the 'Y Min' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.YMinColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowYMin), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetYMinStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, false, false));

            // Initialize the 'Y Max' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.YMaxColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowYMax), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetYMaxStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, false, false));

            // Initialize the 'Y Geometric Mean' column.
            Columns.Add(new StatisticsValueColumn(PlotConstants.YGeometricMeanColumnTitle, new StatisticsVisibleReader(StatisticsVisibleReaders.ShowYGeometricMean), ColumnJustification.Right, 0, new StatisticsValueReader(StatisticsValueReaders.GetYGeometricMeanStatistic), new StatisticsFormatProvider(StatisticsFormatProviders.GetFractionalNumberColumnFormat), true, false, false));
        }
    }
}
