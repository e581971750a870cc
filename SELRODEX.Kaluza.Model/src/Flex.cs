/*
 * Models an axis-aligned segment that runs from a border point (BorderLasso) to a spring point
 * (SpringLasso). Direction picks the axis and the side of the border the spring lies on. Length
 * and Position rewrite the two points by assigning new PointM values. RelationBetween compares two
 * segments using AreClose tolerance tests and LineSegment.IsInRange span tests. It sorts them into
 * parallel outcomes (Relying, Impeding) and perpendicular ones (Rapier, Lasso, Lassoed).
 */
using System;
using SELRODEX.Kaluza.Core;
namespace SELRODEX.Kaluza.Model
{
    internal class Flex
    {
        public FlexDirection Direction { get; set; }
        public PointM BorderLasso { get; set; }
        public PointM SpringLasso { get; set; }
        public Flex(FlexDirection direction, PointM border, PointM spring)
        {
            Direction = direction;
            BorderLasso = border;
            SpringLasso = spring;
        }
        /// <summary>
        /// Left and Lower add the length to the border, and Right and Upper subtract it. For
        /// example, Left with border (0,5) and length 3 gives spring (3,5). Any other direction
        /// value throws.
        /// </summary>
        public Flex(FlexDirection direction, PointM border, double length)
        {
            this.Direction = direction;
            this.BorderLasso = border;
            switch (this.Direction)
            {
                case FlexDirection.Left:
                    SpringLasso = new PointM(border.X + length, border.Y);
                    break;
                case FlexDirection.Right:
                    SpringLasso = new PointM(border.X - length, border.Y);
                    break;
                case FlexDirection.Lower:
                    SpringLasso = new PointM(border.X, border.Y + length);
                    break;
                case FlexDirection.Upper:
                    SpringLasso = new PointM(border.X, border.Y - length);
                    break;
                default:
                    throw new NotImplementedException("Flex's direction is invalid.");
            }
        }        
        /// <summary>
        /// The getter takes the absolute gap along X for Left and Right and along Y otherwise, so
        /// the Left example reports 3.
        /// </summary>
        public double Length
        {
            get
            {
                double result = 0;
                if (this.Direction == FlexDirection.Left || this.Direction == FlexDirection.Right)
                {
                    result = this.BorderLasso.X - this.SpringLasso.X;
                }
                else
                {
                    result = this.BorderLasso.Y - this.SpringLasso.Y;
                }
                return Math.Abs(result);
            }
            // The border stays fixed and the spring moves by the constructor's sign rules, so
            // setting 4 on the Left example gives spring (4,5). A negative value puts the spring
            // on the opposite side, and the getter then reports its absolute value.
            set
            {
                switch (this.Direction)
                {
                    case FlexDirection.Left:
                        this.SpringLasso = new PointM(this.BorderLasso.X + value, this.BorderLasso.Y);
                        break;
                    case FlexDirection.Right:
                        this.SpringLasso = new PointM(this.BorderLasso.X - value, this.BorderLasso.Y);
                        break;
                    case FlexDirection.Lower:
                        this.SpringLasso = new PointM(this.BorderLasso.X, this.BorderLasso.Y + value);
                        break;
                    case FlexDirection.Upper:
                        this.SpringLasso = new PointM(this.BorderLasso.X, this.BorderLasso.Y - value);
                        break;
                    default:
                        throw new NotImplementedException("Flex's direction is invalid.");
                }
            }
        }
        /// <summary>
        /// This is the coordinate across the axis, read from the border: Y for Left and Right, X
        /// for Lower and Upper, so the Left example is at 5.
        /// </summary>
        public double Position
        {
            get
            {
                if (this.Direction == FlexDirection.Left || this.Direction == FlexDirection.Right)
                {
                    return this.BorderLasso.Y;
                }
                else
                {
                    return this.BorderLasso.X;
                }
            }
            // Both points get the new value together, which shifts the segment sideways and keeps
            // its length.
            set
            {
                switch (this.Direction)
                {
                    case FlexDirection.Left:
                        // Follow through
                    case FlexDirection.Right:
                        {
                            this.BorderLasso = new PointM(this.BorderLasso.X, value);
                            this.SpringLasso = new PointM(this.SpringLasso.X, value);
                            break;
                        }
                    case FlexDirection.Lower:
                        // Follow through
                    case FlexDirection.Upper:
                        {
                            this.BorderLasso = new PointM(value, this.BorderLasso.Y);
                            this.SpringLasso = new PointM(value, this.SpringLasso.Y);
                            break;
                        }
                    default:
                        throw new NotImplementedException("flex's direction is invalid.");
                }
            }
        }
        #region Functions
        /// <summary>
        /// Each coordinate must be within 1e-05 unless an epsilon is given, and the point overloads
        /// require both X and Y to be close.
        /// </summary>
        internal static bool AreClose(PointM a, PointM b)
        {
            return AreClose(a.X, b.X) && AreClose(a.Y, b.Y);
        }
        internal static bool AreClose(PointM a, PointM b, double epsilon)
        {
            return AreClose(a.X, b.X, epsilon) && AreClose(a.Y, b.Y, epsilon);
        }
        internal static bool AreClose(double a, double b)
        {
            return DoubleUtilities.AreClose(a, b, 1e-05);
        }
        internal static bool AreClose(double a, double b, double epsilon)
        {
            return DoubleUtilities.AreClose(a, b, epsilon);
        }
        /// <summary>
        /// Equal directions give None. Different directions whose bitwise AND is non-zero are
        /// handled as parallel, and the rest as perpendicular. Each branch first checks whether the
        /// spring points coincide, giving Relying or Rapier.
        /// </summary>
        internal FlexRelation RelationBetween(Flex flex)
        {
            if (this.Direction == flex.Direction)
            {
                return FlexRelation.None;
            }
            else if ((this.Direction & flex.Direction) != 0)
            {
                if (AreClose(this.SpringLasso, flex.SpringLasso))
                {
                    return FlexRelation.Relying;
                }
                else
                {
                    // When the shared flag equals Left, X is compared; otherwise Y is.
                    if ((this.Direction & flex.Direction) == FlexDirection.Left)
                    {
                        // The other spring must lie in this border-to-spring span but not at this
                        // spring's coordinate. The AreClose test excludes that point even where
                        // IsInRange would accept it.
                        if (!AreClose(this.SpringLasso.X, flex.SpringLasso.X) && LineSegment.IsInRange(this.BorderLasso.X, this.SpringLasso.X, flex.SpringLasso.X, true, false))
                        {
                            return FlexRelation.Impeding;
                        }
                    }
                    else if (!AreClose(this.SpringLasso.Y, flex.SpringLasso.Y) && LineSegment.IsInRange(this.BorderLasso.Y, this.SpringLasso.Y, flex.SpringLasso.Y, true, false))
                    {
                        return FlexRelation.Impeding;
                    }
                }
                return FlexRelation.None;
            }
            else
            {
                if (AreClose(this.SpringLasso, flex.SpringLasso))
                {
                    return FlexRelation.Rapier;
                }
                else
                {
                    // For a horizontal segment, Lasso is checked first. Lasso holds when this
                    // spring lies on the other's border X within its Y span. Lassoed holds when
                    // the other's spring lies on this border Y within this X span.
                    if (this.Direction == FlexDirection.Left || this.Direction == FlexDirection.Right)
                    {
                        if (AreClose(this.SpringLasso.X, flex.BorderLasso.X) && LineSegment.IsInRange(flex.BorderLasso.Y, flex.SpringLasso.Y, this.SpringLasso.Y, true))
                        {
                            return FlexRelation.Lasso;
                        }
                        if (AreClose(this.BorderLasso.Y, flex.SpringLasso.Y) && LineSegment.IsInRange(this.BorderLasso.X, this.SpringLasso.X, flex.SpringLasso.X, true))
                        {
                            return FlexRelation.Lassoed;
                        }
                        return FlexRelation.None;
                    }
                    else
                    {
                        // For a vertical segment the tests are mirrored and Lassoed is checked
                        // first. A case meeting both tests therefore yields Lassoed here, whereas
                        // the horizontal branch gives Lasso precedence.
                        if (AreClose(this.BorderLasso.X, flex.SpringLasso.X) && LineSegment.IsInRange(this.BorderLasso.Y, this.SpringLasso.Y, flex.SpringLasso.Y, true))
                        {
                            return FlexRelation.Lassoed;
                        }
                        if (AreClose(this.SpringLasso.Y, flex.BorderLasso.Y) && LineSegment.IsInRange(flex.BorderLasso.X, flex.SpringLasso.X, this.SpringLasso.X, true))
                        {
                            return FlexRelation.Lasso;
                        }
                        return FlexRelation.None;
                    }
                }
            }
        }
        #endregion
    }
}
