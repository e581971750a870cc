/*
 * Binds four rectangular gates into quadrants that meet at one center point and reach outward to
 * the logical value limits. The constructor normalises the rectangles, pins each one's outer
 * edges, registers itself with every gate, and sets the center to the average of the inner edges.
 * The center is held as the lower-left gate's inner corner and is read and written through X and
 * Y. SwapAxes transposes the arrangement, and SyncTimeGateCenterPosition rescales the center when
 * a time axis changes its step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    public sealed class QuadrantGateConstraint : GateConstraint, IEquatable<QuadrantGateConstraint>
    {
        /// <summary>
        /// Named by quadrant. SwapAxes can exchange which gate objects sit in the lower-right and
        /// upper-left fields.
        /// </summary>
        private RectangularGate _LowerLeft;
        private RectangularGate _LowerRight;
        private RectangularGate _UpperLeft;
        private RectangularGate _UpperRight;

        /// <inheritdoc />
        public override int Count { get { return 4; } }

        /// <inheritdoc />
        /// <remarks>The four gates returned are <see cref="LowerLeft"/>, <see cref="LowerRight"/>,
        /// <see cref="UpperLeft"/>, and <see cref="UpperRight"/>; in that order.</remarks>
        public override IEnumerable<Gate> Gates
        {
            get
            {
                yield return _LowerLeft;
                yield return _LowerRight;
                yield return _UpperLeft;
                yield return _UpperRight;
            }
        }

        public RectangularGate LowerLeft { get { return _LowerLeft; } }
        public RectangularGate LowerRight { get { return _LowerRight; } }
        public RectangularGate UpperLeft { get { return _UpperLeft; } }
        public RectangularGate UpperRight { get { return _UpperRight; } }
        /// <summary>
        /// The center lives only in the lower-left gate's inner corner. Setting X or Y here writes
        /// that gate alone.
        /// </summary>
        public double X { get { return _LowerLeft.X1; } set { _LowerLeft.X1 = value; } }
        public double Y { get { return _LowerLeft.Y1; } set { _LowerLeft.Y1 = value; } }

        // ACCESSOR METHODS

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException"><paramref name="visitor"/> is null.</exception>
        public override void Accept(IGateConstraintVisitor visitor) { visitor.Visit(this); }

        // EQUALITY AND RELATIONAL METHODS

        /// <inheritdoc />
        public override bool Equals(GateConstraint other)
        {
            return Equals(other as QuadrantGateConstraint);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as QuadrantGateConstraint);
        }

        // MISCELLANEOUS METHODS

        /// <summary>
        /// Determines whether the specified <see cref="QuadrantGateConstraint" /> is equal to this
        /// instance.
        /// </summary>
        /// <param name="other">The <see cref="QuadrantGateConstraint" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="QuadrantGateConstraint" /> is equal to this
        /// instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(QuadrantGateConstraint other)
        {
            if (other == null)
                return false;

            // The two-argument Equals is the static object.Equals, which treats two nulls as equal
            // and otherwise calls the gate's own Equals. Each quadrant is compared with the same
            // quadrant of the other constraint.
            return Equals(_LowerLeft, other._LowerLeft) && Equals(_LowerRight, other._LowerRight)
                && Equals(_UpperLeft, other._UpperLeft) && Equals(_UpperRight, other._UpperRight);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // XOR of the four gate hashes, so the same gates placed in other quadrants hash alike.
            // Equals still tells them apart by position.
            return _LowerLeft.GetHashCode() ^ _LowerRight.GetHashCode() ^ _UpperLeft.GetHashCode()
                ^ _UpperRight.GetHashCode();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(_LowerLeft.Name);
            sb.Append(" / ");
            sb.Append(_LowerRight.Name);
            sb.Append(" / ");
            sb.Append(_UpperLeft.Name);
            sb.Append(" / ");
            sb.Append(_UpperRight.Name);
            // AppendFormat uses the current culture, so the number format of the center follows
            // the thread's culture.
            sb.AppendFormat(" ({0}, {1})", X, Y);

            return sb.ToString();
        }

        public override string DisplayName
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(_LowerLeft.Name);
                sb.Append(" / ");
                sb.Append(_LowerRight.Name);
                sb.Append(" / ");
                sb.Append(_UpperLeft.Name);
                sb.Append(" / ");
                sb.Append(_UpperRight.Name);

                return sb.ToString();
            }
        }

        // KALUZA MODEL INTERACTION

        internal QuadrantGateConstraint(GateConstraintCollection owner,
            RectangularGate ll, RectangularGate lr, RectangularGate ul, RectangularGate ur)
            : base(owner)
        {
            // Each rectangle is normalised before its edges are overwritten. Then, for every
            // quadrant, the two sides facing away from the center are set to the minimum or
            // maximum logical value, leaving only the inner sides as the caller gave them.
            ll.Normalize();
            lr.Normalize();
            ul.Normalize();
            ur.Normalize();

            ll.X0 = Constants.MinimumLogicalValue;
            ll.Y0 = Constants.MinimumLogicalValue;

            lr.X1 = Constants.MaximumLogicalValue;
            lr.Y0 = Constants.MinimumLogicalValue;

            ul.X0 = Constants.MinimumLogicalValue;
            ul.Y1 = Constants.MaximumLogicalValue;

            ur.X1 = Constants.MaximumLogicalValue;
            ur.Y1 = Constants.MaximumLogicalValue;

            _LowerLeft = ll;
            _LowerRight = lr;
            _UpperLeft = ul;
            _UpperRight = ur;

            // Each gate is told about this constraint through AddConstraint before the center is
            // written.
            _LowerLeft.AddConstraint(this);
            _LowerRight.AddConstraint(this);
            _UpperLeft.AddConstraint(this);
            _UpperRight.AddConstraint(this);

            // The center is the mean of the inner edges that face it. For example, inner x edges
            // 10, 12, 10 and 12 give x = 11, which then becomes the lower-left gate's X1 through
            // X.
            double x = (_LowerLeft.X1 + _LowerRight.X0 + _UpperLeft.X1 + _UpperRight.X0) / 4;
            double y = (_LowerLeft.Y1 + _LowerRight.Y1 + _UpperLeft.Y0 + _UpperRight.Y0) / 4;

            X = x;
            Y = y;
        }

        /// <summary>
        /// Each gate first swaps its own axes. When points is set, the quadrant layout is then
        /// rebuilt for the transposed plane.
        /// </summary>
        internal override void SwapAxes(Gate source, bool points)
        {
            _LowerLeft.SwapAxes(false);
            _LowerRight.SwapAxes(false);
            _UpperLeft.SwapAxes(false);
            _UpperRight.SwapAxes(false);

            if (points)
            {
                double tmp = _LowerLeft.Y1;
                double tmp2 = _LowerLeft.X1;
                // Transposing x and y moves the gate right of the center to above it and the other
                // way round, so the lower-right and upper-left fields trade gates before their
                // outer edges are pinned again.
                RectangularGate gate = _LowerRight;
                _LowerRight = _UpperLeft;
                _UpperLeft = gate;
                _LowerLeft.X0 = Constants.MinimumLogicalValue;
                _LowerLeft.Y0 = Constants.MinimumLogicalValue;
                _LowerRight.Y0 = Constants.MinimumLogicalValue;
                _LowerRight.X1 = Constants.MaximumLogicalValue;
                _UpperLeft.X0 = Constants.MinimumLogicalValue;
                _UpperLeft.Y1 = Constants.MaximumLogicalValue;
                _UpperRight.X1 = Constants.MaximumLogicalValue;
                _UpperRight.Y1 = Constants.MaximumLogicalValue;
                // The lower-left corner gets the captured values exchanged: the old Y1 becomes X1
                // and the old X1 becomes Y1, so the center moves to its transposed position.
                _LowerLeft.X1 = tmp;
                _LowerLeft.Y1 = tmp2;
            }
        }

        /// <summary>
        /// For each axis measured in time whose new step is known, the center is converted from the
        /// step stored on the lower-left gate to the new step. It is multiplied by the old step and
        /// divided by the new one. For example, an old step of 0.5, X = 100 and a new step of 0.25
        /// give X = 200, the same time point. A NaN stored step or a missing new step leaves that
        /// coordinate unchanged.
        /// </summary>
        internal void SyncTimeGateCenterPosition(Measurement measurementXAxis, Measurement measurementYAxis)
        {
            if (measurementXAxis != null && measurementXAxis.MeasurementType == Kaluza.Core.SignalMeasurement.Time)
            {
                double? newTimeStep = measurementXAxis.GetOrCalculateTimeStepForDataSet(false);
                if (newTimeStep.HasValue && !double.IsNaN(_LowerLeft.axisXTimeStep))
                {
                    double tmpNewCenterPos = _LowerLeft.axisXTimeStep * this.X;
                    tmpNewCenterPos /= (double)newTimeStep;
                    this.X = tmpNewCenterPos;
                }
            }
            if (measurementYAxis != null && measurementYAxis.MeasurementType == Kaluza.Core.SignalMeasurement.Time)
            {
                double? newTimeStep = measurementYAxis.GetOrCalculateTimeStepForDataSet(false);
                if (newTimeStep.HasValue && !double.IsNaN(_LowerLeft.axisYTimeStep))
                {
                    double tmpNewCenterPos = _LowerLeft.axisYTimeStep * this.Y;
                    tmpNewCenterPos /= (double)newTimeStep;
                    this.Y = tmpNewCenterPos;
                }
            }

        }
    }
}
