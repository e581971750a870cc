/*
 * Computes parameter and population statistics for one data set. It adds a temporary statistics
 * object to the compute engine's analysis protocol, reads its values and then removes it again.
 * The four public methods differ only in the gate passed on: the all-gate value -1 or a
 * caller-supplied gate ID. Each private worker resolves the worklist entry and the data set, then
 * looks up the engine analysis by the data set's engine ID. If that analysis is absent, the worker
 * returns silently. Results are written back into the caller's statistics object, whose Compute
 * flags choose what the engine calculates.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Plugin.DataObject;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using PopulationStatistics = SELRODEX.Kaluza.Plugin.DataObject.PopulationStatistics;
namespace SELRODEX.Kaluza.Plugin
{
    public class StatisticService : BasePluginService
    {
        /// <summary>
        /// Sentinel base gate meaning every event rather than a particular gate; it is also the
        /// default gateId of both workers.
        /// </summary>
        private int CE_ALLGATE_APPLICATION_ID = -1;
        internal StatisticService(PluginServiceManager host)
            : base(host)
        {
        }

        /// <summary>
        /// Fills computeStatistics for one parameter across all events; the scale picks the display
        /// transformation applied before conversion.
        /// </summary>
        public void GetParameterStatisticValue(int selectedWorklistEntryIndex, int dataSetIndex, string parameterName,
         StatisticsScale scale, ParameterStatistics computeStatistics)
        {
            GetParameterStatisticValueOfGate(selectedWorklistEntryIndex, dataSetIndex, parameterName, scale,
                    computeStatistics, CE_ALLGATE_APPLICATION_ID);
        }
        /// <summary>
        /// Same as the all-events variant, but restricted to gateId, which is handed to the engine
        /// unchanged.
        /// </summary>
        public void GetGateParameterStatisticValue(int selectedWorklistEntryIndex, int dataSetIndex, string parameterName,
         StatisticsScale scale, ParameterStatistics computeStatistics, int gateId)
        {
            GetParameterStatisticValueOfGate(selectedWorklistEntryIndex, dataSetIndex, parameterName, scale,
                   computeStatistics, gateId);
        }

        private void GetParameterStatisticValueOfGate(int selectedWorklistEntryIndex, int dataSetIndex, string parameterName,
         StatisticsScale scale, ParameterStatistics computeStatistics, int gateId = -1)
        {
            WorklistEntry worklistEntry = null;
            // When the current entry's owner has no owner, selectedWorklistEntryIndex is ignored
            // and the current entry is used; otherwise the index picks an entry from the
            // collection three owners up.
            if (Host.CurrentWorkListEntry.Owner.Owner == null)
            {
                worklistEntry = Host.CurrentWorkListEntry;
            }
            else
            {
                worklistEntry = Host.CurrentWorkListEntry.Owner.Owner.Owner[selectedWorklistEntryIndex];
            }
            DataSet dataSet = worklistEntry.FindDataSet(dataSetIndex);
            // The measurement is looked up by name; a null or invalid measurement returns with
            // computeStatistics left untouched.
            Measurement measurement = dataSet.Owner.Protocol.Measurements[parameterName];
            if (measurement == null || !measurement.IsValid) return;
            // EngineID must hold a value, since reading Value on an empty nullable throws.
            if (KaluzaComputeEngine.Current.Analyses.Contains(dataSet.EngineID.Value))
            {
                var analysis = KaluzaComputeEngine.Current.Analyses[dataSet.EngineID.Value];
                var computeStatistic = analysis.Protocol.CreateStatistics();
                computeStatistic.SetBaseGate(gateId);
                computeStatistic.Axes[0].SetParameter(measurement.ID);
                Double? timeStep = measurement.GetOrCalculateTimeStepForDataSet(false);
                // Time measurements are scaled by the data set's time step (for example, a step of
                // 0.1 gives a unit scale of 0.1); every other measurement, or a time measurement
                // with no step, uses 1.0.
                Double scale_ = (measurement.MeasurementType == SignalMeasurement.Time && timeStep.HasValue) ? timeStep.Value : 1.0;
                computeStatistic.Axes[0].SetUnitScale(scale_);
                if (scale == StatisticsScale.Linear)
                {
                    double range = measurement.Range;
                    // Maps the full measurement range onto 1024 units: for a range of 1048576, c1
                    // = 1024 / 1048576 = 0.0009765625, and the offset c2 is zero.
                    double c1 = 1024.0 / range;
                    double c2 = 0;
                    computeStatistic.SetDisplayTransformation(ComputeEngineTransformationType.Linear, new[] { c1, c2 }, range);
                }
                else if (scale == StatisticsScale.Logarithmic)
                {
                    double range = measurement.Range;
                    // The measurement must carry logarithmic coefficients of this type; the as
                    // cast gives null otherwise, and reading Decades would then throw.
                    var logScale = measurement.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
                    double decades = logScale.Decades;
                    // c1 = 10^decades / range and c2 = 1024 / decades; with range 1048576 and 4
                    // decades, c1 ≈ 0.00954 and c2 = 256, so each decade spans 256 units.
                    double c1 = 1 / (range / Math.Pow(10, decades));
                    double c2 = 1024.0 / decades;
                    computeStatistic.SetDisplayTransformation(ComputeEngineTransformationType.Logarithmic, new[] { c1, c2, decades }, range);
                }
                else if (scale == StatisticsScale.Logicle)
                {
                    double range = measurement.Range;
                    var logicleScale = measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
                    // Logicle coefficients are passed in the fixed order width, decades, range,
                    // min, max, with the range repeated as the last argument.
                    computeStatistic.SetDisplayTransformation(ComputeEngineTransformationType.Logicle,
                       new double[]{
                           logicleScale.Width,
                           logicleScale.Decades,
                           range,
                           logicleScale.Min,
                           logicleScale.Max
                       }, range);
                }
                // The request flags are copied one-to-one, so only the statistics the caller asked
                // for are computed.
                computeStatistic.ComputeArithmeticMean = computeStatistics.ComputeArithmeticMean;
                computeStatistic.ComputeCv = computeStatistics.ComputeCv;
                computeStatistic.ComputeGeometricMean = computeStatistics.ComputeGeometricMean;
                computeStatistic.ComputeHpcv = computeStatistics.ComputeHpcv;
                computeStatistic.ComputeMax = computeStatistics.ComputeMax;
                computeStatistic.ComputeMedian = computeStatistics.ComputeMedian;
                computeStatistic.ComputeMin = computeStatistics.ComputeMin;
                computeStatistic.ComputeMode = computeStatistics.ComputeMode;
                computeStatistic.ComputeStdDev = computeStatistics.ComputeStdDev;
                computeStatistic.ComputeMedianBin = computeStatistics.ComputeMedianBin;
                // Raw engine values are converted by StatisticsValueConverter against an axis that
                // describes the same measurement, range and scale.
                IComputeEngineStatisticsValues values = computeStatistic.GetValues();
                AxisParameter xAxis = new AxisParameter();
                xAxis.Index = measurement.ID;
                xAxis.Range = measurement.Range;
                xAxis.Measurement = measurement;
                // This cast relies on StatisticsScale and Scale sharing the same numeric values.
                xAxis.Scale = (Scale)scale;
                var converter = new SELRODEX.Kaluza.Plot.StatisticsValueConverter(values, xAxis);
                converter.ConvertValues();
                computeStatistics.ArithmeticMeanValue = converter.ArithmeticMean;
                computeStatistics.CvValue = converter.Cv;
                computeStatistics.GeometricMeanValue = converter.GeometricMean;
                computeStatistics.HpcvValue = converter.Hpcv;
                computeStatistics.MaxValue = converter.Max;
                computeStatistics.MedianValue = converter.Median;
                computeStatistics.MinValue = converter.Min;
                computeStatistics.ModeValue = converter.Mode;
                computeStatistics.StdDevValue = converter.StdDev;
                computeStatistics.MedianBinValue = converter.MedianBin;
                // Removing the temporary statistic after its values are read keeps repeated calls
                // from adding one statistic each to the protocol.
                analysis.Protocol.Statistics.Remove(computeStatistic.Id);
            }
        }

        /// <summary>
        /// Fills count, percentage and absolute-count results across all events.
        /// </summary>
        public void GetPopulationStatisticValue(int selectedWorklistEntryIndex, int dataSetIndex,
         PopulationStatistics computeStatistics)
        {
            GetPopulationStatisticValueOfGate(selectedWorklistEntryIndex, dataSetIndex, computeStatistics, CE_ALLGATE_APPLICATION_ID);
        }

        public void GetGatePopulationStatisticValue(int selectedWorklistEntryIndex, int dataSetIndex,
                                                    PopulationStatistics computeStatistics, int gateId)
        {
            GetPopulationStatisticValueOfGate(selectedWorklistEntryIndex, dataSetIndex, computeStatistics, gateId);
        }

        private void GetPopulationStatisticValueOfGate(int selectedWorklistEntryIndex, int dataSetIndex,
         PopulationStatistics computeStatistics, int gateId = -1)
        {
            WorklistEntry worklistEntry = null;
            if (Host.CurrentWorkListEntry.Owner.Owner == null)
            {
                worklistEntry = Host.CurrentWorkListEntry;
            }
            else
            {
                worklistEntry = Host.CurrentWorkListEntry.Owner.Owner.Owner[selectedWorklistEntryIndex];
            }
            DataSet dataSet = worklistEntry.FindDataSet(dataSetIndex);
            if (KaluzaComputeEngine.Current.Analyses.Contains(dataSet.EngineID.Value))
            {
                var analysis = KaluzaComputeEngine.Current.Analyses[dataSet.EngineID.Value];
                var computeStatistic = analysis.Protocol.CreateStatistics();
                // A gate ID that the protocol does not know, other than the all-gate sentinel,
                // returns without filling any results.
                if (!analysis.Protocol.Gates.Contains(gateId) &&
                    gateId != CE_ALLGATE_APPLICATION_ID) return;
                computeStatistic.SetBaseGate(gateId);
                computeStatistic.ComputeCount = computeStatistics.ComputeCount;
                computeStatistic.ComputePctGated = computeStatistics.ComputePctGated;
                computeStatistic.ComputePctTotal = computeStatistics.ComputePctTotal;
                // Absolute count is configured only when it is requested and the data set has
                // absolute-count settings; otherwise SetComputeAbsCnt is never called here.
                if (computeStatistics.CmputeAbsCnt && dataSet.ACSetting != null)
                {
                    // In bead mode, the settings and the factor must both be valid; the factor is
                    // then passed with the engine ID of the beads gate, and any failure disables
                    // the count with 0.
                    if (dataSet.ACSetting.CalMode == ABSCalMode.AutoIncludeBeads)
                    {
                        if (dataSet.ACSetting.AbsoluteCountSettingIsValid())
                        {
                            if (dataSet.ACSetting.IsInvalidFactor(dataSet.ACSetting.FactorSetting.ACFactor))
                            {
                                computeStatistic.SetComputeAbsCnt(false, 0);
                            }
                            else
                            {
                                computeStatistic.SetComputeAbsCnt(true,
                                    (float)dataSet.ACSetting.FactorSetting.ACFactor, dataSet.ACSetting.FactorSetting.BeadsGateEngineId);
                            }
                        }
                        else
                            computeStatistic.SetComputeAbsCnt(false, 0);
                    }
                    else
                    {
                        // In volume mode, a present volume is passed as the factor; a missing
                        // volume disables the count with -1 instead of the 0 used in bead mode.
                        var vol = dataSet.ACSetting.VolumnSetting.Volumn;
                        if (vol.HasValue)
                            computeStatistic.SetComputeAbsCnt(true, (float)dataSet.ACSetting.VolumnSetting.Volumn);
                        else
                            computeStatistic.SetComputeAbsCnt(false, -1);
                    }
                }
                // All four results are copied back, AbsCnt included, whether or not an absolute
                // count was requested.
                var values = computeStatistic.GetValues();
                computeStatistics.Count = values.Count;
                computeStatistics.PctTotal = values.PctTotal;
                computeStatistics.PctGated = values.PctGated;
                computeStatistics.AbsCnt = values.AbsCnt;
                // The temporary statistic is discarded once its values are copied, just as in the
                // parameter worker.
                analysis.Protocol.Statistics.Remove(computeStatistic.Id);
            }
        }
    }
}
