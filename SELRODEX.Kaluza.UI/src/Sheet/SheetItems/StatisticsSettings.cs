/*
 * Carries a sheet item's statistics display options and applies them to either the statistics
 * surface of a PlotControl or a LegendPlot. Number formatting is copied from the user settings
 * when an instance is built. Which statistics appear comes from the PopulationStatistics plus
 * either per-axis ScaleStatistics or a ParameterStatisticsWrapper, depending on the constructor
 * used. When grandparent percent gated is on, applying the settings also builds a
 * gate-to-grandparent map from the protocol gates of the stored sheet item. The ApplyACSettings
 * overloads copy the data set's absolute count setting onto the same two targets.
 */
using System;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Properties;
using System.Collections.Generic;
using System.Linq;
using StatisticsPlot = SELRODEX.Kaluza.Plot.StatisticsPlot;


namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    public class StatisticsSettings
    {
        #region Fields

        /// <summary>
        /// Sheet item whose protocol supplies the gates for the grandparent map; set once by each
        /// constructor and never changed.
        /// </summary>
        private readonly SheetItem _BasicSheetItem;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds settings with population statistics only. Both axes are null, so
        /// ApplySettings(PlotControl) turns every X and Y statistic off, and ParameterStatistics
        /// stays null.
        /// </summary>
        public StatisticsSettings(bool displayStats, PopulationStatistics populationStats,
            SheetItem basicSheetItem)
            : this(displayStats, populationStats, (ScaleStatistics)null, (ScaleStatistics)null, basicSheetItem)
        {
        }

        public StatisticsSettings(bool displayStats, PopulationStatistics populationStats,
           ScaleStatistics xStats, ScaleStatistics yStats, SheetItem basicSheetItem)
        {
            // The formatting values are read from the user settings once, here, so later changes
            // to those settings reach a plot only through a new instance.
            FractionalNumberDecimalDigits = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_Statistics_Float_NumberDecimalPlaces;
            PercentValueDecimalDigits = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_Statistics_Percent_NumberDecimalPlaces;
            UseFractionalNumberGroupSeparator = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_Statistics_Float_UseThousandsSeparator;
            UseWholeNumberGroupSeparator = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_Statistics_Integer_UseThousandsSeparator;
            ShowStats = displayStats;
            Population = populationStats;
            XAxis = xStats;
            YAxis = yStats;
            _BasicSheetItem = basicSheetItem;
        }

        #endregion

        #region Properties

        public int FractionalNumberDecimalDigits { get; private set; }
        public int PercentValueDecimalDigits { get; private set; }
        public bool UseFractionalNumberGroupSeparator { get; private set; }
        public bool UseWholeNumberGroupSeparator { get; private set; }
        public bool ShowStats { get; private set; }
        public PopulationStatistics Population { get; private set; }
        public ScaleStatistics XAxis { get; private set; }
        public ScaleStatistics YAxis { get; private set; }
        
        #endregion

        #region Methods

        /// <summary>
        /// Copies the flags onto the plot's statistics surface. Population must be non-null because
        /// its flags are read unconditionally. A null axis turns all ten statistics for that axis
        /// off, so flags from an earlier call never linger.
        /// </summary>
        public void ApplySettings(PlotControl display)
        {
            display.ShowStats = ShowStats;
            var statisticsPlot = display.StatisticsSurface.Plot;
            statisticsPlot.FractionalNumberDecimalDigits = FractionalNumberDecimalDigits;
            statisticsPlot.PercentValueDecimalDigits = PercentValueDecimalDigits;
            statisticsPlot.UseFractionalNumberGroupSeparator = UseFractionalNumberGroupSeparator;
            statisticsPlot.UseWholeNumberGroupSeparator = UseWholeNumberGroupSeparator;

            statisticsPlot.ShowCount = Population.ShowCount;
            statisticsPlot.ShowPctGated = Population.ShowPercentGated;
            statisticsPlot.ShowGptPctGated = Population.ShowGparentPercentGated;
            statisticsPlot.ShowPctTotal = Population.ShowPercentTotal;
            statisticsPlot.ShowAbsCnt = Population.ShowAbsCnt;
            // The grandparent map is rebuilt only when grandparent percent is requested; otherwise
            // the plot keeps whatever map it already had.
            if (Population.ShowGparentPercentGated)
            {
                CreateGparentPercentGatedMap(statisticsPlot);
            }
            if (XAxis != null)
            {
                statisticsPlot.ShowXCv = XAxis.ShowCV;
                statisticsPlot.ShowXHpcv = XAxis.ShowHPCV;
                statisticsPlot.ShowXMax = XAxis.ShowMaximum;
                statisticsPlot.ShowXArithmeticMean = XAxis.ShowArithmeticMean;
                statisticsPlot.ShowXMedian = XAxis.ShowMedian;
                statisticsPlot.ShowXMedianBin = XAxis.ShowMedianBin;
                statisticsPlot.ShowXMin = XAxis.ShowMinimum;
                statisticsPlot.ShowXMode = XAxis.ShowMode;
                statisticsPlot.ShowXStdDev = XAxis.ShowStdDev;
                statisticsPlot.ShowXGeometricMean = XAxis.ShowGeometricMean;
            }
            else
            {
                statisticsPlot.ShowXCv = false;
                statisticsPlot.ShowXHpcv = false;
                statisticsPlot.ShowXMax = false;
                statisticsPlot.ShowXArithmeticMean = false;
                statisticsPlot.ShowXMedian = false;
                statisticsPlot.ShowXMedianBin = false;
                statisticsPlot.ShowXMin = false;
                statisticsPlot.ShowXMode = false;
                statisticsPlot.ShowXStdDev = false;
                statisticsPlot.ShowXGeometricMean = false;
            }

            if (YAxis != null)
            {
                statisticsPlot.ShowYCv = YAxis.ShowCV;
                statisticsPlot.ShowYHpcv = YAxis.ShowHPCV;
                statisticsPlot.ShowYMax = YAxis.ShowMaximum;
                statisticsPlot.ShowYArithmeticMean = YAxis.ShowArithmeticMean;
                statisticsPlot.ShowYMedian = YAxis.ShowMedian;
                statisticsPlot.ShowYMedianBin = YAxis.ShowMedianBin;
                statisticsPlot.ShowYMin = YAxis.ShowMinimum;
                statisticsPlot.ShowYMode = YAxis.ShowMode;
                statisticsPlot.ShowYStdDev = YAxis.ShowStdDev;
                statisticsPlot.ShowYGeometricMean = YAxis.ShowGeometricMean;
            }
            else
            {
                statisticsPlot.ShowYCv = false;
                statisticsPlot.ShowYHpcv = false;
                statisticsPlot.ShowYMax = false;
                statisticsPlot.ShowYArithmeticMean = false;
                statisticsPlot.ShowYMedian = false;
                statisticsPlot.ShowYMedianBin = false;
                statisticsPlot.ShowYMin = false;
                statisticsPlot.ShowYMode = false;
                statisticsPlot.ShowYStdDev = false;
                statisticsPlot.ShowYGeometricMean = false;
            }
        }


        /// <summary>
        /// Applies the settings to a legend and records whether its statistics columns changed. The
        /// presenter's ApplyPlotSettings reads StatisticSettingIsChanged to choose between
        /// rebuilding every parameter row and updating the rows in place.
        /// </summary>
        public void ApplySettings(LegendPlot statsPlot)
        {
            statsPlot.PercentValueDecimalDigits = PercentValueDecimalDigits;
            statsPlot.UseWholeNumberGroupSeparator = UseWholeNumberGroupSeparator;
            statsPlot.FractionalNumberDecimalDigits = FractionalNumberDecimalDigits;
            if (ShowStats)
            {
                // This compares the plot's current flags with the new ones before they are
                // overwritten below, so the order must be kept. Example: a legend showing count
                // while Population.ShowCount is false yields true.
                statsPlot.StatisticSettingIsChanged =
                    statsPlot.ShowCount != Population.ShowCount ||
                    statsPlot.ShowPctGated != Population.ShowPercentGated ||
                    statsPlot.ShowPctTotal != Population.ShowPercentTotal ||
                    statsPlot.ShowGptPctGated != Population.ShowGparentPercentGated ||
                    statsPlot.ShowAbsCnt != Population.ShowAbsCnt;
                // A differing parameter wrapper also counts as a change. It is detected with
                // Equals against the wrapper stored on the previous call.
                if (statsPlot.ParameterStatisticsWrapper != null && ParameterStatistics != null)
                {
                    statsPlot.StatisticSettingIsChanged |= (!(statsPlot.ParameterStatisticsWrapper.Equals(ParameterStatistics)));
                }

            }
            else
            {
                // Hiding statistics always forces a full rebuild of the rows.
                statsPlot.StatisticSettingIsChanged = true;
            }
           
            // Each flag is on only when statistics are shown and the matching population flag is
            // set.
            statsPlot.ShowCount = ShowStats && Population.ShowCount;
            statsPlot.ShowPctGated = ShowStats && Population.ShowPercentGated;
            statsPlot.ShowGptPctGated = ShowStats && Population.ShowGparentPercentGated;
            statsPlot.ShowPctTotal = ShowStats && Population.ShowPercentTotal;
            // Unlike the flags above, the map is built from the population flag alone, whether or
            // not statistics are shown.
            if (Population.ShowGparentPercentGated)
            {
                CreateGparentPercentGatedMap(statsPlot);
            }
            statsPlot.ShowAbsCnt = ShowStats && Population.ShowAbsCnt;

            // The stored wrapper is the baseline for the next comparison. It is a clone of the
            // current wrapper when statistics are shown, and otherwise a fresh wrapper for the
            // same sheet item.
            if (ShowStats)
            {
                statsPlot.ParameterStatisticsWrapper = ParameterStatistics.Clone();
            }
            else
            {
                statsPlot.ParameterStatisticsWrapper = new ParameterStatisticsWrapper(ParameterStatistics.SheetItem);
            }
        }

        /// <summary>
        /// Builds child-to-grandparent engine ID pairs in two passes. The first pass maps child to
        /// parent for each gate that has both an engine ID and an input gate; the second joins that
        /// map with itself. Example: gate 1, gate 2 with input 1 and gate 3 with input 2 give
        /// parents {2→1, 3→2}. Entry 2→1 matches child 3, whose value is 2, so the result is {3→1}.
        /// Gate 2 gets no entry because its parent has no parent.
        /// </summary>
        public void CreateGparentPercentGatedMap(StatisticsPlot statisticsPlot)
        {
            // Count() enumerates the gates once and serves only as the initial capacity of the
            // dictionaries.
            Int32 numberOfTerms = _BasicSheetItem.Protocol.Gates.AllGates.Count();

            IDictionary<int?, int?> parentGateMap = new Dictionary<int?, int?>(numberOfTerms);
            IDictionary<int?, int?> gParentGateMap = new Dictionary<int?, int?>(numberOfTerms);

            foreach (var gate in _BasicSheetItem.Protocol.Gates.AllGates)
            {
                if (gate.InputGate != null)
                {
                    if (gate.EngineID != null)
                    {
                        // Only non-null engine IDs become keys, so the join below never matches an
                        // entry whose parent value is null.
                        parentGateMap[gate.EngineID] = gate.InputGate.EngineID;
                    }
                }
            }

            // Pairwise scan over the parent map, quadratic in the number of gates: for every entry
            // whose parent is gateEntry's gate, gateEntry's own parent becomes that entry's grandparent.
            foreach (var gateEntry in parentGateMap)
            {
                int? key = gateEntry.Key;
                foreach (var childEntry in parentGateMap)
                {
                    var val = childEntry.Value;
                    if (val == key)
                    {
                        // Each child has one parent value and keys are unique, so each child is
                        // written at most once.
                        gParentGateMap[childEntry.Key] = gateEntry.Value;
                    }
                }
            }

            // Replaces the plot's map; a gate missing from it has no grandparent.
            statisticsPlot.GrandParentGateMap = gParentGateMap;
        }

        /// <summary>
        /// Same two-pass build as the StatisticsPlot overload, with the result assigned to the
        /// legend; the worked example there applies unchanged.
        /// </summary>
        public void CreateGparentPercentGatedMap(LegendPlot legendPlot)
        {
            Int32 numberOfTerms = _BasicSheetItem.Protocol.Gates.AllGates.Count();

            IDictionary<int?, int?> parentGateMap = new Dictionary<int?, int?>(numberOfTerms);
            IDictionary<int?, int?> gParentGateMap = new Dictionary<int?, int?>(numberOfTerms);
            IDictionary<int?, int?> gGrandParentGateMap = new Dictionary<int?, int?>(numberOfTerms);
            foreach (var gate in _BasicSheetItem.Protocol.Gates.AllGates)
            {
                if (gate.InputGate != null)
                {
                    if (gate.EngineID != null)
                    {
                        parentGateMap[gate.EngineID] = gate.InputGate.EngineID;
                    }
                }
            }

            foreach (var gateEntry in parentGateMap)
            {
                int? key = gateEntry.Key;
                foreach (var childEntry in parentGateMap)
                {
                    var val = childEntry.Value;
                    if (val == key)
                    {
                        gParentGateMap[childEntry.Key] = gateEntry.Value;
                    }
                }
            }

            legendPlot.GrandParentGateMap = gParentGateMap;
        }

        /// <summary>
        /// Does nothing when the statistics surface has no plot. Otherwise the plot gets a Clone of
        /// the data set's absolute count setting, or null when the data set has none, which clears
        /// any earlier setting.
        /// </summary>
        public void ApplyACSettings(SheetItem Item, PlotControl plot)
        {
            if (plot.StatisticsSurface.Plot != null)
            {
                StatisticsPlot p = plot.StatisticsSurface.Plot;
                AbsoluteCountSetting a = Item.GetDataSetRef().DataSet.ACSetting;
                if (a != null)
                    p.ACSetting = Item.GetDataSetRef().DataSet.ACSetting.Clone();
                else
                    p.ACSetting = null;
            }
        }

        /// <summary>
        /// Same as the PlotControl overload, without the surface check.
        /// </summary>
        public void ApplyACSettings(SheetItem Item, LegendPlot legendPlot)
        {
            AbsoluteCountSetting a = Item.GetDataSetRef().DataSet.ACSetting;
            if (a != null)
                legendPlot.ACSetting = Item.GetDataSetRef().DataSet.ACSetting.Clone();
            else
                legendPlot.ACSetting = null;
        }

        #endregion

        /// <summary>
        /// Set only by the constructor that takes a ParameterStatisticsWrapper; the other
        /// constructors leave it null. ApplySettings(LegendPlot) reads it.
        /// </summary>
        public ParameterStatisticsWrapper ParameterStatistics { get; private set; }

        /// <summary>
        /// Legend variant: takes parameter statistics instead of per-axis statistics, so XAxis and
        /// YAxis stay null.
        /// </summary>
        public StatisticsSettings(bool displayStats, PopulationStatistics populationStats, ParameterStatisticsWrapper parameterStats,
            SheetItem basicSheetItem)
        {
            FractionalNumberDecimalDigits = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_Statistics_Float_NumberDecimalPlaces;
            PercentValueDecimalDigits = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_Statistics_Percent_NumberDecimalPlaces;
            UseFractionalNumberGroupSeparator = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_Statistics_Float_UseThousandsSeparator;
            UseWholeNumberGroupSeparator = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_Statistics_Integer_UseThousandsSeparator;
            ShowStats = displayStats;
            Population = populationStats;
            ParameterStatistics = parameterStats;
           _BasicSheetItem = basicSheetItem;
        }

    }
}
