/*
 * Propagates an edit of one source gate constraint to the constraints linked to it. The visitor is
 * built with a list of constraints and the source. The Visit overload that runs depends on the
 * type of the visited constraint, but each overload works from the stored source rather than from
 * its argument. Most overloads walk every other list entry, skipping the source by reference, and
 * copy angle, coefficients and points gate by gate, pairing gates by index. The link overload
 * instead looks up the verticals and staggered gates that a link ties to the source, and maps a
 * divider position onto a staggered gate's axis or back again. The optional GatePointListRules
 * tells that overload which staggered part was edited.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SELRODEX.Kaluza.Model
{
    internal class UpdateMultiQuadrantLinkRules : IGateConstraintVisitor
    {
        /// <summary>
        /// Gates are paired by index, so every entry must have at least as many gates as the
        /// source, in the same order.
        /// </summary>
        IList<GateConstraint> _GateConstraintList { get; set; }
        GateConstraint _SourceGateConstraint { get; set; }
        /// <summary>
        /// This is null when the two-argument constructor is used. In that case the staggered
        /// branch of the link overload copies to both the X axis and the Y axis.
        /// </summary>
        GatePointListRules _GatePointListRules { get; set; }


        public UpdateMultiQuadrantLinkRules(IList<GateConstraint> gateConstraintList, GateConstraint sourceGateConstraint)
        {
            _GateConstraintList = gateConstraintList;
            _SourceGateConstraint = sourceGateConstraint;
        }

        public UpdateMultiQuadrantLinkRules(IList<GateConstraint> gateConstraintList, GateConstraint sourceGateConstraint, GatePointListRules gatePointListRules)
        {
            _GateConstraintList = gateConstraintList;
            _SourceGateConstraint = sourceGateConstraint;
            _GatePointListRules = gatePointListRules;
        } 

        #region IGateConstraintVisitor Members

        public void Visit(VerticalGateConstraint verticalConstraint)
        {
            // ToArray is called again on each pass and each access, so the Gates sequence is
            // re-enumerated every time. The source is skipped by reference, not by Equals.
            foreach (GateConstraint tEntity in _GateConstraintList.Where(a => !ReferenceEquals(a, _SourceGateConstraint)))
            {
                for (int i = 0; i < _SourceGateConstraint.Gates.ToArray().Length; i++)
                {
                    Gate tSourceGate = _SourceGateConstraint.Gates.ToArray()[i];
                    Gate tEntityGate = tEntity.Gates.ToArray()[i];
                    // SetIfNot writes only when the target value differs. Coefficients and points
                    // are copied into the target gate's existing containers rather than replacing
                    // them.
                    SetIfNot(tSourceGate.Angle, () => tEntityGate.Angle, v => tEntityGate.Angle = v);
                    SetIfNot(tSourceGate.Coefficients, () => tEntityGate.Coefficients, v => v.CopyTo(tEntityGate.Coefficients));
                    SetIfNot(tSourceGate.Points, () => tEntityGate.Points, v => v.CopyTo(tEntityGate.Points));
                    // The clamp runs after all three copies, so it sees the final angle,
                    // coefficients and points of that gate.
                    tEntityGate.ClampToRange();
                }
            }
        }

        public void Visit(HingedGateConstraint hingedConstraint)
        {
            foreach (GateConstraint tEntity in _GateConstraintList.Where(a => !ReferenceEquals(a, _SourceGateConstraint)))
            {
                // Both constraints must be hinged. If either is not, an InvalidCastException is
                // thrown, and targets handled earlier in the loop keep their copied values. When
                // the list holds no other entry, nothing is checked.
                HingedGateConstraint tEntityHingedGateConstraint = tEntity as HingedGateConstraint;
                HingedGateConstraint tSourceHingedGateConstraint = _SourceGateConstraint as HingedGateConstraint;
                if (tSourceHingedGateConstraint == null || tEntityHingedGateConstraint == null)
                {
                    throw new InvalidCastException("Cann't cast a object to hinged gate for update mult quadrant link rules.");
                }
                // The hinged content is copied as a whole, not gate by gate, and then the target
                // is fitted to its own range.
                tSourceHingedGateConstraint.CopyContentPropertiesTo(tEntityHingedGateConstraint);
                tEntityHingedGateConstraint.FitForRange();
            }
        }

        public void Visit(StaggeredGateConstraint staggeredConstraint)
        {
            // The source is cast once, outside the loop. Every other entry must be staggered,
            // because its cast result is used without a check.
            StaggeredGateConstraint tSourceStaggeredGateConstaint = _SourceGateConstraint as StaggeredGateConstraint;
            foreach (GateConstraint tEntity in _GateConstraintList.Where(a => !ReferenceEquals(a, _SourceGateConstraint)))
            {
                for (int i = 0; i < _SourceGateConstraint.Gates.ToArray().Length; i++)
                {
                    Gate tSourceGate = _SourceGateConstraint.Gates.ToArray()[i];
                    Gate tEntityGate = tEntity.Gates.ToArray()[i];
                    SetIfNot(tSourceGate.Angle, () => tEntityGate.Angle, v => tEntityGate.Angle = v);
                    SetIfNot(tSourceGate.Coefficients, () => tEntityGate.Coefficients, v => v.CopyTo(tEntityGate.Coefficients));
                    SetIfNot(tSourceGate.Points, () => tEntityGate.Points, v => v.CopyTo(tEntityGate.Points));
                }

                // The lengths are copied after the gate loop, so FitForRange sees both the gates
                // and the lengths that were copied.
                StaggeredGateConstraint tStaggeredGateConstraint = tEntity as StaggeredGateConstraint;
                //Copy length
                tStaggeredGateConstraint.LowerLength = tSourceStaggeredGateConstaint.LowerLength;
                tStaggeredGateConstraint.LeftLength = tSourceStaggeredGateConstaint.LeftLength;
                tStaggeredGateConstraint.RightLength = tSourceStaggeredGateConstaint.RightLength;
                tStaggeredGateConstraint.UpperLength = tSourceStaggeredGateConstaint.UpperLength;
                tStaggeredGateConstraint.FitForRange();
            }
        }

        /// <summary>
        /// SetIfNot calls set only when get() is not Equal to value. get() must return non-null,
        /// because Equals is called on it. Whether two coefficient or point lists count as equal
        /// depends on their type's Equals.
        /// </summary>
        static void SetIfNot<T>(T value, Func<T> get, Action<T> set)
        {
            if (!get().Equals(value))
            {
                set(value);
            }
        }

        /// <summary>
        /// Visiting this link type makes no change.
        /// </summary>
        public void Visit(LinkedGateConstraint constraint)
        {
        }

        /// <summary>
        /// This is the same per-index copy as in the vertical overload, but nothing is clamped or
        /// fitted afterwards.
        /// </summary>
        public void Visit(QuadrantGateConstraint quadrantConstraint)
        {
            foreach (GateConstraint tEntity in _GateConstraintList.Where(a => !ReferenceEquals(a, _SourceGateConstraint)))
            {
                for (int i = 0; i < _SourceGateConstraint.Gates.ToArray().Length; i++)
                {
                    Gate tSourceGate = _SourceGateConstraint.Gates.ToArray()[i];
                    Gate tEntityGate = tEntity.Gates.ToArray()[i];
                    SetIfNot(tSourceGate.Angle, () => tEntityGate.Angle, v => tEntityGate.Angle = v);
                    SetIfNot(tSourceGate.Coefficients, () => tEntityGate.Coefficients, v => v.CopyTo(tEntityGate.Coefficients));
                    SetIfNot(tSourceGate.Points, () => tEntityGate.Points, v => v.CopyTo(tEntityGate.Points));
                }
            }
        }
        /// <summary>
        /// Visiting this link type makes no change.
        /// </summary>
        public void Visit(LinkMultiQuadrantGatesConstraint constraint)
        {
        }

        public void Visit(LinkVerticalAndStaggeredGatesConstraint linkConstraint)
        {

            // The source must be a key in the link's hash; otherwise this link does not involve it
            // and nothing changes.
            if (!linkConstraint.VerticalAndQuadrantLinkHash.Keys.Contains(_SourceGateConstraint))
            {
                return;
            }

            // From a vertical source, the linked verticals receive its points and the linked
            // staggered gates receive its split position. From a staggered source, the information
            // flows the other way.
            IList<GateConstraint> tLinkedVerticalConstraint = linkConstraint.GetLinkedVerticalConstraint(_SourceGateConstraint);
            IList<GateConstraint> tLinkedStaggeredConstraint = linkConstraint.GetLinkedQuadrantConstraint(_SourceGateConstraint);
            if (_SourceGateConstraint is VerticalGateConstraint)
            {
                foreach (GateConstraint tEntity in tLinkedVerticalConstraint.Where(a => !ReferenceEquals(a, _SourceGateConstraint)))
                {
                    for (int i = 0; i < _SourceGateConstraint.Gates.ToArray().Length; i++)
                    {
                        Gate tSourceGate = _SourceGateConstraint.Gates.ToArray()[i];
                        Gate tEntityGate = tEntity.Gates.ToArray()[i];
                        // Only points are copied between linked verticals; angle and coefficients
                        // are left as they are.
                        SetIfNot(tSourceGate.Points, () => tEntityGate.Points, v => v.CopyTo(tEntityGate.Points));
                    } 
                }
                VerticalGateConstraint tVerticalGateConstraint = _SourceGateConstraint as VerticalGateConstraint;
                foreach (GateConstraint tEntity in tLinkedStaggeredConstraint)
                {
                    StaggeredGateConstraint tStaggeredConstraint = tEntity as StaggeredGateConstraint;
                    // The first gate of each staggered constraint is taken as its polygon. A match
                    // on the polygon's X axis wins. A match on the Y axis is used only when X does
                    // not match. If neither axis matches, the staggered gate is left unchanged.
                    PolygonalGate tPolygonalGate = tEntity.Gates.ToArray()[0] as PolygonalGate;
                    LinearGate tLinearGate = tVerticalGateConstraint.Left;
                    Measurement tSourceMeasurementX = tLinearGate.XMeasurement;
                    Measurement tEntityMeasurementX = tPolygonalGate.XMeasurement;
                    Measurement tEntityMeasurementY = tPolygonalGate.YMeasurement;
                    if (tSourceMeasurementX.NameTypeEquals(tEntityMeasurementX)
                        &&LinearAndPolygonGateScaleEqual(tLinearGate.XScale,tPolygonalGate.XScale))
                    {
                        //Copy vertical gate X value to lasso X value of staggered gate
                        CopyVerticalPointToStaggeredX(tVerticalGateConstraint, tStaggeredConstraint);
                    }
                    else if (tSourceMeasurementX.NameTypeEquals(tEntityMeasurementY)&&
                        LinearAndPolygonGateScaleEqual(tLinearGate.XScale,tPolygonalGate.YScale))
                    {
                        //copy vertical gate X value to lasso Y value of staggered gate
                        CopyVerticalPointToStaggeredY(tVerticalGateConstraint, tStaggeredConstraint);
                    }
                }
            }
            else if (_SourceGateConstraint is StaggeredGateConstraint)
            {
                StaggeredGateConstraint tSourceStaggeredGateConstaint = _SourceGateConstraint as StaggeredGateConstraint;
                foreach (GateConstraint tEntity in tLinkedStaggeredConstraint.Where(a => !ReferenceEquals(a, _SourceGateConstraint)))
                {
                    for (int i = 0; i < _SourceGateConstraint.Gates.ToArray().Length; i++)
                    {
                        Gate tSourceGate = _SourceGateConstraint.Gates.ToArray()[i];
                        Gate tEntityGate = tEntity.Gates.ToArray()[i];
                        SetIfNot(tSourceGate.Points, () => tEntityGate.Points, v => v.CopyTo(tEntityGate.Points));
                    }

                    StaggeredGateConstraint tEntityStaggeredGateConstraint = tEntity as StaggeredGateConstraint;
                    //Copy length
                    tEntityStaggeredGateConstraint.LowerLength = tSourceStaggeredGateConstaint.LowerLength;
                    tEntityStaggeredGateConstraint.LeftLength = tSourceStaggeredGateConstaint.LeftLength;
                    tEntityStaggeredGateConstraint.RightLength = tSourceStaggeredGateConstaint.RightLength;
                    tEntityStaggeredGateConstraint.UpperLength = tSourceStaggeredGateConstaint.UpperLength;
                }

                //This bool is for specifying how to copy left and right vertical gate value to staggered lasso X value.
                bool? tLeftAndRightFlag = null;
                // The flag is null when no rules were given. It is false when the edited point
                // list belongs to the lower-left or upper-right part, and true for any other
                // owner. False allows only the X-axis copy below, true only the Y-axis copy, and
                // null allows both. For example, editing the lower-left part gives false; a
                // divider on the polygon's X axis then moves to UpperFlexPosition, while a divider
                // on its Y axis stays put.
                if (_GatePointListRules == null)
                {
                    tLeftAndRightFlag = null;
                }
                else if (_GatePointListRules.Owner == tSourceStaggeredGateConstaint.LowerLeft || _GatePointListRules.Owner == tSourceStaggeredGateConstaint.UpperRight)
                {
                    tLeftAndRightFlag = false;
                }
                else
                {
                    tLeftAndRightFlag = true;
                }
                    
                PolygonalGate tSourcePolygonalGate = tSourceStaggeredGateConstaint.Gates.ToArray()[0] as PolygonalGate;
                foreach (GateConstraint tEntity in  tLinkedVerticalConstraint)
                {
                    VerticalGateConstraint tVerticalGateConstraint = tEntity as VerticalGateConstraint;
                    LinearGate tLinearGate = tVerticalGateConstraint.Left;
                    Measurement tSourceMeasurementX = tLinearGate.XMeasurement;
                    Measurement tEntityMeasurementX = tSourcePolygonalGate.XMeasurement;
                    Measurement tEntityMeasurementY = tSourcePolygonalGate.YMeasurement;

                    if (tSourceMeasurementX.NameTypeEquals(tEntityMeasurementX)
                        && LinearAndPolygonGateScaleEqual(tLinearGate.XScale, tSourcePolygonalGate.XScale))
                    {
                        // The condition reduces to the flag not being true.
                        if(!tLeftAndRightFlag.GetValueOrDefault() && tLeftAndRightFlag.HasValue||!tLeftAndRightFlag.HasValue)
                        {
                            //Copy X value left and right vertical gate to lasso X value of staggered gate
                            GatePointList tLinearGatePointList = new GatePointList(null);
                            // Both halves of the divider are rebuilt at its current Y. Left spans
                            // from XMin to UpperFlexPosition, and Right spans from that position
                            // to XMax. For example, with XMin 0, XMax 1000 and the position at
                            // 400, Left becomes 0–400 and Right becomes 400–1000.
                            tLinearGatePointList.Add(new PointM(tVerticalGateConstraint.XMin, tVerticalGateConstraint.Y));
                            tLinearGatePointList.Add(new PointM(tSourceStaggeredGateConstaint.UpperFlexPosition, tVerticalGateConstraint.Y));
                            tLinearGatePointList.CopyTo(tLinearGate.Points);

                            LinearGate tRightLinearGate = tVerticalGateConstraint.Right;
                            // The temporary list is reused, so it is cleared first to keep Left's
                            // points out of Right's points.
                            tLinearGatePointList.Clear();
                            tLinearGatePointList.Add(new PointM(tSourceStaggeredGateConstaint.UpperFlexPosition, tVerticalGateConstraint.Y));
                            tLinearGatePointList.Add(new PointM(tVerticalGateConstraint.XMax, tVerticalGateConstraint.Y));
                            tLinearGatePointList.CopyTo(tRightLinearGate.Points);

                        }
                    }
                    else if (tSourceMeasurementX.NameTypeEquals(tEntityMeasurementY) && 
                        LinearAndPolygonGateScaleEqual(tLinearGate.XScale,tSourcePolygonalGate.YScale))
                    {
                        // The condition reduces to the flag not being false.
                        if (tLeftAndRightFlag.GetValueOrDefault() && tLeftAndRightFlag.HasValue || !tLeftAndRightFlag.HasValue)
                        {
                            //Copy X value of left and right vertical gate to lasso Y value of staggered gate
                            GatePointList tLinearGatePointList = new GatePointList(null);
                            tLinearGatePointList.Add(new PointM(tVerticalGateConstraint.XMin, tVerticalGateConstraint.Y));
                            // This is the same rebuild as the X-axis case, but the split is at
                            // LeftFlexPosition.
                            tLinearGatePointList.Add(new PointM(tSourceStaggeredGateConstaint.LeftFlexPosition, tVerticalGateConstraint.Y));
                            tLinearGatePointList.CopyTo(tLinearGate.Points);

                            LinearGate tRightLinearGate = tVerticalGateConstraint.Right;
                            tLinearGatePointList.Clear();
                            tLinearGatePointList.Add(new PointM(tSourceStaggeredGateConstaint.LeftFlexPosition, tVerticalGateConstraint.Y));
                            tLinearGatePointList.Add(new PointM(tVerticalGateConstraint.XMax, tVerticalGateConstraint.Y));
                            tLinearGatePointList.CopyTo(tRightLinearGate.Points);
                            
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Equal scales match. Any two non-linear scales also match, even when they differ. Only a
        /// linear scale paired with a non-linear one fails. For example, Linear with Linear gives
        /// true, Linear with any other scale gives false, and two different non-linear scales give
        /// true.
        /// </summary>
        static bool LinearAndPolygonGateScaleEqual(Scale lgScale,Scale pgScale)
        {
            if (lgScale.Equals(pgScale))
            {
                return true;
            }
            else if (lgScale != Scale.Linear && pgScale != Scale.Linear)
            {
                return true;
            }
            return false;
        }

        static void CopyVerticalPointToStaggeredY(VerticalGateConstraint verticalGateConstraint, StaggeredGateConstraint staggeredGateConstraint)
        {
            Flex tLeftFlex = staggeredGateConstraint.Left;
            Flex tRightFlex = staggeredGateConstraint.Right;

            Flex tLowerFlex = staggeredGateConstraint.Lower;
            Flex tUpperFlex = staggeredGateConstraint.Upper;
            
            // The divider's X becomes the Position of the left and right flexes and the Y of the
            // lower and upper spring lassos; each lasso keeps its own X. ConstructPart then
            // rebuilds the gate from all four flexes.
            tLeftFlex.Position = verticalGateConstraint.X;
            tRightFlex.Position = verticalGateConstraint.X;
            tLowerFlex.SpringLasso = new PointM(tLowerFlex.SpringLasso.X, verticalGateConstraint.X);
            tUpperFlex.SpringLasso = new PointM(tUpperFlex.SpringLasso.X, verticalGateConstraint.X);
            staggeredGateConstraint.ConstructPart(tLeftFlex, tRightFlex, tLowerFlex, tUpperFlex);
        }

        static void CopyVerticalPointToStaggeredX(VerticalGateConstraint verticalGateConstraint, StaggeredGateConstraint staggeredGateConstraint)
        {
            Flex tLeftFlex = staggeredGateConstraint.Left;
            Flex tRightFlex = staggeredGateConstraint.Right;

            Flex tLowerFlex = staggeredGateConstraint.Lower;
            Flex tUpperFlex = staggeredGateConstraint.Upper;

            // This mirrors CopyVerticalPointToStaggeredY. The upper and lower flexes take the
            // divider's X as their Position, and the left and right spring lassos take it as their
            // X while keeping their own Y.
            tUpperFlex.Position = verticalGateConstraint.X;
            tLowerFlex.Position = verticalGateConstraint.X;
            tLeftFlex.SpringLasso = new PointM(verticalGateConstraint.X, tLeftFlex.SpringLasso.Y);
            tRightFlex.SpringLasso = new PointM(verticalGateConstraint.X, tRightFlex.SpringLasso.Y);
            staggeredGateConstraint.ConstructPart(tLeftFlex, tRightFlex, tLowerFlex, tUpperFlex);
        }
        #endregion
    }
}
