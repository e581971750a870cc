using System;
using System.Collections.Generic;
using System.Windows;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// What the engine keeps of a plot's or gate's axes, and the tasks their setters queue.
    /// </summary>
    internal abstract partial class ComputeEngineProtocolItem
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        protected readonly List<ComputeEngineAxisState> _AxisStates = new List<ComputeEngineAxisState>();
        private Point _RadarCenter = ComputeEngineConstants.DefaultAxisCenter;
        private Vector _RadarOffset = ComputeEngineConstants.DefaultAxisOffset;
        private double _RadarScale = ComputeEngineConstants.DefaultAxisScale;

        /// <summary>
        /// Applies a change on the engine thread and marks the item for an update; does nothing
        /// once the item is deleted in the engine.
        /// </summary>
        internal abstract void Change(Action change);

        /// <summary>
        /// One axis state for each axis the item was created with.
        /// </summary>
        protected void AddAxisStates()
        {
            for (int i = 0; i < _Axes.Count; i++)
            {
                _AxisStates.Add(new ComputeEngineAxisState());
            }
        }

        /// <summary>
        /// Places an event on a radar plot or gate: each axis pulls the point along its angle by
        /// its radius times the event's fraction of the logical range; the sum plus the offset,
        /// whose y grows downward as on the plot, is scaled and moved to the center. The point is
        /// in the units of the center (a plot's image pixels, a gate's logical units), y up.
        /// </summary>
        protected Point Project(float[] values)
        {
            double x = 0, y = 0;
            foreach (var axis in _AxisStates)
            {
                double fraction = axis.ToLogical(values) / ComputeEngineConstants.LogicalRange;
                if (!double.IsNaN(fraction))
                {
                    x += fraction * axis.Radius * Math.Cos(axis.Angle);
                    y += fraction * axis.Radius * Math.Sin(axis.Angle);
                }
            }

            return new Point(_RadarCenter.X + _RadarScale * (_RadarOffset.X + x), _RadarCenter.Y + _RadarScale * (y - _RadarOffset.Y));
        }

        internal void CreateAxisCore(object[] arguments)
        {
            Change(() => _AxisStates.Insert((int)arguments[0], new ComputeEngineAxisState()));
        }

        internal void DeleteAxisCore(object[] arguments)
        {
            Change(() => _AxisStates.RemoveAt((int)arguments[0]));
        }

        internal void SetAxisParameterCore(object[] arguments)
        {
            Change(() => _AxisStates[(int)arguments[0]].Parameter = (int)arguments[1]);
        }

        internal void SetAxisTransformationCore(object[] arguments)
        {
            Change(() =>
            {
                _AxisStates[(int)arguments[0]].Transformation = (ComputeEngineTransformationType)arguments[1];
                _AxisStates[(int)arguments[0]].Coefficients = (float[])arguments[2];
            });
        }

        internal void SetAxisAngleCore(object[] arguments)
        {
            Change(() => _AxisStates[(int)arguments[0]].Angle = (float)arguments[1]);
        }

        internal void SetAxisRadiusCore(object[] arguments)
        {
            Change(() => _AxisStates[(int)arguments[0]].Radius = (float)arguments[1]);
        }

        internal void SetCenterCore(object[] arguments)
        {
            Change(() => _RadarCenter = new Point((float)arguments[0], (float)arguments[1]));
        }

        internal void SetOffsetCore(object[] arguments)
        {
            Change(() => _RadarOffset = new Vector((float)arguments[0], (float)arguments[1]));
        }

        internal void SetScaleCore(object[] arguments)
        {
            Change(() => _RadarScale = (float)arguments[0]);
        }
    }
}
