/*
 * Models a divider made of two linear gates, Left and Right, whose split position X and height Y
 * are stored on Left's X1 and Y. XMin and XMax bound the divider: construction pins Left's start
 * and Right's end to them. SettingRange also clamps the split into the bounds and starts Right at
 * the split. The other methods re-express the bounds and the split under another measurement,
 * scale or axis, or rescale a time-based split. Equality and hashing depend only on the two gates.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Collections.Generic;
using System.Text;

namespace SELRODEX.Kaluza.Model
{
    public sealed class VerticalGateConstraint : GateConstraint, IEquatable<VerticalGateConstraint>
    {
        #region Properties
        public override int Count { get { return 2; } }
        /// <summary>
        /// The gates are yielded as Left then Right, and visitors pair gates by this index.
        /// </summary>
        public override IEnumerable<Gate> Gates { get { yield return Left; yield return Right; } }

        public LinearGate Left { get; private set; }
        public LinearGate Right { get; private set; }
        /// <summary>
        /// X and Y are views of Left's fields, so setting them changes Left directly.
        /// </summary>
        public double X { get { return Left.X1; } set { Left.X1 = value; } }
        public double Y { get { return Left.Y; } set { Left.Y = value; } }
        public double XMin { get; private set; }
        public double XMax { get; private set; }
        #endregion

        #region Methods
        public override void Accept(IGateConstraintVisitor visitor) { visitor.Visit(this); }
        #endregion

        #region Construction

        internal VerticalGateConstraint(GateConstraintCollection owner, LinearGate left, LinearGate right, 
            double xMin, double xMax) : base(owner)
        {
            left.Normalize();
            right.Normalize();
            XMin = xMin;
            XMax = xMax;
            left.X0 = xMin;
            right.X1 = xMax;
            Left = left; Right = right;
            // Each gate registers this constraint only after Left and Right are assigned, so the
            // constraint is complete when it is registered.
            Left.AddConstraint(this); Right.AddConstraint(this);
            X = Left.X1; Y = Left.Y;
        }
        #endregion

        #region Internal API
        internal override void SwapAxes(Gate source, bool points)
        {
            // This always throws for this type.
            throw new InvalidOperationException("Cannot swap axes on a divider gate.");
        }
        #endregion

        #region IEquatable
        public override bool Equals(GateConstraint other) { return Equals(other as VerticalGateConstraint); }
        public override bool Equals(object obj) { return Equals(obj as VerticalGateConstraint); }
        public bool Equals(VerticalGateConstraint other)
        {
            // A null value or any other constraint type compares unequal, because the cast with as
            // yields null.
            if (other == null)
                return false; // Cannot derive from other classes.
            return Equals(Left, other.Left) && Equals(Right, other.Right);
        }
        public override int GetHashCode()
        {
            // XOR is symmetric, so swapping Left and Right gives the same hash even though Equals
            // compares the gates by position.
            return (Left.GetHashCode() ^ Right.GetHashCode());
        }
        #endregion


        /// <summary>
        /// Get display name.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(Left.Name);
                sb.Append(" / ");
                sb.Append(Right.Name);
                return sb.ToString();
            }
        }
        public void SettingAxesX(Measurement measureX, Scale scaleX)
        {
            // The bounds become the world limits of the axis for the new measurement and scale.
            // The split is converted from Left's current measurement and scale into the new ones.
            XMin = Measurement.AxisWorldMin(measureX, scaleX);
            XMax = Measurement.AxisWorldMax(measureX, scaleX);
            Left.X1 = Util.World2Logical2World(Left.X1, Left.XMeasurement, Left.XScale, measureX, scaleX);
        }

        public void SettingRange(double xmin, double xmax)
        {
            // If both bounds are within tolerance of the current ones, the method returns without
            // rewriting the gates.
            if (DoubleUtilities.AreClose(XMin, xmin) && DoubleUtilities.AreClose(XMax, xmax))
                return;
            XMin = xmin;
            XMax = xmax;
            Left.X0 = XMin;
            // The split is clamped into the bounds. For example, with XMin 0 and XMax 100, a split
            // of 150 becomes 100 and a split of -5 becomes 0. Right then starts at the clamped
            // split.
            Left.X1 = Math.Max(XMin, Math.Min(XMax, Left.X1));
            Right.X1 = XMax;
            Right.X0 = Left.X1;
        }

        public void RemoveAxisForData(GateAxis xAxis)
        {
            if (xAxis != null)
            {
                // The bounds and the split are converted from world to logical values. A null axis
                // leaves everything unchanged.
                XMin = xAxis.WorldToLogical(XMin);
                XMax = xAxis.WorldToLogical(XMax);
                Left.X1 = xAxis.WorldToLogical(Left.X1);
            }
        }
        public void SettingAxisForData(GateAxis xAxis)
        {
            if (xAxis != null)
            {
                // This is the reverse of RemoveAxisForData: logical values become world values,
                // and a null axis again changes nothing.
                XMin = xAxis.LogicalToWorld(XMin);
                XMax = xAxis.LogicalToWorld(XMax);
                Left.X1 = xAxis.LogicalToWorld(Left.X1);
            }
        }

        public void FitForRange()
        {
            // The range is read from Left's first axis.
            SettingRange(Left.Axes[0].Minimum, Left.Axes[0].Maximum);
        }

        public void SyncTimeGateCenterPosition()
        {
            var x_Measurement = Left.XMeasurement;
            // This applies only to a time measurement when Left has a known time step.
            if (x_Measurement != null && 
                x_Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time &&
                !double.IsNaN(Left.axisXTimeStep))
            { 
                // The split is multiplied by Left's step and then divided by the data set's step.
                // For example, a step of 0.5 and X of 10 give 5, and a data set step of 2 makes X
                // 2.5. Without a data set step, X is left unchanged.
                var gateCenterValue = Left.axisXTimeStep * X;

                var tTimeStep = x_Measurement.GetOrCalculateTimeStepForDataSet(false);
                if (tTimeStep != null)
                {
                    gateCenterValue =
                        gateCenterValue / tTimeStep.Value;
                    X = gateCenterValue;
                }
                
            }
        }
    }
}
