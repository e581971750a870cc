using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Model.Utility;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Convert gate visitor
    /// </summary>
    public class ConvertGateVisitor : IGateVisitor
    {
        /// <summary>
        /// The plot sheet item
        /// </summary>
        private readonly TransformationPlotSheetItem _plotSheetItem;

        /// <summary>
        /// Convert method list
        /// </summary>
        private readonly List<ConvertFun> _convertMethod = new List<ConvertFun>();

        /// <summary>
        /// Gate to convert
        /// </summary>
        private readonly List<Gate> _convertingGate = new List<Gate>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvertGateVisitor"/> class.
        /// </summary>
        /// <param name="item">The plot sheet item</param>
        public ConvertGateVisitor(TransformationPlotSheetItem item)
        {
            // Holds the plot sheet item whose protocol receives each replacement gate and whose
            // DataSetRef the new polygon gates are created against.
            this._plotSheetItem = item;
        }

        /// <inheritdoc />
        public void Visit(BooleanGate gate)
        {
        }

        /// <inheritdoc />
        public void Visit(EllipticalGate gate)
        {
            // Only ellipses with both measurements set are queued, because the interpolation needs
            // two axes to map logical coordinates back to world values.
            if (gate.XMeasurement != null && gate.YMeasurement != null)
            {
                // Gates and convert methods are kept in two parallel lists that are always
                // appended together, so Convert can pair them by index.
                this._convertingGate.Add(gate);
                this._convertMethod.Add(this.EllipseToPolygonal);
            }
        }

        /// <inheritdoc />
        public void Visit(LinearGate gate)
        {
        }

        /// <inheritdoc />
        public void Visit(PolygonalGate gate)
        {
        }

        /// <inheritdoc />
        public void Visit(RadarEllipticalGate gate)
        {
        }

        /// <inheritdoc />
        public void Visit(RadarPolygonalGate gate)
        {
        }

        /// <inheritdoc />
        public void Visit(RadarRectangularGate gate)
        {
        }

        /// <inheritdoc />
        public void Visit(RectangularGate gate)
        {
        }

        /// <summary>
        /// Ellipse to polygonal
        /// </summary>
        /// <param name="gate">The gate</param>
        /// <param name="delete">Delete original gate</param>
        private void EllipseToPolygonal(Gate gate, bool delete)
        {
            // This runs through a ConvertFun delegate that takes any Gate, so a gate of another
            // type leaves the protocol unchanged.
            var ellGate = gate as EllipticalGate;
            if (ellGate == null)
            {
                return;
            }

            Protocol protocol = ellGate.Protocol;
            var points = EllipseInterpolateToPolygonal(ellGate);
            // The polygon gate is created with only the first interpolated point; the full outline
            // is filled in below once the replacement is done.
            var polyGate = AddNewPlotItemHelper.CreatePolygonGate(protocol, this._plotSheetItem.DataSetRef, gate.IsColorEnabled, points[0].X, points[0].Y);
            // Replace puts the polygon in the ellipse's place in the gate collection before the
            // ellipse's properties are captured and before any delete.
            this._plotSheetItem.Protocol.Gates.Replace(ellGate, polyGate);
            GateProperty property;
            // The ellipse's display state is taken here, while the ellipse still exists, because
            // the delete below may remove it from the protocol.
            CopyProperty(out property, ellGate);

            if (delete)
            {
                // Removal is by name, so the ellipse's name must still be its own at this point;
                // the polygon only takes that name in the final step.
                this._plotSheetItem.Protocol.Gates.Remove(this._plotSheetItem.DataSetRef, ellGate.Name);
            }

            // Clears the single seed point given at creation so the outline is not left with a
            // duplicate first vertex.
            polyGate.Points.Clear();
            foreach (PointM point in points)
            {
                polyGate.Points.Add(point);
            }

            // Clamping happens before the properties are restored, so Name, Color and the label
            // settings are applied to the final clamped shape.
            polyGate.ClampToRange();
            // Restoring last hands the ellipse's name, color, selection, zoom and label settings
            // to the polygon that replaced it.
            this.CopyProperty(polyGate, ref property);
        }

        /// <summary>
        /// Copy property of a gate to a struct
        /// </summary>
        /// <param name="pro">The property struct</param>
        /// <param name="src">The gate</param>
        private static void CopyProperty(out GateProperty pro, Gate src)
        {
            pro.Name = src.Name;
            pro.Color = src.Color;
            pro.IsDefining = src.IsDefining;
            pro.IsSelected = src.IsSelected;
            pro.Zoom = src.Zoom;
            pro.ShowName = src.ShowName;
            pro.ShowGateStatisticsLabel = src.ShowGateStatisticsLabel;
            pro.LabelOffset = src.LabelOffset;
            pro.ShowRareEvent = src.ShowRareEvent;
            pro.RareEventInfo = src.RareEventInfo;
        }

        /// <summary>
        /// Copy property from a struct to a gate
        /// </summary>
        /// <param name="dst">The gate</param>
        /// <param name="src">The struct</param>
        private void CopyProperty(Gate dst, ref GateProperty src)
        {
            dst.Name = src.Name;
            dst.Color = src.Color;
            dst.IsDefining = src.IsDefining;
            dst.IsSelected = src.IsSelected;
            dst.Zoom = src.Zoom;
            dst.ShowName = src.ShowName;
            dst.ShowGateStatisticsLabel = src.ShowGateStatisticsLabel;
            dst.LabelOffset = src.LabelOffset;
            dst.ShowRareEvent = src.ShowRareEvent;
            dst.RareEventInfo = src.RareEventInfo;
        }

        /// <summary>
        /// Convert gate
        /// </summary>
        /// <param name="delete">Delete original gate</param>
        /// <returns>True if convert task complete</returns>
        public bool Convert(bool delete)
        {
            // Each queued gate is converted in the order it was visited, with the same delete flag
            // for all. The queue is not cleared, so a second call converts the same gates again.
            for (int i = 0; i < _convertingGate.Count; i++)
            {
                _convertMethod[i].Invoke(_convertingGate[i], delete);
            }

            // Always reports success; gates that EllipseToPolygonal skips do not change the
            // result.
            return true;
        }

        /// <summary>
        /// Interpolate ellipse to a list of polygonal points
        /// </summary>
        /// <param name="gate">The gate to convert</param>
        /// <returns>List of points which is the polygonal representation of the ellipse</returns>
        private static List<PointM> EllipseInterpolateToPolygonal(EllipticalGate gate)
        {
            var returnValue = new List<PointM>();
            GateAxis xAxis = gate.Axes[0];
            GateAxis yAxis = gate.Axes[1];

            // Rotation and sampling happen in logical (display) space, so a rotated ellipse on a
            // log scale keeps its on-screen shape.
            double centerLogX = xAxis.WorldToLogical(gate.X);
            double centerLogY = yAxis.WorldToLogical(gate.Y);

            // The rotation is negated and turns about the center; the angle is in degrees, as
            // RotateTransform uses.
            var transform = new System.Windows.Media.RotateTransform(-gate.Angle, centerLogX, centerLogY);

            // The vertex count equals the polygon point limit. If that limit were 4, the step
            // would be π/2 and the sample angles 0, π/2, π and 3π/2.
            double angle = 2 * Math.PI / GatePointList.MaximumCount;
            for (int i = 0; i < GatePointList.MaximumCount; i++)
            {
                // A is the semi-axis along logical X and B the one along logical Y, sampled before
                // rotation.
                double logX = (gate.A * Math.Cos(i * angle)) + centerLogX;
                double logY = (gate.B * Math.Sin(i * angle)) + centerLogY;
                var point = transform.Transform(new System.Windows.Point(logX, logY));

                returnValue.Add(new PointM(xAxis.LogicalToWorld(point.X), yAxis.LogicalToWorld(point.Y)));
            }

            return returnValue;
        }

        /// <summary>
        /// Save the property of gate
        /// </summary>
        private struct GateProperty
        {
            /// <summary>
            /// The gate name
            /// </summary>
            public string Name;

            /// <summary>
            /// The gate color
            /// </summary>
            public ColorPattern Color;

            /// <summary>
            /// Whether the gate is defining
            /// </summary>
            public bool IsDefining;

            /// <summary>
            /// Whether the gate is selected
            /// </summary>
            public bool IsSelected;

            /// <summary>
            /// The gate's zoom
            /// </summary>
            public double Zoom;

            /// <summary>
            /// The gate's ShowName
            /// </summary>
            public bool ShowName;

            /// <summary>
            /// The gate's ShowGateStatisticsLabel
            /// </summary>
            public bool ShowGateStatisticsLabel;

            /// <summary>
            /// The gate's LabelOffset
            /// </summary>
            public PointM LabelOffset;

            /// <summary>
            /// The gate's ShowRareEvent
            /// </summary>
            public bool ShowRareEvent;

            /// <summary>
            /// The gate's RareEventInfo
            /// </summary>
            public ExtendFactor RareEventInfo;

            /// <summary>
            /// Overridden since Gate Equals is overloaded.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is GateProperty))
                {
                    return false;
                }

                return this.Equals((GateProperty)obj);
            }

            /// <summary>
            /// Whether this <see cref="GateProperty" /> equals the specified <see cref="GateProperty" />.
            /// </summary>
            public bool Equals(GateProperty other)
            {
                // Field-by-field comparison. LabelOffset uses Equals and the other fields use
                // their own operators.
                if ((Name != other.Name) || 
                    (Color != other.Color) || 
                    (IsDefining != other.IsDefining) || 
                    (IsSelected != other.IsSelected) || 
                    (Zoom != other.Zoom) || 
                    (ShowName != other.ShowName) || 
                    (ShowGateStatisticsLabel != other.ShowGateStatisticsLabel) || 
                    (!LabelOffset.Equals(other.LabelOffset)) || 
                    (ShowRareEvent != other.ShowRareEvent) || 
                    (RareEventInfo != other.RareEventInfo))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Operator that represents the equality of two <see cref="GateProperty" /> instances.
            /// </summary>
            public static bool operator ==(GateProperty gate1, GateProperty gate2)
            {
                return gate1.Equals(gate2);
            }

            /// <summary>
            /// Operator that represents the inequality of two <see cref="GateProperty" /> instances.
            /// </summary>
            public static bool operator !=(GateProperty gate1, GateProperty gate2)
            {
                return !gate1.Equals(gate2);
            }
        }

        /// <summary>
        /// Delegate method to Convert Gate
        /// </summary>
        /// <param name="gate">Gate to convert</param>
        /// <param name="delete">Delete original gate</param>
        private delegate void ConvertFun(Gate gate, bool delete);
    }
}
