/*
 * Copies gates and gate constraints onto a target data set and plot axes, and renames gates to
 * free a wanted name. Each CreateGateCopy overload adds a new gate or constraint, named by
 * GateNames.GetNewGateName, to the protocol that owns the target data set. It copies the source's
 * properties into the new object and rebinds measurements to the same-named ones in that protocol
 * through GetCorrespondingMeasurement. For Cartesian gates it also converts coordinates from the
 * source axes to the new ones with World2Logical2World. Each copied gate, including each gate of a
 * copied constraint, then goes through CheckCopyForColorPrecedenceOverflow and has its EngineID
 * cleared.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    internal static class GateExtensions
    {
        /// <summary>
        /// Gives gate the name newName even if another gate in the same data set already holds it.
        /// The holder is first moved to a fresh name from GetNewGateName. If gate itself already
        /// holds newName, it is renamed first and then gets newName back.
        /// </summary>
        public static void ForceName(this Gate gate, DataSetRef dataSet, String newName)
        {
            Protocol Protocol = dataSet.Owner.Owner;
            // The lookup is scoped to this data set, so a gate with the same name in another data
            // set is left alone.
            Gate existgate = Protocol.Gates.Find(dataSet, newName);
            if (existgate != null)
            {
                existgate.Name = GateNames.GetNewGateName(dataSet, existgate.Name);
            }

            gate.Name = newName;
        }

        /// <summary>
        /// Maps a measurement to the same-named measurement of this gate's own protocol, so a copy
        /// made into another protocol points at that protocol's measurement. Returns null when
        /// original is null or the gate has no data set or protocol to look in.
        /// </summary>
        public static Measurement GetCorrespondingMeasurement(this Gate gate, Measurement original)
        {
            if (original == null || gate.DataSetRef == null || gate.DataSetRef.Protocol == null)
                return null;
            return gate.DataSetRef.Protocol.Measurements[original.Name];
        }

        /// <summary>
        /// Copies an elliptical gate onto the x and y axes of another plot in dataSet. The source's
        /// centre stays at the same logical position on the new axes.
        /// </summary>
        public static EllipticalGate CreateGateCopy(this EllipticalGate basedOn, DataSetRef dataSet, IPlotAxis x, IPlotAxis y)
        {
            Protocol Protocol = dataSet.Owner.Owner;
            EllipticalGate copy = Protocol.Gates.AddEllipticalGate(dataSet, GateNames.GetNewGateName(dataSet, basedOn.Name));
            // After CopyTo the copy's X and Y are still in the source axes' world units, which the
            // conversion below depends on.
            basedOn.CopyTo(copy, false);
            
            // The axes are rebound before converting because the conversion reads
            // copy.XMeasurement and copy.XScale as its destination. Setting them afterwards would
            // convert onto the source's own axes.
            copy.XScale = x.Scale;
            copy.XMeasurement = copy.GetCorrespondingMeasurement(x.Measurement);
            copy.YScale = y.Scale;
            copy.YMeasurement = copy.GetCorrespondingMeasurement(y.Measurement);

            // The source side of the conversion uses basedOn's measurement and scale, the
            // destination side uses the copy's new ones.
            copy.X = World2Logical2World(copy.X, basedOn.XMeasurement, basedOn.XScale, copy.XMeasurement, copy.XScale);
            copy.Y = World2Logical2World(copy.Y, basedOn.YMeasurement, basedOn.YScale, copy.YMeasurement, copy.YScale);
            // Clamping comes after the conversion, so a point that lands outside the new axis
            // range is pulled back into it.
            copy.ClampToRange();

            CheckCopyForColorPrecedenceOverflow(copy);
            // The copy must not keep the source gate's engine identity.
            copy.EngineID = null;

            return copy;
        }

        /// <summary>
        /// Follows the same steps as the elliptical copy for a one-axis gate. Both ends, X0 and X1,
        /// go through the same source-to-destination conversion.
        /// </summary>
        public static LinearGate CreateGateCopy(this LinearGate basedOn, DataSetRef dataSet, IPlotAxis x)
        {
            Protocol Protocol = dataSet.Owner.Owner;
            LinearGate copy = Protocol.Gates.AddLinearGate(dataSet, GateNames.GetNewGateName(dataSet, basedOn.Name));
            basedOn.CopyTo(copy, false);

            copy.XScale = x.Scale;
            copy.XMeasurement = copy.GetCorrespondingMeasurement(x.Measurement);

            copy.X0 = World2Logical2World(copy.X0, basedOn.XMeasurement, basedOn.XScale, copy.XMeasurement, copy.XScale);
            copy.X1 = World2Logical2World(copy.X1, basedOn.XMeasurement, basedOn.XScale, copy.XMeasurement, copy.XScale);
            copy.ClampToRange();

            CheckCopyForColorPrecedenceOverflow(copy);
            copy.EngineID = null;

            return copy;
        }

        /// <summary>
        /// Moves a world value from one axis mapping to another. WorldToLogical turns the value
        /// into a logical coordinate under the source measurement and scale, and LogicalToWorld
        /// turns that logical coordinate back into world units under the destination measurement
        /// and scale.
        /// </summary>
        public static double World2Logical2World(double value, Measurement srcM, Scale srcS, Measurement dstM, Scale dstS)
        {
            double logical = Measurement.WorldToLogical(srcM, srcS, value);

            return Measurement.LogicalToWorld(dstM, dstS, logical);
        }

        /// <summary>
        /// Copies a vertical constraint onto xAxis. The new constraint is built with the source's
        /// X, Y, XMin and XMax, and the Left and Right gate properties are copied into the copy's
        /// own two sides.
        /// </summary>
        public static VerticalGateConstraint CreateGateCopy(this VerticalGateConstraint basedOn, DataSetRef dataSet, IPlotAxis xAxis)
        {            
            Protocol Protocol = dataSet.Owner.Owner;
            GateName gateName = GateNames.GetNewGateName(dataSet, basedOn);
            VerticalGateConstraint copy = Protocol.GateConstraints.AddVerticalGateConstraint(dataSet, gateName, basedOn.X, basedOn.Y, basedOn.XMin, basedOn.XMax);

            basedOn.Left.CopyTo(copy.Left, false);
            basedOn.Right.CopyTo(copy.Right, false);
            // This loop runs before the X conversion because the conversion reads
            // copy.Left.XMeasurement and copy.Left.XScale, which are set here.
            foreach (LinearGate linearGate in copy.Gates)
            {
                linearGate.XMeasurement = linearGate.GetCorrespondingMeasurement(xAxis.Measurement);
                linearGate.XScale = xAxis.Scale;
                CheckCopyForColorPrecedenceOverflow(linearGate);
                linearGate.EngineID = null;
            }

            // Both sides of the conversion use the Left gate's axis, source and copy respectively.
            copy.X = World2Logical2World(copy.X, basedOn.Left.XMeasurement, basedOn.Left.XScale, copy.Left.XMeasurement, copy.Left.XScale);
            // The allowed range becomes the target axis's minimum and maximum.
            copy.SettingRange(xAxis.Minimum, xAxis.Maximum);

            return copy;
        }

        /// <summary>
        /// Copies a polygonal gate. Every vertex is converted on both axes from the source mapping
        /// to the copy's mapping.
        /// </summary>
        public static PolygonalGate CreateGateCopy(this PolygonalGate basedOn, DataSetRef dataSet, IPlotAxis x, IPlotAxis y)
        {
            Protocol Protocol = dataSet.Owner.Owner;
            PolygonalGate copy = Protocol.Gates.AddPolygonalGate(dataSet, GateNames.GetNewGateName(dataSet, basedOn.Name));
            basedOn.CopyTo(copy, false);

            copy.XScale = x.Scale;
            copy.XMeasurement = copy.GetCorrespondingMeasurement(x.Measurement);
            copy.YScale = y.Scale;
            copy.YMeasurement =copy.GetCorrespondingMeasurement(y.Measurement);

            for (int i = 0; i < copy.Points.Count; ++i)
            {
                double newX, newY;

                PointM old = copy.Points[i];
                newX = World2Logical2World(old.X, basedOn.XMeasurement, basedOn.XScale, copy.XMeasurement, copy.XScale);
                newY = World2Logical2World(copy.Points[i].Y, basedOn.YMeasurement, basedOn.YScale, copy.YMeasurement, copy.YScale);
                // Each point is stored back as a new PointM holding the converted pair.
                copy.Points[i] = new PointM(newX, newY);
            }
            copy.ClampToRange();

            CheckCopyForColorPrecedenceOverflow(copy);
            copy.EngineID = null;

            return copy;
        }

        /// <summary>
        /// Follows the same steps as the elliptical copy, applied to both corners X0, Y0 and X1,
        /// Y1.
        /// </summary>
        public static RectangularGate CreateGateCopy(this RectangularGate basedOn, DataSetRef dataSet
                                                                        , IPlotAxis x, IPlotAxis y)
        {
            Protocol Protocol = dataSet.Owner.Owner;
            RectangularGate copy = Protocol.Gates.AddRectangularGate(dataSet, GateNames.GetNewGateName(dataSet, basedOn.Name));
            basedOn.CopyTo(copy, false);

            copy.XScale = x.Scale;
            copy.XMeasurement = copy.GetCorrespondingMeasurement(x.Measurement);            
            copy.YScale = y.Scale;
            copy.YMeasurement = copy.GetCorrespondingMeasurement(y.Measurement);

            copy.X0 = World2Logical2World(copy.X0, basedOn.XMeasurement, basedOn.XScale, copy.XMeasurement, copy.XScale);
            copy.X1 = World2Logical2World(copy.X1, basedOn.XMeasurement, basedOn.XScale, copy.XMeasurement, copy.XScale);
            copy.Y0 = World2Logical2World(copy.Y0, basedOn.YMeasurement, basedOn.YScale, copy.YMeasurement, copy.YScale);
            copy.Y1 = World2Logical2World(copy.Y1, basedOn.YMeasurement, basedOn.YScale, copy.YMeasurement, copy.YScale);
            copy.ClampToRange();

            CheckCopyForColorPrecedenceOverflow(copy);
            copy.EngineID = null;

            return copy;
        }

        /// <summary>
        /// Copies a radar gate. The axes are not taken from the source but rebuilt from plotAxes,
        /// one per entry and in their order. Unlike the Cartesian copies, no coordinate conversion
        /// or ClampToRange step is done.
        /// </summary>
        public static RadarEllipticalGate CreateGateCopy(this RadarEllipticalGate basedOn, DataSetRef dataSet
                                                                   , System.Collections.Generic.IEnumerable<RadarPlotAxis> plotAxes)
        {
            Protocol Protocol = dataSet.Owner.Owner;
            RadarEllipticalGate copy = Protocol.Gates.AddRadarEllipticalGate(dataSet, GateNames.GetNewGateName(dataSet, basedOn.Name));
            basedOn.CopyTo(copy, false);
            // The axes copied from the source are dropped so that only the target plot's axes
            // remain.
            copy.Axes.Clear();
            foreach (var plotAxis in plotAxes)
            {
                var axis = copy.Axes.Add();
                axis.Angle = plotAxis.Angle;
                axis.Length = plotAxis.Length;
                // The measurement is mapped by name into the copy's protocol, while angle, length
                // and scale come straight from the plot axis.
                axis.Measurement = copy.GetCorrespondingMeasurement(plotAxis.Measurement);
                axis.Scale = plotAxis.Scale;
            }

            CheckCopyForColorPrecedenceOverflow(copy);
            copy.EngineID = null;

            return copy;
        }

        /// <summary>
        /// Follows the same steps as the radar elliptical copy for a polygonal radar gate.
        /// </summary>
        public static RadarPolygonalGate CreateGateCopy(this RadarPolygonalGate basedOn, DataSetRef dataSet, System.Collections.Generic.IEnumerable<RadarPlotAxis> plotAxes)
        {
            Protocol Protocol = dataSet.Owner.Owner;
            RadarPolygonalGate copy = Protocol.Gates.AddRadarPolygonalGate(dataSet, GateNames.GetNewGateName(dataSet, basedOn.Name));
            basedOn.CopyTo(copy, false);
            copy.Axes.Clear();
            foreach (var plotAxis in plotAxes)
            {
                var axis = copy.Axes.Add();
                axis.Angle = plotAxis.Angle;
                axis.Length = plotAxis.Length;
                axis.Measurement = copy.GetCorrespondingMeasurement(plotAxis.Measurement);
                axis.Scale = plotAxis.Scale;
            }

            CheckCopyForColorPrecedenceOverflow(copy);
            copy.EngineID = null;

            return copy;
        }

        /// <summary>
        /// Follows the same steps as the radar elliptical copy for a rectangular radar gate.
        /// </summary>
        public static RadarRectangularGate CreateGateCopy(this RadarRectangularGate basedOn, DataSetRef dataSet, System.Collections.Generic.IEnumerable<RadarPlotAxis> plotAxes)
        {
            Protocol Protocol = dataSet.Owner.Owner;
            RadarRectangularGate copy = Protocol.Gates.AddRadarRectangularGate(dataSet, GateNames.GetNewGateName(dataSet, basedOn.Name));
            basedOn.CopyTo(copy, false);
            copy.Axes.Clear();
            foreach (var plotAxis in plotAxes)
            {
                var axis = copy.Axes.Add();
                axis.Angle = plotAxis.Angle;
                axis.Length = plotAxis.Length;
                axis.Measurement = copy.GetCorrespondingMeasurement(plotAxis.Measurement);
                axis.Scale = plotAxis.Scale;
            }

            CheckCopyForColorPrecedenceOverflow(copy);
            copy.EngineID = null;

            return copy;
        }

        /// <summary>
        /// Copies a quadrant constraint at the source's X and Y. The four corner gates get the
        /// source corners' properties and are then rebound to the target axes; the centre X and Y
        /// are not converted between axes.
        /// </summary>
        public static QuadrantGateConstraint CreateGateCopy(this QuadrantGateConstraint basedOn, DataSetRef dataSet
                                                                        , IPlotAxis x, IPlotAxis y)
        {
            Protocol Protocol = dataSet.Owner.Owner;
            GateName gateName = GateNames.GetNewGateName(dataSet, basedOn);
            QuadrantGateConstraint copy = Protocol.GateConstraints.AddQuadrantGateConstraint(dataSet, gateName, basedOn.X, basedOn.Y);

            basedOn.LowerLeft.CopyTo(copy.LowerLeft, false);
            basedOn.LowerRight.CopyTo(copy.LowerRight, false);
            basedOn.UpperLeft.CopyTo(copy.UpperLeft, false);
            basedOn.UpperRight.CopyTo(copy.UpperRight, false);
            foreach (RectangularGate rectGate in copy.Gates)
            {
                rectGate.XMeasurement = rectGate.GetCorrespondingMeasurement(x.Measurement);
                rectGate.XScale = x.Scale;
                rectGate.YMeasurement = rectGate.GetCorrespondingMeasurement(y.Measurement);
                rectGate.YScale = y.Scale;
                CheckCopyForColorPrecedenceOverflow(rectGate);
                rectGate.EngineID = null;
            }

            return copy;
        }

        /// <summary>
        /// Copies a hinged constraint with the source's centre and its X and Y limits. The corner
        /// gates and content properties are copied, the polygon gates are rebound to the target
        /// axes, and finally SettingAxesFromTo is given the source and copy axes.
        /// </summary>
        public static HingedGateConstraint CreateGateCopy(this HingedGateConstraint basedOn, DataSetRef dataSet
                                                                        , IPlotAxis x, IPlotAxis y)
        {
            Protocol Protocol = dataSet.Owner.Owner;
            GateName gateName = GateNames.GetNewGateName(dataSet, basedOn);
            HingedGateConstraint copy = Protocol.GateConstraints.AddHingedGateConstraint(dataSet, 
                gateName, basedOn.X, basedOn.Y, basedOn.MinX, basedOn.MaxX, basedOn.MinY, basedOn.MaxY);

            basedOn.LowerLeft.CopyTo(copy.LowerLeft, false);
            basedOn.LowerRight.CopyTo(copy.LowerRight, false);
            basedOn.UpperLeft.CopyTo(copy.UpperLeft, false);
            basedOn.UpperRight.CopyTo(copy.UpperRight, false);
            basedOn.CopyContentPropertiesTo(copy);

            foreach (PolygonalGate polyGate in copy.Gates)
            {
                polyGate.XMeasurement = polyGate.GetCorrespondingMeasurement(x.Measurement);
                polyGate.XScale = x.Scale;
                polyGate.YMeasurement = polyGate.GetCorrespondingMeasurement(y.Measurement);
                polyGate.YScale = y.Scale;
                CheckCopyForColorPrecedenceOverflow(polyGate);
                polyGate.EngineID = null;
            }
            // This runs after the loop, so the copy's gates already carry their new measurements
            // and scales.
            copy.SettingAxesFromTo(basedOn.AxisX, basedOn.AxisY, copy.AxisX, copy.AxisY);

            return copy;
        }

        /// <summary>
        /// Copies a staggered constraint. It is created with zero placeholders, and all of its
        /// values then come from basedOn.CopyTo.
        /// </summary>
        public static StaggeredGateConstraint CreateGateCopy(this StaggeredGateConstraint basedOn, DataSetRef dataSet
                                                                        , IPlotAxis x, IPlotAxis y)
        {
            Protocol Protocol = dataSet.Owner.Owner;
            GateName gateName = GateNames.GetNewGateName(dataSet, basedOn);
            // The zeros are only initial values that basedOn.CopyTo overwrites on the next step.
            StaggeredGateConstraint copy = Protocol.GateConstraints.AddStaggeredGateConstraint(dataSet,
                gateName, 0, 0, 0, 0, 0, 0);

            basedOn.CopyTo(copy);

            foreach (PolygonalGate polyGate in copy.Gates)
            {
                polyGate.XMeasurement = polyGate.GetCorrespondingMeasurement(x.Measurement);
                polyGate.XScale = x.Scale;
                polyGate.YMeasurement = polyGate.GetCorrespondingMeasurement(y.Measurement);
                polyGate.YScale = y.Scale;
                CheckCopyForColorPrecedenceOverflow(polyGate);
                polyGate.EngineID = null;
            }
            // Axis settings are taken from the first two axes of the LowerLeft gate on each side.
            copy.SettingAxesFromTo(basedOn.LowerLeft.Axes[0], basedOn.LowerLeft.Axes[1], 
                copy.LowerLeft.Axes[0], copy.LowerLeft.Axes[1]);
            // The range is set last, to the target x and y axes' minimum and maximum.
            copy.SettingRange(x.Minimum, x.Maximum, y.Minimum, y.Maximum);
            return copy;
        }

        /// <summary>
        /// Turns off colouring on a copy when the data set now has too many colour-enabled gates.
        /// The copy is already added, so it is part of the count. For example, if the data set
        /// already held MaximumColorEnabledCount colour-enabled gates, the copy makes one more, the
        /// count exceeds the limit, and the copy's colour is disabled. A count exactly equal to the
        /// limit is kept.
        /// </summary>
        private static void CheckCopyForColorPrecedenceOverflow(Gate gate)
        {
            if (gate.IsColorEnabled)
            {
                bool overflow = gate.Protocol.Gates.GetGatesIn(gate.DataSetRef).Count(G => G.IsColorEnabled)
                   > Core.Constants.MaximumColorEnabledCount;
                if (overflow)
                {
                    gate.IsColorEnabled = false;
                }
            }
        } 
    }
}
