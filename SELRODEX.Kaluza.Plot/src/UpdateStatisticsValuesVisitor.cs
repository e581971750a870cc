/*
 * Visits the plot layers of a statistics host and refreshes the statistics shown in the host's
 * rows, choosing the refresh by layer type. Information plots are left untouched. Legend, overlay,
 * histogram, radar, density and scatter layers ask each row to recompute its own values. A tree
 * plot does the same and then fills count and percentage cells from the plot's bar data. A
 * correlation plot copies per-analysis values from its series into the cells. Each refresh is
 * skipped while the statistics columns are hidden or the host has no rows.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;


namespace SELRODEX.Kaluza.Plot
{
    public class UpdateStatisticsValuesVisitor : BaseStatisticsVisitor
    {
        public UpdateStatisticsValuesVisitor(IStatisticsHost host) : base(host) { }

        /// <summary>
        /// Information layers get no refresh here, so both of these visits are empty.
        /// </summary>
        public override void Visit(InformationPlot layer)
        {
        }

        public override void Visit(InformationExPlot layer)
        {
        }

        public override void Visit(LegendPlot layer)
        {
            UpdateStatisticsValues();
        }

        public override void Visit(TreePlot layer)
        {
            UpdateStatisticsValues();
            UpdateTreeRowsStatisticsValues(layer);
        }

        public override void Visit(OverlayPlot layer)
        {
            UpdateStatisticsValues();
        }

        public override void Visit(CorrelationPlot layer)
        {
            UpdateCorrelationStatisticsValues(layer);
        }

        public override void Visit(Histogram layer)
        {
            UpdateStatisticsValues();
        }

        public override void Visit(RadarPlot layer)
        {
            UpdateStatisticsValues();
        }

        public override void Visit(DensityPlot layer)
        {
            UpdateStatisticsValues();
        }

        public override void Visit(ScatterPlot layer)
        {
            UpdateStatisticsValues();
        }

        /// <summary>
        /// Rows flagged IsGrandparentGate are updated in a first pass and all other rows in a
        /// second pass, so every grandparent-gate row has updated before any other row does.
        /// </summary>
        private void UpdateStatisticsValues()
        {
            if (!AreStatisticsColumnsVisible)
                return;
            if (Host.Rows.Count <= 0)
                return;

            foreach (var row in Host.Rows)
            {
                if (row.IsGrandparentGate)
                    row.UpdateValues();
            }
            foreach (var row in Host.Rows)
            {
                if (!row.IsGrandparentGate)
                    row.UpdateValues();
            }
        }

        private void UpdateTreeRowsStatisticsValues(TreePlot treePlot)
        {
            if (!AreStatisticsColumnsVisible)
                return;
            if (Host.Rows.Count <= 0)
                return;

            // total stays zero and showValues stays false unless the bar data is valid and there
            // are at least two rows (lastRowIndex > 0). In that case total is the sum of all bins,
            // and values are shown only if the first row's first cell is not in error.
            int total = 0;
            int eventCount = 0;
            bool showValues = false;
            int[] barData = treePlot.GetData();
            bool isError = barData == null || !treePlot.AreAllComputeEngineGatesDefined;
            int lastRowIndex = Host.Rows.Count - 1;

            var computeEnginePlot = treePlot.Plot;
            if (computeEnginePlot != null)
            {
                eventCount = computeEnginePlot.Protocol.Analysis.DataSet.EventCount;
            }

            if (!isError && lastRowIndex > 0)
            {
                total = barData.Sum();
                showValues = !Host.Rows[0].Cells[0].IsError;
            }

            foreach (var row in Host.Rows)
            {
                UpdateTreeRowStatisticsValues(row as TreeStatisticsRow, barData, eventCount, total, showValues, isError);
            }
        }

        /// <summary>
        /// With barData {30, 70}, eventCount 1000 and gatedCount 100, the row for bin 0 gets count
        /// 30, PctTotal 3.0 and PctGated 30.0. A zero divisor yields 0.0 instead of dividing, and a
        /// bin past the end of barData marks the row as an error.
        /// </summary>
        private void UpdateTreeRowStatisticsValues(TreeStatisticsRow row, int[] barData, int eventCount, int gatedCount, bool showValues, bool isError)
        {
            // A row that is not a TreeStatisticsRow arrives here as null from the cast and is
            // skipped.
            if (row == null)
                return;

            if (barData == null || row.Bin >= barData.Length)
                isError = true;

            row.SetIsError(isError);

            int count = 0;
            if (!isError)
            {
                if (showValues)
                {
                    count = barData[row.Bin];
                    row.Count.Value = count;
                    row.PctTotal.Value = (eventCount > 0) ? (count * 100.0) / eventCount : 0.0;
                    row.PctGated.Value = (gatedCount > 0) ? (count * 100.0) / gatedCount : 0.0;
                }
                else
                {
                    row.Count.Value = null;
                    row.PctTotal.Value = null;
                    row.PctGated.Value = null;
                }
            }

            // count stays 0 for error rows and when values are not shown, so with HideEmptyRows
            // on, those rows are hidden as well.
            row.IsHidden = Host.HideEmptyRows && count == 0;
        }

        /// <summary>
        /// Row i shows analysis i: cell 0 gets that analysis's axis label and cell j + 1 gets the
        /// value of parameter i in series j. Rows beyond the analysis count are flagged as errors,
        /// and a null value flags only its own cell.
        /// </summary>
        private void UpdateCorrelationStatisticsValues(CorrelationPlot plot)
        {
            if (!AreStatisticsColumnsVisible)
                return;
            if (Host.Rows.Count <= 0)
                return;

            for (int i = 0; i < Host.Rows.Count; i++)
            {
                var row = Host.Rows[i];

                if (i >= plot.CorrelationAnalyses.Count)
                {
                    row.SetIsError(true);
                }
                else
                {
                    row.SetIsError(false);
                    row.Cells[0].Value = plot.GetAnalysisAxisLabel(i);
                    for (int j = 0; j < plot.CorrelationSeries.Count; j++)
                    {
                        object value = plot.CorrelationSeries[j].Parameters[i].Value;
                        row.Cells[j + 1].Value = value;
                        if (value == null)
                            row.Cells[j + 1].IsError = true;
                    }
                }
            }
        }
    }
}
