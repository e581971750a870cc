/*
 * The single axis of a statistics object. It checks parameter and transformation arguments on the
 * caller's thread and queues the matching Core method of its statistics. Angle and radius are
 * fixed at their defaults, and the axis cannot be deleted.
 */
using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The one axis of a statistics object: the parameter whose values it describes, or
    /// NoParameter for population statistics alone.
    /// </summary>
    internal class ComputeEngineStatisticsAxis : ComputeEngineAxis
    {
        private readonly ComputeEngineStatistics _Statistics;
        internal ComputeEngineStatisticsAxis(ComputeEngineStatistics statistics)
        {
            _Statistics = statistics;
        }

        public override void SetParameter(int value)
        {
            CheckNotDisposed();
            // Valid values run from NoParameter up to one less than the data set's parameter
            // count.
            if (value < ComputeEngineConstants.NoParameter || value >= _Statistics.Protocol.Analysis.DataSet.ParameterCount)
            {
                throw new ArgumentOutOfRangeException("value");
            }

            // Index is passed as the first argument, which SetAxisParameterCore reads as the axis
            // position.
            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _Statistics.SetAxisParameterCore, Index, value);
        }

        public override void SetTransformation(ComputeEngineTransformationType type, IList<double> coefficients)
        {
            CheckNotDisposed();
            if (coefficients == null)
            {
                throw new ArgumentNullException("coefficients");
            }

            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _Statistics.SetAxisTransformationCore, Index, type, ComputeEngineUtilities.ToFloat(coefficients));
        }

        public override void SetAngle(double value)
        {
            CheckNotDisposed();
            // A statistics axis has no radar geometry. The default is accepted as a no-op and
            // anything else throws.
            if (value != ComputeEngineConstants.DefaultAxisAngle)
            {
                throw new InvalidOperationException();
            }
        }

        public override void SetRadius(double value)
        {
            CheckNotDisposed();
            if (value != ComputeEngineConstants.DefaultAxisRadius)
            {
                throw new InvalidOperationException();
            }
        }

        public override void Delete()
        {
            // CanDelete is false and Delete always throws, so the single axis that Compute relies
            // on stays in place.
            throw new InvalidOperationException();
        }

        public override bool CanDelete
        {
            get { return false; }
        }

        public override void SetUnitScale(double value)
        {
            CheckNotDisposed();
            // The value goes unchecked, boxed as a double, which matches the cast in
            // SetUnitScaleCore.
            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _Statistics.SetUnitScaleCore, value);
        }
    }
}
