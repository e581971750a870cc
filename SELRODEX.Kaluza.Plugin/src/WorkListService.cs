/*
 * Reads the protocol behind the top worklist entry that the host reports as selected and copies it
 * into plugin data objects, so plugins see measurements, scale coefficients, data sets and gates
 * as plugin-side types. Every public method starts from Host.GetSelectedTopWorkListEntry().
 * Composite protocols are walked through their DataSetRefs, with each data set's measurements
 * taken from its owner's protocol. Plain protocols use the entry's own protocol and data set,
 * reported as index 0. Measurement types cross between enums by name through Enum.Parse, and
 * nothing is cached, so each call rebuilds its result.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plugin.DataObject;
using SELRODEX.Kaluza.UI.Worklist;

namespace SELRODEX.Kaluza.Plugin
{
    /// <summary>
    /// 允许外部操作worklist和workentry
    /// </summary>
    public class WorkListService : BasePluginService
    {
        /// <summary>
        /// Internal, so only code in this assembly creates the service; the manager is handed to
        /// BasePluginService.
        /// </summary>
        internal WorkListService(PluginServiceManager host) : base(host) { }

        /// <summary>
        /// Finds a measurement by name, ignoring case, and returns its name, description, type,
        /// range and scale coefficients, or null when no name matches. For a composite protocol
        /// dataSetIndex picks the data set whose owner's protocol is searched; for a plain protocol
        /// the index plays no part. Example: "fl1-a" matches a measurement named "FL1-A".
        /// </summary>
        public AxisMeasurement GetAxisMeasurement(int dataSetIndex ,string measurementName)
        {
            var workListEntry = Host.GetSelectedTopWorkListEntry();
            var protocol = workListEntry.Protocol;
            DataSet dataSet = null;
            if (protocol.IsCompositeProtocol)
            {
                dataSet = protocol.DataSetRefs.Find(dataSetIndex).DataSet;
                // A found reference with a null DataSet is reported as an out-of-range index.
                if (dataSet == null)
                {
                    throw new ArgumentOutOfRangeException("Input dataSetIndex is wrong");
                }
                // The search uses the protocol that owns the data set rather than the composite
                // protocol, so each data set answers with its own measurement list.
                foreach (var measurement in dataSet.Owner.Protocol.Measurements)
                {
                    // The first matching name wins; any later measurement with the same name is
                    // never returned.
                    if (measurement.Name.Equals(measurementName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Enum.Parse throws ArgumentException if the core type's member name has
                        // no counterpart in MeasurementType.
                        return new AxisMeasurement()
                        {
                            MeasurementName = measurement.Name,
                            MeasurementDescription = measurement.Description,
                            Type = (MeasurementType)Enum.Parse(typeof(MeasurementType), measurement.MeasurementType.ToString()),
                            Range = measurement.Range,
                            AxisScaleCoefficientsMap = AxisScaleCoefficientses(measurement)
                        };
                    }
                }
            }
            else
            {
                foreach (var measurement in workListEntry.Protocol.Measurements)
                {
                    if (measurement.Name.Equals(measurementName, StringComparison.OrdinalIgnoreCase))
                    {
                        return new AxisMeasurement()
                        {
                            MeasurementName = measurement.Name,
                            MeasurementDescription = measurement.Description,
                            Type = (MeasurementType)Enum.Parse(typeof(MeasurementType), measurement.MeasurementType.ToString()),
                            Range = measurement.Range,
                            AxisScaleCoefficientsMap = AxisScaleCoefficientses(measurement)
                        };
                    }
                }
            }
            // Reached in either branch when no measurement name matches.
            return null;
           
        }

        /// <summary>
        /// Builds one entry each for Linear, Logarithmic and Logicle from the measurement's
        /// ScaleCoefficients; AxisScale.Unknown never gets an entry. DisplayRange, Min and Max are
        /// copied for all three, plus Offset for linear, Decades for logarithmic, and Decades and
        /// Width for logicle. Each scale must be stored as its matching coefficient type, because
        /// the results of the 'as' casts are read without a null check.
        /// </summary>
        private static Dictionary<AxisScale, AxisScaleCoefficients> AxisScaleCoefficientses(Measurement measurement)
        {
            Dictionary<AxisScale, AxisScaleCoefficients> axisScaleCoefficientMaps = new Dictionary<AxisScale, AxisScaleCoefficients>();

            var linearScaleCoefficients = new AxisLinearScaleCoefficients();
            // Copying field by field means the returned map holds new plugin-side objects rather
            // than the core coefficient instances.
            var linearscaleCoefficientsModel =  measurement.ScaleCoefficients[Scale.Linear] as LinearScaleCoefficients;
            linearScaleCoefficients.DisplayRange = linearscaleCoefficientsModel.DisplayRange;
            linearScaleCoefficients.Min = linearscaleCoefficientsModel.Min;
            linearScaleCoefficients.Max = linearscaleCoefficientsModel.Max;
            linearScaleCoefficients.Offset = linearscaleCoefficientsModel.Offset;

            var logarithmicScaleCoefficients = new AxisLogarithmicScaleCoefficients();
            var logarithmicScaleCoefficientsModel =  measurement.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
            logarithmicScaleCoefficients.DisplayRange = logarithmicScaleCoefficientsModel.DisplayRange;
            logarithmicScaleCoefficients.Min = logarithmicScaleCoefficientsModel.Min;
            logarithmicScaleCoefficients.Max = logarithmicScaleCoefficientsModel.Max;
            logarithmicScaleCoefficients.Decades = logarithmicScaleCoefficientsModel.Decades;

            var logicleScaleCoefficients = new AxisLogicleScaleCoefficients();
            var logicleScaleCoefficientModel = measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
            logicleScaleCoefficients.DisplayRange = logicleScaleCoefficientModel.DisplayRange;
            logicleScaleCoefficients.Decades = logicleScaleCoefficientModel.Decades;
            logicleScaleCoefficients.Width= logicleScaleCoefficientModel.Width;
            logicleScaleCoefficients.Min = logicleScaleCoefficientModel.Min;
            logicleScaleCoefficients.Max = logicleScaleCoefficientModel.Max;

            // Add throws on a duplicate key, but the dictionary is new and each key is added once.
            axisScaleCoefficientMaps.Add(AxisScale.Linear, linearScaleCoefficients);
            axisScaleCoefficientMaps.Add(AxisScale.Logarithmic, logarithmicScaleCoefficients);
            axisScaleCoefficientMaps.Add(AxisScale.Logicle, logicleScaleCoefficients);
            return axisScaleCoefficientMaps;
        }

        /// <summary>
        /// Describes the selected top entry's protocol: a summary with name, composite flag and
        /// worklist position, then one DataSetInfo per data set listing its measurements and gates.
        /// </summary>
        public ProtocolInfo GetSelectedProtocolInfo()
        {
            var workListEntry = Host.GetSelectedTopWorkListEntry();
            var protocol = workListEntry.Protocol;
            var protocolInfo=new ProtocolInfo();
            var summary = new ProtocolInfoSummary();
            summary.IsComosite = protocol.IsCompositeProtocol;
            summary.ProtocolName = protocol.Name;
            if (protocol.IsCompositeProtocol)
            {
                // For a composite protocol the position comes from searching the worklist that
                // owns Host.CurrentWorkListEntry for the selected top entry; a negative result
                // means it is not in that worklist and throws.
                var worklist = this.Host.CurrentWorkListEntry.Owner;
                var index = worklist.FirstIndex(i => i == workListEntry);
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException("Can not find correct workListEntry index");
                }
                summary.WorklistIndex = index;
            }
            else
            {
                // A plain protocol takes the owner's SelectedEntryIndex as its position.
                summary.WorklistIndex = workListEntry.Owner.SelectedEntryIndex;
            }
            protocolInfo.Summary = summary;
            if (protocol.IsCompositeProtocol)
            {
                // Data sets are numbered by position in DataSetRefs, and DataSetIndex records that
                // number, which is the value GetAxisMeasurement expects for dataSetIndex.
                for (int index = 0; index < protocol.DataSetRefs.Count; index++)
                {
                    var dataSetInfo = new DataSetInfo();
                    var dataSet = protocol.DataSetRefs.Find(index).DataSet;
                    dataSetInfo.DataSetName = dataSet.Name;
                    dataSetInfo.DataSetDisplayName = dataSet.DisplayName;
                    dataSetInfo.DataSetIndex = index;
                    foreach (var measurement in dataSet.Owner.Protocol.Measurements)
                    {
                       dataSetInfo.MeasurementInfoList.Add(new MeasurementInfo()
                        {
                            MeasurementName = measurement.Name,
                            MeasurementDescription = measurement.Description,
                            Type = (MeasurementType)Enum.Parse(typeof(MeasurementType), measurement.MeasurementType.ToString())
                        }); 
                    }
                    // A composite protocol holds gates for all its data sets; only gates whose
                    // DataSetRef.Index equals the current index are listed here. Example: with two
                    // data sets, a gate on ref index 1 appears only under DataSetIndex 1.
                    foreach (var gate in protocol.Gates.AllGates)
                    {
                        if(gate.DataSetRef.Index!=index)
                        { continue; }

                        var gateInfo = new GateInfo()
                        {
                            GateName = gate.Name,
                            GateId = gate.EngineID
                        };
                        dataSetInfo.GateInfoList.Add(gateInfo);
                    }
                    protocolInfo.DataSetInfoList.Add(dataSetInfo);
                }
            }
            else
            {
                var dataSetInfo = new DataSetInfo();
                // The single data set is the entry's own and is always reported as index 0.
                var dataSet = workListEntry.DataSet;
                dataSetInfo.DataSetName = dataSet.Name;
                dataSetInfo.DataSetDisplayName = dataSet.DisplayName;
                dataSetInfo.DataSetIndex = 0;
                foreach (var measurement in workListEntry.Protocol.Measurements)
                {
                    dataSetInfo.MeasurementInfoList.Add(new MeasurementInfo()
                    {
                        MeasurementName = measurement.Name,
                        MeasurementDescription = measurement.Description,
                        Type = (MeasurementType)Enum.Parse(typeof(MeasurementType), measurement.MeasurementType.ToString())
                    }); 
                }
                // Every gate of the protocol is listed without filtering, because there is only
                // one data set.
                foreach (var gate in protocol.Gates.AllGates)
                {
                    var gateInfo = new GateInfo()
                    {
                        GateName = gate.Name,
                        GateId = gate.EngineID
                    };
                    dataSetInfo.GateInfoList.Add(gateInfo);
                }
                protocolInfo.DataSetInfoList.Add(dataSetInfo);
            }


            return protocolInfo;

        }

        /// <summary>
        /// Lists each entry of the worklist that owns the selected top entry, in order, with
        /// protocol name, composite flag and position; no data sets, measurements or gates are
        /// read.
        /// </summary>
        public List<ProtocolInfoSummary> GetAllProtocolInfoInWorkList()
        {
            var result = new List<ProtocolInfoSummary>();
            var currentWorkListEntry = Host.GetSelectedTopWorkListEntry();
            for (int index = 0; index < currentWorkListEntry.Owner.Count; index++)
            {
                var workListEntry = currentWorkListEntry.Owner[index];
                var summary = new ProtocolInfoSummary();
                var protocol = workListEntry.Protocol;
                summary.IsComosite = protocol.IsCompositeProtocol;
                summary.ProtocolName = protocol.Name;
                // The loop counter is the entry's position, so the third entry gets WorklistIndex
                // 2.
                summary.WorklistIndex = index;
                result.Add(summary);
            }
            return result;
        }
    }
}
