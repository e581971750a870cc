/*
 * Computes parameter and population statistics for one dataset of a worklist entry, using the
 * compute engine analysis that the dataset's EngineID names. ParameterStatistics and
 * PopulationStatistics carry request flags in and computed values out. The public methods pass a
 * gate id, or -1 for no specific gate, to one of two private workers. Each worker resolves the
 * worklist entry and dataset, creates a temporary statistics object on the analysis protocol, sets
 * its gate, axis and flags, reads the values into the caller's object, and then removes that
 * object from the protocol's Statistics. Both workers need exactly one selected worklist entry.
 */
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.LIS
{
    /// <summary>
    /// This class represent parameter statistics, contains a set of compute statistics flag and values.
    /// </summary>
    public class ParameterStatistics
    {
        /// <summary>
        /// These flags choose which statistics the engine computes and are copied one to one onto
        /// the engine statistics object.
        /// </summary>
        public bool ComputeArithmeticMean { get; set; }
        public bool ComputeCv { get; set; }
        public bool ComputeGeometricMean { get; set; }
        public bool ComputeHpcv { get; set; }
        public bool ComputeMax { get; set; }
        public bool ComputeMedian { get; set; }
        public bool ComputeMin { get; set; }
        public bool ComputeMode { get; set; }
        public bool ComputeStdDev { get; set; }
        public bool ComputeMedianBin { get; set; }

        public double ArithmeticMeanValue { get; set; }
        public double CvValue { get; set; }
        public double GeometricMeanValue { get; set; }
        public double HpcvValue { get; set; }
        public double MaxValue { get; set; }
        public double MedianValue { get; set; }
        public double MinValue { get; set; }
        public double ModeValue { get; set; }
        public double StdDevValue { get; set; }
        public double MedianBinValue { get; set; }

        public ParameterStatistics()
        {
            ComputeArithmeticMean = false;
            ComputeCv = false;
            ComputeGeometricMean = false;
            ComputeHpcv = false;
            ComputeMax = false;
            ComputeMedian = false;
            ComputeMin = false;
            ComputeMode = false;
            ComputeStdDev = false;
            ComputeMedianBin = false;

            // NaN separates a value that has not been computed yet from a real 0; a successful
            // computation overwrites all ten values.
            ArithmeticMeanValue = Double.NaN;
            CvValue = Double.NaN;
            GeometricMeanValue = Double.NaN;
            HpcvValue = Double.NaN;
            MaxValue = Double.NaN;
            MedianValue = Double.NaN;
            MinValue = Double.NaN;
            ModeValue = Double.NaN;
            StdDevValue = Double.NaN;
            MedianBinValue = Double.NaN;
        }
    }

    /// <summary>
    /// This class represent population statistics, contains a set of compute statistics flag and values.
    /// </summary>
    public class PopulationStatistics
    {
        /// <summary>
        /// With no constructor, all four flags start false and all values start at 0.
        /// </summary>
        public bool ComputeCount { get; set; }
        public bool ComputePctGated { get; set; }
        public bool ComputePctTotal { get; set; }
        /// <summary>
        /// The flag is spelled CmputeAbsCnt, and the abs-count setup in
        /// GetPopulationStatisticValueOfGate reads it under that name.
        /// </summary>
        public bool CmputeAbsCnt { get; set; }

        public int Count { get; set; }
        public double PctGated { get; set; }
        public double PctTotal { get; set; }
        public double AbsCnt { get; set; }
    }

    /// <summary>
    /// This class represents statistic service for LIS.
    /// </summary>
    public class LISStatisticService
    {
        private AnalysisModel _Model;

        /// <summary>
        /// This constant is application id of selecte all parameter statistic feature,
        /// it ranges gate is selected.
        /// </summary>
        private const int CE_ALLGATE_APPLICATION_ID = -1;

        /// <summary>
        /// Keeps only the model; the entry and dataset are resolved again from it on every call.
        /// </summary>
        public LISStatisticService(AnalysisModel model)
        { _Model = model; }

        /// <summary>
        /// The current work list entry will be analyzed.
        /// </summary>
        private WorklistEntry CurrentWorkListEntry
        {
            get
            {
                // Returns null unless exactly one entry is selected. The workers dereference the
                // result without checking, so callers must make sure exactly one entry is
                // selected.
                if (1 == _Model.Worklist.SelectedEntries.Count())
                {
                    // The entry is taken by SelectedEntryIndex, not from the SelectedEntries
                    // sequence itself.
                    return _Model.Worklist[_Model.Worklist.SelectedEntryIndex];
                }

                return null;
            }
        }

        /// <summary>
        /// Get parameter statistic value with selected dataset and axis scale.
        /// </summary>
        public bool GetParameterStatisticValue(
            int selectedWorklistEntryIndex, 
            int dataSetIndex, 
            string parameterName, 
            Scale scale,
            ParameterStatistics computeStatistic)
        {
            bool result = false;

            // Uses the all-gate id -1, so the statistics are not tied to any one gate.
            result = GetParameterStatisticValueOfGate(
                selectedWorklistEntryIndex,
                dataSetIndex,
                parameterName,
                scale,
                computeStatistic,
                CE_ALLGATE_APPLICATION_ID);

            return result;
        }

        /// <summary>
        /// Get parameter statistic value with selected gate, dataset and axis scale.
        /// </summary>
        public bool GetGateParameterStatisticValue(
            int selectedWorklistEntryIndex,
            int dataSetIndex, 
            string parameterName,
            Scale scale,
            ParameterStatistics computeStatistic,
            int gateId)
        {
            bool result = false;

            // Passes the caller's gate id, which returns false if the analysis protocol has no
            // such gate.
            result = GetParameterStatisticValueOfGate(
                selectedWorklistEntryIndex,
                dataSetIndex,
                parameterName,
                scale,
                computeStatistic,
                gateId);

            return result;
        }

        /// <summary>
        /// Get parameter statistic value with target gate, dataset and axis scale. Gate id is target
        /// gate. If gate Id is -1, means select all parameter statistics.
        /// </summary>
        private bool GetParameterStatisticValueOfGate(
            int selectedWorklistEntryIndex,
            int dataSetIndex,
            string parameterName,
            Scale scale, 
            ParameterStatistics computeStatistic,
            int gateId = CE_ALLGATE_APPLICATION_ID) // default value is all gate.
        {
            // If the entry's Owner.Owner is null, the current entry itself is used and
            // selectedWorklistEntryIndex is ignored; otherwise the index selects an entry from
            // Owner.Owner.Owner.
            WorklistEntry workEntry = null;
            if (null == this.CurrentWorkListEntry.Owner.Owner)
            {
                workEntry = this.CurrentWorkListEntry;
            }
            else
            {
                workEntry = this.CurrentWorkListEntry.Owner.Owner.Owner[selectedWorklistEntryIndex];
            }

            // The parameter is looked up by name among the dataset owner's protocol measurements.
            // If it is missing or invalid, the method returns false and computeStatistic keeps its
            // NaN values.
            var dataSet = workEntry.FindDataSet(dataSetIndex);
            var parameter = dataSet.Owner.Protocol.Measurements[parameterName];
            if (null == parameter || !parameter.IsValid)
            {
                return false;
            }

            // Returns false when the dataset's engine id has no analysis in the compute engine.
            if (KaluzaComputeEngine.Current.Analyses.Contains(dataSet.EngineID.Value))
            {
                var computeAnalysis = KaluzaComputeEngine.Current.Analyses[dataSet.EngineID.Value];

                IComputeEngineStatistics statistics = computeAnalysis.Protocol.CreateStatistics();
                // An unknown gate id ends the call with false, except -1, which always passes this
                // check.
                if (!computeAnalysis.Protocol.Gates.Contains(gateId) && gateId != CE_ALLGATE_APPLICATION_ID)
                {
                    return false;
                }

                statistics.SetBaseGate(gateId);
                // Only axis 0 is used, and it is bound to the parameter's ID.
                statistics.Axes[0].SetParameter(parameter.ID);

                // A time measurement that has a time step uses that step as the unit scale, for
                // example 0.01. Any other measurement, or a time measurement without a step, uses
                // 1.
                double? timeStepFactor = parameter.GetOrCalculateTimeStepForDataSet();
                double divTimeStepFactor = (SignalMeasurement.Time == parameter.MeasurementType)
                                         && timeStepFactor.HasValue ? timeStepFactor.Value : 1;

                statistics.Axes[0].SetUnitScale(divTimeStepFactor);

                // Sets the display transformation for the chosen scale. Linear uses gain =
                // MaximumLogicalValue / range with offset 0, so range 1000 gives gain
                // MaximumLogicalValue / 1000. Any scale other than the three below gets no
                // transformation.
                if (scale == Scale.Linear)
                {
                    double range = parameter.Range;
                    double gain = Constants.MaximumLogicalValue / range;
                    double offset = 0d;
                    statistics.SetDisplayTransformation(
                        ComputeEngineTransformationType.Linear,
                        new double[] { gain, offset },
                        range);
                }
                else if (scale == Scale.Log)
                {
                    double range = parameter.Range;
                    var paraScale = parameter.ScaleCoefficients[Scale.Log] as LogarithmicScaleCoefficients;
                    double decades = paraScale.Decades;
                    // Gain is 10^decades / range and offset is MaximumLogicalValue / decades. For
                    // example, range 1e6 with 4 decades gives gain 1e4 / 1e6 = 0.01 and offset
                    // MaximumLogicalValue / 4.
                    var gain = 1d / (range / Math.Pow(10, decades));
                    var offset = Constants.MaximumLogicalValue / decades;

                    statistics.SetDisplayTransformation(
                        ComputeEngineTransformationType.Log,
                        new double[] { gain, offset, decades },
                        range);
                }
                else if (scale == Scale.Logicle)
                {
                    var range = parameter.Range;
                    // The as-cast requires the logicle entry to be a LogicleScaleCoefficients,
                    // since its Width, Decades, Min and Max are read right after.
                    var paraScale = parameter.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;

                    statistics.SetDisplayTransformation(
                        ComputeEngineTransformationType.Logicle,
                        new double[] { paraScale.Width,
                                       paraScale.Decades,
                                       range,
                                       paraScale.Min, 
                                       paraScale.Max },
                        range);
                }

                statistics.ComputeArithmeticMean = computeStatistic.ComputeArithmeticMean;
                statistics.ComputeCv = computeStatistic.ComputeCv;
                statistics.ComputeGeometricMean = computeStatistic.ComputeGeometricMean;
                statistics.ComputeHpcv = computeStatistic.ComputeHpcv;
                statistics.ComputeMax = computeStatistic.ComputeMax;
                statistics.ComputeMedian = computeStatistic.ComputeMedian;
                statistics.ComputeMin = computeStatistic.ComputeMin;
                statistics.ComputeMode = computeStatistic.ComputeMode;
                statistics.ComputeStdDev = computeStatistic.ComputeStdDev;
                statistics.ComputeMedianBin = computeStatistic.ComputeMedianBin;

                var statisticValues = statistics.GetValues();
                // The raw engine values are converted with an axis that carries the parameter's
                // range and the chosen scale, so results come back in that scale.
                var axis = new AxisParameter
                {
                    Index = parameter.ID,
                    Range = parameter.Range,
                    Measurement = parameter,
                    Scale = scale
                };

                var convertStatisticValues = new StatisticsValueConverter(statisticValues, axis);
                convertStatisticValues.ConvertValues();

                // Every value property is assigned from the converter, whether or not its flag was
                // set.
                computeStatistic.ArithmeticMeanValue = convertStatisticValues.ArithmeticMean;
                computeStatistic.CvValue = convertStatisticValues.Cv;
                computeStatistic.GeometricMeanValue = convertStatisticValues.GeometricMean;
                computeStatistic.HpcvValue = convertStatisticValues.Hpcv;
                computeStatistic.MaxValue = convertStatisticValues.Max;
                computeStatistic.MedianValue = convertStatisticValues.Median;
                computeStatistic.MinValue = convertStatisticValues.Min;
                computeStatistic.ModeValue = convertStatisticValues.Mode;
                computeStatistic.StdDevValue = convertStatisticValues.StdDev;
                computeStatistic.MedianBinValue = convertStatisticValues.MedianBin;

                // Removes the temporary statistics object so it does not stay registered on the
                // protocol after its values have been read.
                computeAnalysis.Protocol.Statistics.Remove(statistics.Id);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Get Population statistic with selected dataset.
        /// </summary>
        public void GetPopulationStatisticValue(
            int selectedWorklistEntryIndex,
            int dataSetIndex,
            PopulationStatistics computeStatistic)
        {
            // The worker's bool result is discarded, so a caller cannot tell a failed lookup; on
            // failure computeStatistic keeps its previous values.
            this.GetPopulationStatisticValueOfGate(
                selectedWorklistEntryIndex,
                dataSetIndex,
                computeStatistic,
                CE_ALLGATE_APPLICATION_ID);
        }

        /// <summary>
        /// Get Population statistic with selected gate and dataset.
        /// </summary>
        public bool GetGatePopulationStatisticValue(
            int selectedWorklistEntryIndex,
            int dataSetIndex,
            PopulationStatistics computeStatistic,
            int gateId)
        {
            bool result = false;

            result = GetPopulationStatisticValueOfGate(
                selectedWorklistEntryIndex,
                dataSetIndex,
                computeStatistic,
                gateId);

            return result;
        }

        /// <summary>
        /// Get population statistic with target gate and dataset.
        /// </summary>
        private bool GetPopulationStatisticValueOfGate(
            int selectedWorklistEntryIndex,
            int dataSetIndex,
            PopulationStatistics computeStatistic,
            int gateId = CE_ALLGATE_APPLICATION_ID)//default is all gate.
        {
            // Resolves the entry the same way as the parameter worker does.
            WorklistEntry workEntry = null;
            if (null == this.CurrentWorkListEntry.Owner.Owner)
            {
                workEntry = this.CurrentWorkListEntry;
            }
            else
            {
                workEntry = this.CurrentWorkListEntry.Owner.Owner.Owner[selectedWorklistEntryIndex];
            }

            var dataSet = workEntry.FindDataSet(dataSetIndex);
            if (KaluzaComputeEngine.Current.Analyses.Contains(dataSet.EngineID.Value))
            {
                var computeAnalysis = KaluzaComputeEngine.Current.Analyses[dataSet.EngineID.Value];
                IComputeEngineStatistics statistics = computeAnalysis.Protocol.CreateStatistics();
                if (!computeAnalysis.Protocol.Gates.Contains(gateId) && gateId != CE_ALLGATE_APPLICATION_ID)
                {
                    return false;
                }

                statistics.SetBaseGate(gateId);
                                
                statistics.ComputeCount = computeStatistic.ComputeCount;
                statistics.ComputePctGated = computeStatistic.ComputePctGated;
                statistics.ComputePctTotal = computeStatistic.ComputePctTotal;

                // The absolute count is set up only when it is requested and the dataset has an
                // ACSetting. In BeadsGate mode the settings and the factor must both be valid to
                // enable it with the factor and beads gate id; otherwise it is disabled with
                // (false, 0, -1). Other modes need a non-null volume, and a null volume disables
                // it with (false, -1).
                if (computeStatistic.CmputeAbsCnt && dataSet.ACSetting != null)
                {
                    if (dataSet.ACSetting.CalMode == ABSCalMode.BeadsGate)
                    {
                        if (dataSet.ACSetting.AbsoluteCountSettingIsValid())
                        {
                            if (!dataSet.ACSetting.IsInvalidFactor(
                                dataSet.ACSetting.FactorSetting.ACFactor))
                            {
                                statistics.SetComputeAbsCnt(
                                    true,
                                    dataSet.ACSetting.FactorSetting.ACFactor,
                                    dataSet.ACSetting.FactorSetting.BeadsGateEngineId);
                            }
                            else
                            {
                                statistics.SetComputeAbsCnt(false, 0, -1);
                            }
                        }
                        else
                        {
                            statistics.SetComputeAbsCnt(false, 0, -1);
                        }
                    }
                    else
                    {
                        float? computeTemp = dataSet.ACSetting.VolumnSetting.Volumn;

                        if (computeTemp != null)
                        {
                            statistics.SetComputeAbsCnt(true, dataSet.ACSetting.VolumnSetting.Volumn.Value);
                        }
                        else
                        {
                            statistics.SetComputeAbsCnt(false, -1);
                        }
                    }

                }

                var statisticValues = statistics.GetValues();

                // Only these four values are copied back; Count is an int, and the other three are
                // doubles.
                computeStatistic.Count = statisticValues.Count;
                computeStatistic.PctTotal = statisticValues.PctTotal;
                computeStatistic.PctGated = statisticValues.PctGated;
                computeStatistic.AbsCnt = statisticValues.AbsCnt;

                // Removes the temporary statistics object from the protocol once its values have
                // been read, as in the parameter worker.
                computeAnalysis.Protocol.Statistics.Remove(statistics.Id);

                return true;
            }

            return false;
        }
    }
}
