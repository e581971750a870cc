/*
 * Records a change to how statistics are shown on the selected sheet items, then applies it by
 * visitor overloads, one per item type. Every nullable flag is tri-state: null leaves the item's
 * current value, while true or false overwrites it. The nested PopulationStatistics and
 * ScaleStatistics classes hold such flags for a model statistics object, with Create to copy one,
 * CheckAgainst to fold several into one, and Apply to write non-null flags back. The gate list and
 * the parameter wrapper are not serialized, so a deserialized copy has them null and skips the
 * gate refresh and the parameter copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetStatisticsAction : BaseSheetItemAction
    {
        /// <summary>
        /// Null keeps each item's ShowStatistics as it is.
        /// </summary>
        private bool? _StatisticsVisible;
        /// <summary>
        /// Written to ShowTheAllItem on histogram, scatter and overlay items only.
        /// </summary>
        private bool? _ShowGateAll;
        /// <summary>
        /// Read only by the tree plot visit, for HideEmptyStatisticsRows.
        /// </summary>
        private bool? _HideEmptyRows;
        /// <summary>
        /// A null group makes its Apply call return at once, so that group of statistics is left
        /// untouched.
        /// </summary>
        private PopulationStatistics _PopulationStatistics;
        /// <summary>
        /// Applied to a histogram's axis, a scatter plot's X axis and an overlay's ScaleStatistics.
        /// </summary>
        private ScaleStatistics _XScaleStatistics;
        /// <summary>
        /// Applied to a scatter plot's Y axis and an overlay's ScaleStatisticsY.
        /// </summary>
        private ScaleStatistics _YScaleStatistics;

        /// <summary>
        /// RefreshGateStatistics copies each gate's UI binding value into IsShownInStatsPane after
        /// a visit.
        /// </summary>
        [NonSerialized]
        private IList<Model.IFiltableGate> _GateStatistics;

        /// <summary>
        /// Set only by the transform menu constructor, and copied into a StatisticsSheetItem's
        /// ParameterStatistics.
        /// </summary>
        [NonSerialized]
        private Model.ParameterStatisticsWrapper _ParamStats;

        #region Serializable classes for describing how to apply the statistics actions to the sheet items.

        /// <summary>
        /// Nullable copy of the five population flags, where null means leave the model value
        /// alone.
        /// </summary>
        [Serializable]
        internal class PopulationStatistics
        {
            public bool? ShowCount { get; set; }
            public bool? ShowPercentTotal { get; set; }
            public bool? ShowPercentGated { get; set; }
            public bool? ShowGparentPercentGated { get; set; }
            public bool? ShowAbsCnt { get; set; }

            /// <summary>
            /// All flags start null, so applying a fresh instance changes nothing.
            /// </summary>
            public PopulationStatistics()
                : this(null)
            { }

            /// <summary>
            /// Sets every flag to one value; for example, new PopulationStatistics(false) turns all
            /// five off when applied.
            /// </summary>
            public PopulationStatistics(bool? value)
            {
                ShowCount = value;
                ShowPercentTotal = value;
                ShowPercentGated = value;
                ShowGparentPercentGated = value;
                ShowAbsCnt = value;
            }

            /// <summary>
            /// Null in gives null out, so a missing model object keeps Apply a no-op later.
            /// </summary>
            public static PopulationStatistics Create(Model.PopulationStatistics modelStats)
            {
                if (modelStats == null)
                    return null;
                return new PopulationStatistics
                {
                    ShowCount = modelStats.ShowCount,
                    ShowPercentTotal = modelStats.ShowPercentTotal,
                    ShowPercentGated = modelStats.ShowPercentGated,
                    ShowGparentPercentGated = modelStats.ShowGparentPercentGated,
                    ShowAbsCnt = modelStats.ShowAbsCnt,
                };
            }

            /// <summary>
            /// Merges one more model object into stats and returns that same instance, changed in
            /// place. With no stats yet, it starts from a copy of the model. After that, a flag
            /// that differs from the model becomes null. For example, stats.ShowCount true against
            /// a model with false becomes null, so Apply later leaves each item's own ShowCount
            /// alone. A flag that is already null stays null on later calls.
            /// </summary>
            public static PopulationStatistics CheckAgainst(PopulationStatistics stats, Model.PopulationStatistics modelStats)
            {
                if (modelStats == null)
                    return stats;
                if (stats == null)
                    return Create(modelStats);
                // If any setting in the PopulationStatistics on the model differs from the setting on our action, clear the action setting to unset
                if (modelStats.ShowCount != stats.ShowCount)
                    stats.ShowCount = null;
                if (modelStats.ShowPercentTotal != stats.ShowPercentTotal)
                    stats.ShowPercentTotal = null;
                if (modelStats.ShowPercentGated != stats.ShowPercentGated)
                    stats.ShowPercentGated = null;
                if (modelStats.ShowGparentPercentGated != stats.ShowGparentPercentGated)
                    stats.ShowGparentPercentGated = null;
                if (modelStats.ShowAbsCnt != stats.ShowAbsCnt)
                    stats.ShowAbsCnt = null;
                return stats;
            }

            /// <summary>
            /// Writes only non-null flags. For example, ShowCount null with ShowAbsCnt false
            /// changes only ShowAbsCnt on the model. A null on either side does nothing.
            /// </summary>
            public static void Apply(PopulationStatistics stats, Model.PopulationStatistics modelStats)
            {
                if (stats == null || modelStats == null)
                    return;
                modelStats.ShowCount = stats.ShowCount ?? modelStats.ShowCount;
                modelStats.ShowPercentGated = stats.ShowPercentGated ?? modelStats.ShowPercentGated;
                modelStats.ShowPercentTotal = stats.ShowPercentTotal ?? modelStats.ShowPercentTotal;
                modelStats.ShowGparentPercentGated = stats.ShowGparentPercentGated ?? modelStats.ShowGparentPercentGated;
                modelStats.ShowAbsCnt = stats.ShowAbsCnt ?? modelStats.ShowAbsCnt;
            }
        }

        /// <summary>
        /// Same tri-state scheme as PopulationStatistics, for the ten per-axis statistics.
        /// </summary>
        [Serializable]
        internal class ScaleStatistics
        {
            public bool? ShowCV { get; set; }
            public bool? ShowHPCV { get; set; }
            public bool? ShowMaximum { get; set; }
            public bool? ShowArithmeticMean { get; set; }
            public bool? ShowMedian { get; set; }
            public bool? ShowMedianBin { get; set; }
            public bool? ShowMinimum { get; set; }
            public bool? ShowMode { get; set; }
            public bool? ShowStdDev { get; set; }
            public bool? ShowGeometricMean { get; set; }

            public ScaleStatistics()
                : this(null)
            { }

            /// <summary>
            /// One value for all ten flags; null makes the instance a no-op when applied.
            /// </summary>
            public ScaleStatistics(bool? value)
            {
                ShowCV = value;
                ShowHPCV = value;
                ShowMaximum = value;
                ShowArithmeticMean = value;
                ShowMedian = value;
                ShowMedianBin = value;
                ShowMinimum = value;
                ShowMode = value;
                ShowStdDev = value;
                ShowGeometricMean = value;
            }

            /// <summary>
            /// Returns null for a null model, which keeps the matching axis untouched when applied.
            /// </summary>
            public static ScaleStatistics Create(Model.ScaleStatistics modelStats)
            {
                if (modelStats == null)
                    return null;
                return new ScaleStatistics
                {
                    ShowCV = modelStats.ShowCV,
                    ShowHPCV = modelStats.ShowHPCV,
                    ShowMaximum = modelStats.ShowMaximum,
                    ShowArithmeticMean = modelStats.ShowArithmeticMean,
                    ShowMedian = modelStats.ShowMedian,
                    ShowMedianBin = modelStats.ShowMedianBin,
                    ShowMinimum = modelStats.ShowMinimum,
                    ShowMode = modelStats.ShowMode,
                    ShowStdDev = modelStats.ShowStdDev,
                    ShowGeometricMean = modelStats.ShowGeometricMean,
                };
            }

            /// <summary>
            /// Same merge as PopulationStatistics.CheckAgainst. Flags where the model disagrees
            /// become null, and the instance passed in is changed and returned.
            /// </summary>
            public static ScaleStatistics CheckAgainst(ScaleStatistics stats, Model.ScaleStatistics modelStats)
            {
                if (modelStats == null)
                    return stats;
                if (stats == null)
                    return Create(modelStats);
                // If any setting in the ScaleStatistics on the model differs from the setting on our action, clear the action setting to unset
                if (modelStats.ShowCV != stats.ShowCV)
                    stats.ShowCV = null;
                if (modelStats.ShowHPCV != stats.ShowHPCV)
                    stats.ShowHPCV = null;
                if (modelStats.ShowMaximum != stats.ShowMaximum)
                    stats.ShowMaximum = null;
                if (modelStats.ShowArithmeticMean != stats.ShowArithmeticMean)
                    stats.ShowArithmeticMean = null;
                if (modelStats.ShowMedian != stats.ShowMedian)
                    stats.ShowMedian = null;
                if (modelStats.ShowMedianBin != stats.ShowMedianBin)
                    stats.ShowMedianBin = null;
                if (modelStats.ShowMinimum != stats.ShowMinimum)
                    stats.ShowMinimum = null;
                if (modelStats.ShowMode != stats.ShowMode)
                    stats.ShowMode = null;
                if (modelStats.ShowStdDev != stats.ShowStdDev)
                    stats.ShowStdDev = null;
                if (modelStats.ShowGeometricMean != stats.ShowGeometricMean)
                    stats.ShowGeometricMean = null;
                return stats;
            }

            /// <summary>
            /// Null flags keep the axis's current setting; a null on either side makes the call do
            /// nothing.
            /// </summary>
            public static void Apply(ScaleStatistics stats, Model.ScaleStatistics modelStats)
            {
                if (stats == null || modelStats == null)
                    return;
                modelStats.ShowCV = stats.ShowCV ?? modelStats.ShowCV;
                modelStats.ShowHPCV = stats.ShowHPCV ?? modelStats.ShowHPCV;
                modelStats.ShowMaximum = stats.ShowMaximum ?? modelStats.ShowMaximum;
                modelStats.ShowArithmeticMean = stats.ShowArithmeticMean ?? modelStats.ShowArithmeticMean;
                modelStats.ShowMedian = stats.ShowMedian ?? modelStats.ShowMedian;
                modelStats.ShowMedianBin = stats.ShowMedianBin ?? modelStats.ShowMedianBin;
                modelStats.ShowMinimum = stats.ShowMinimum ?? modelStats.ShowMinimum;
                modelStats.ShowMode = stats.ShowMode ?? modelStats.ShowMode;
                modelStats.ShowStdDev = stats.ShowStdDev ?? modelStats.ShowStdDev;
                modelStats.ShowGeometricMean = stats.ShowGeometricMean ?? modelStats.ShowGeometricMean;
            }
        }

        #endregion

        /// <summary>
        /// Used to set stats for the Overlay Menu.
        /// </summary>
        internal SetStatisticsAction(SheetItemSelection selection, bool? statisticsVisible, bool? hideEmptyRows, PopulationStatistics popStats, ScaleStatistics xScaleStats, ScaleStatistics yScaleStats)
            : this(selection, statisticsVisible, hideEmptyRows, true, popStats, xScaleStats, yScaleStats, null)
        { }

        /// <summary>
        /// Same as the full constructor, but with no gate list, so no gate refresh happens.
        /// </summary>
        internal SetStatisticsAction(SheetItemSelection selection, bool? statisticsVisible, bool? hideEmptyRows, bool? showGateAll, PopulationStatistics popStats, ScaleStatistics xScaleStats, ScaleStatistics yScaleStats)
            : this(selection, statisticsVisible, hideEmptyRows, showGateAll, popStats, xScaleStats, yScaleStats, null) { }

        /// <summary>
        /// Stores the arguments as given. Null arguments mean those settings are left as they are
        /// when visited.
        /// </summary>
        internal SetStatisticsAction(SheetItemSelection selection, bool? statisticsVisible, bool? hideEmptyRows, bool? showGateAll, PopulationStatistics popStats, ScaleStatistics xScaleStats, ScaleStatistics yScaleStats, IList<Model.IFiltableGate> gateStats) : base(selection)
        {
            _StatisticsVisible = statisticsVisible;
            _HideEmptyRows = hideEmptyRows;
            _PopulationStatistics = popStats;
            _XScaleStatistics = xScaleStats;
            _YScaleStatistics = yScaleStats;
            _ShowGateAll = showGateAll;
            _GateStatistics = gateStats;
        }

        /// <summary>
        /// Used to set stats for the Transform Menu.
        /// </summary>
        internal SetStatisticsAction(SheetItemSelection selection, bool? statisticsVisible, bool? hideEmptyRows, PopulationStatistics popStats, Model.ParameterStatisticsWrapper paramStats) : base(selection)
        {
            // Scale statistics, _ShowGateAll and _GateStatistics stay null here, so visits leave
            // the axes and the All item untouched.
            _StatisticsVisible = statisticsVisible;
            _HideEmptyRows = hideEmptyRows;
            _PopulationStatistics = popStats;
            _ParamStats = paramStats;
        }

        /// <summary>
        /// Runs only on the histogram, scatter and overlay visits, and does nothing when no gate
        /// list was given.
        /// </summary>
        private void RefreshGateStatistics()
        {
            if (_GateStatistics != null)
            {
                foreach (var stat in _GateStatistics)
                {
                    stat.IsShownInStatsPane = stat.IsShownInStatsPaneForUIBinding;
                }
            }
        }
#region BaseSheetItemAction implementation

        public override string Description
        {
            get { return Properties.Resources.Sheet_SetStatisticsActionDescription; }
        }

        /// <summary>
        /// Histograms have one axis, so only the X scale statistics apply.
        /// </summary>
        public override void Visit(Model.HistogramPlotSheetItem item)
        {
            PopulationStatistics.Apply(_PopulationStatistics, item.Statistics);
            ScaleStatistics.Apply(_XScaleStatistics, item.Axis.Statistics);
            item.ShowStatistics = _StatisticsVisible ?? item.ShowStatistics;
            item.ShowTheAllItem = _ShowGateAll ?? item.ShowTheAllItem;
            RefreshGateStatistics();
        }

        /// <summary>
        /// The only visit that applies _HideEmptyRows.
        /// </summary>
        public override void Visit(Model.TreePlotSheetItem item)
        {
            PopulationStatistics.Apply(_PopulationStatistics, item.Statistics);
            item.ShowStatistics = _StatisticsVisible ?? item.ShowStatistics;
            item.HideEmptyStatisticsRows = _HideEmptyRows ?? item.HideEmptyStatisticsRows;

            // Runs after Apply, so a ShowAbsCnt of true requested by the action is forced back to
            // false when RadialMenuUtilities reports that statistic unavailable. Swapping the
            // order would let the action turn it on.
            var availableAbsCntStat = RadialMenuUtilities.GetAbsCntStatisticsVisibility(item);
            if (!availableAbsCntStat)
            {
                item.Statistics.ShowAbsCnt = false;
            }
            // Same override for the grandparent percent, again placed after Apply so it wins.
            var availableGptStat = RadialMenuUtilities.GetGptStatisticsVisibility(item);
            if (!availableGptStat)
            {
                item.Statistics.ShowGparentPercentGated = false;
            }
        }

        /// <summary>
        /// Only the absolute count is checked here; the grandparent percent is applied as
        /// requested.
        /// </summary>
        public override void Visit(Model.RadarPlotSheetItem item)
        {
            PopulationStatistics.Apply(_PopulationStatistics, item.Statistics);
            item.ShowStatistics = _StatisticsVisible ?? item.ShowStatistics;

            var availableAbsCntStat = RadialMenuUtilities.GetAbsCntStatisticsVisibility(item);
            if (!availableAbsCntStat)
            {
                item.Statistics.ShowAbsCnt = false;
            }
        }

        /// <summary>
        /// Both axes get their own scale statistics, then the gate list is synced.
        /// </summary>
        public override void Visit(Model.ScatterPlotSheetItem item)
        {
            PopulationStatistics.Apply(_PopulationStatistics, item.Statistics);
            ScaleStatistics.Apply(_XScaleStatistics, item.XAxis.Statistics);
            ScaleStatistics.Apply(_YScaleStatistics, item.YAxis.Statistics);
            item.ShowStatistics = _StatisticsVisible ?? item.ShowStatistics;
            item.ShowTheAllItem = _ShowGateAll ?? item.ShowTheAllItem;
            RefreshGateStatistics();
        }

        /// <summary>
        /// The availability overrides run between the population Apply and the scale statistics, so
        /// they can only undo population flags.
        /// </summary>
        public override void Visit(Model.OverlaySheetItem item)
        {
            PopulationStatistics.Apply(_PopulationStatistics, item.Statistics);

            var availableAbsCntStat = RadialMenuUtilities.GetAbsCntStatisticsVisibility(item);
            if (!availableAbsCntStat)
            {
                item.Statistics.ShowAbsCnt = false;
            }
            var availableGptStat = RadialMenuUtilities.GetGptStatisticsVisibility(item);
            if (!availableGptStat)
            {
                item.Statistics.ShowGparentPercentGated = false;
            }

            ScaleStatistics.Apply(_XScaleStatistics, item.ScaleStatistics);
            ScaleStatistics.Apply(_YScaleStatistics, item.ScaleStatisticsY);
            item.ShowStatistics = _StatisticsVisible ?? item.ShowStatistics;
            item.ShowTheAllItem = _ShowGateAll ?? item.ShowTheAllItem;
            RefreshGateStatistics();
        }

        /// <summary>
        /// No scale statistics or gate settings apply here. Parameter statistics are copied only
        /// when this action came from the transform menu constructor.
        /// </summary>
        public override void Visit(Model.StatisticsSheetItem item)
        {
            PopulationStatistics.Apply(_PopulationStatistics, item.Statistics);
            item.ShowStatistics = _StatisticsVisible ?? item.ShowStatistics;
            if (_ParamStats != null)
                _ParamStats.CopyTo(item.ParameterStatistics);
        }

        // No other sheet items have statistics, so these are just no-ops
        public override void Visit(Model.ImageSheetItem item) { }
        public override void Visit(Model.InformationSheetItem item) { }
        public override void Visit(Model.InformationExSheetItem item) { }
        public override void Visit(Model.CytoSettingsSheetItem item) { }
        public override void Visit(Model.PageNumberSheetItem item) { }
        public override void Visit(Model.TextSheetItem item) { }
        public override void Visit(Model.DateTimeSheetItem item) { }
        public override void Visit(Model.QCSheetItem item) { }
        public override void Visit(Model.CorrelationSheetItem item) { }

#endregion
    }
}
