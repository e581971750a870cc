namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using System;
    using System.Diagnostics.Contracts;
    using System.Linq;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;

    /// <summary>
    /// Visitor that simultaneously modifies a <see cref="Gate"/>'s measurement and transform to match a new pair of
    /// <see cref="AxisSettings"/> values. The gate is translated to the new measurement/transform pair while
    /// maintaining its "world" position.
    /// </summary>
    internal class ModifyAxisParameterGatesVisitor : IGateVisitor
    {
        /// <summary>
        /// Message used when the visitor cannot handle a gating geometry.
        /// </summary>
        private const string Radar_Gate_Message = "This visitor should not be used with radar plots. It is only used "
            + "by an action that manipulates transforms on histogram/bivariate plots and does not specify the "
            + "necessary transform information.";

        /// <summary>
        /// The new axis.
        /// </summary>
        private readonly AxisSettings NewAxis;

        /// <summary>
        /// The affected axis.
        /// </summary>
        private readonly BivariateAxis AffectedAxis;

        /// <summary>
        /// The translate visitor.
        /// </summary>
        private readonly TranslateGateByNewAxisVisitor TranslateByNewAxisVisitor;

        /// <summary>
        /// The change visitor.
        /// </summary>
        private readonly ChangeGateLinkByNewAxisVisitor ChangeLinkByNewAxisVisitor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModifyAxisParameterGatesVisitor"/> class.
        /// </summary>
        /// <param name="affectedAxis">
        /// The axis on which the measurement/transform are changing.
        /// </param>
        /// <param name="newAxis">
        /// The new axis.
        /// </param>
        public ModifyAxisParameterGatesVisitor(BivariateAxis affectedAxis, AxisSettings newAxis)
        {
            if (newAxis == null)
            {
                throw new ArgumentNullException("newAxis");
            }

            this.NewAxis = newAxis;
            this.AffectedAxis = affectedAxis;

            this.TranslateByNewAxisVisitor = new TranslateGateByNewAxisVisitor(affectedAxis, newAxis);
            this.ChangeLinkByNewAxisVisitor = new ChangeGateLinkByNewAxisVisitor(affectedAxis, newAxis);
        }

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/>, as a <see cref="BooleanGate"/> cannot have a
        /// <see cref="Measurement"/> or <see cref="SELRODEX.Kaluza.Core.Scale"/>.
        /// </summary>
        /// <param name="gate">
        /// The visited <see cref="BooleanGate"/>.
        /// </param>
        public void Visit(BooleanGate gate)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Changes the <see cref="Measurement"/> and <see cref="SELRODEX.Kaluza.Core.Scale"/> of the visited
        /// <see cref="EllipticalGate"/> and adjusts its vertices.
        /// </summary>
        /// <param name="gate">
        /// The visited <see cref="EllipticalGate"/>.
        /// </param>
        public void Visit(EllipticalGate gate)
        {
            // Links are checked first, while the gate still holds its old scale, because the link
            // visitor compares the gate's current scale with the new one to decide which links
            // break.
            gate.Accept(ChangeLinkByNewAxisVisitor);
            // Translation must run before the measurement and scale are replaced below, since it
            // reads the old measurement and scale from the gate axes to map each world value
            // through logical space.
            gate.Accept(TranslateByNewAxisVisitor);
            // The gate supplies the measurement that corresponds to the new axis measurement; that
            // result, not the axis measurement itself, is stored on the gate.
            var newMeasurement = gate.GetCorrespondingMeasurement(this.NewAxis.Measurement);
            if(this.AffectedAxis == BivariateAxis.X)
            {
                gate.XMeasurement = newMeasurement;
                gate.XScale = this.NewAxis.Scale;
            }
            else
            {
                gate.YMeasurement = newMeasurement;
                gate.YScale = this.NewAxis.Scale;
            }
        }

        /// <summary>
        /// Changes the <see cref="Measurement"/> and <see cref="SELRODEX.Kaluza.Core.Scale"/> of the visited
        /// <see cref="LinearGate"/> and adjusts its vertices.
        /// </summary>
        /// <param name="gate">
        /// The visited <see cref="LinearGate"/>.
        /// </param>
        public void Visit(LinearGate gate)
        {
            gate.Accept(ChangeLinkByNewAxisVisitor);
            gate.Accept(TranslateByNewAxisVisitor);
            // A linear gate has only an X dimension, so the affected axis is ignored and X is
            // always the one that changes.
            gate.XMeasurement = gate.GetCorrespondingMeasurement(this.NewAxis.Measurement);
            gate.XScale = this.NewAxis.Scale;
        }

        /// <summary>
        /// Changes the <see cref="Measurement"/> and <see cref="SELRODEX.Kaluza.Core.Scale"/> of the visited
        /// <see cref="PolygonalGate"/> and adjusts its vertices.
        /// </summary>
        /// <param name="gate">
        /// The visited <see cref="PolygonalGate"/>.
        /// </param>
        public void Visit(PolygonalGate gate)
        {
            gate.Accept(ChangeLinkByNewAxisVisitor);
            gate.Accept(TranslateByNewAxisVisitor);
            var newMeasurement = gate.GetCorrespondingMeasurement(this.NewAxis.Measurement);
            if(this.AffectedAxis == BivariateAxis.X)
            {
                gate.XMeasurement = newMeasurement;
                gate.XScale = this.NewAxis.Scale;
            }
            else
            {
                gate.YMeasurement = newMeasurement;
                gate.YScale = this.NewAxis.Scale;
            }
        }

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/>, because radar gates are not supported.
        /// </summary>
        /// <param name="gate">
        /// The visited <see cref="RadarEllipticalGate"/>.
        /// </param>
        public void Visit(RadarEllipticalGate gate)
        {
            throw new InvalidOperationException("Radar gates are not supported for this operation.");
        }

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/>, because radar gates are not supported.
        /// </summary>
        /// <param name="gate">
        /// The visited <see cref="RadarPolygonalGate"/>.
        /// </param>
        public void Visit(RadarPolygonalGate gate)
        {
            throw new InvalidOperationException("Radar gates are not supported for this operation.");
        }

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/>, because radar gates are not supported.
        /// </summary>
        /// <param name="gate">
        /// The visited <see cref="RadarRectangularGate"/>.
        /// </param>
        public void Visit(RadarRectangularGate gate)
        {
            throw new InvalidOperationException("Radar gates are not supported for this operation.");
        }

        /// <summary>
        /// Changes the <see cref="Measurement"/> and <see cref="SELRODEX.Kaluza.Core.Scale"/> of the visited
        /// <see cref="RectangularGate"/> and adjusts its vertices.
        /// </summary>
        /// <param name="gate">
        /// The visited <see cref="RectangularGate"/>.
        /// </param>
        public void Visit(RectangularGate gate)
        {
            gate.Accept(ChangeLinkByNewAxisVisitor);
            gate.Accept(TranslateByNewAxisVisitor);
            var newMeasurement = gate.GetCorrespondingMeasurement(this.NewAxis.Measurement);
            if(this.AffectedAxis == BivariateAxis.X)
            {
                gate.XMeasurement = newMeasurement;
                gate.XScale = this.NewAxis.Scale;
            }
            else
            {
                gate.YMeasurement = newMeasurement;
                gate.YScale = this.NewAxis.Scale;
            }
        }

        /// <summary>
        /// A visitor that translates a gates's verticals by mapping their locations from the "old position" to the
        /// "new position", and does not change the <see cref="Measurement"/> or the <see cref="SELRODEX.Kaluza.Core.Scale"/>
        /// of the visited gates' axes.
        /// </summary>
        /// <remarks>
        /// This visitor translates a set of vertices with an old measurement and scale as if they were to be moved
        /// along that axis towards the new values. This is used to make a set of gates behave as if the plot axis
        /// simultaneously changed the measurement/transform and scaling mapping the set of gates' vertices to different
        /// positions on the plot area. This visitor does not consider the case in which a gate geometry is modified
        /// and the gate axes unchanged, because the gate geometry changes are modeled after the scaling used in
        /// the plots.
        /// </remarks>
        private class TranslateGateByNewAxisVisitor : IGateVisitor, IGateConstraintVisitor
        {
            /// <summary>
            /// The affected axis.
            /// </summary>
            private readonly BivariateAxis _affectedAxis;

            /// <summary>
            /// The axis setting.
            /// </summary>
            private readonly AxisSettings _newAxis;

            /// <summary>
            /// Initializes a new instance of the <see cref="TranslateGateByNewAxisVisitor"/> class.
            /// </summary>
            /// <param name="affectedAxis">
            /// The affected axis.
            /// </param>
            /// <param name="newAxis">
            /// The new axis.
            /// </param>
            public TranslateGateByNewAxisVisitor(BivariateAxis affectedAxis, AxisSettings newAxis)
            {
                this._newAxis = newAxis;
                this._affectedAxis = affectedAxis;
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because there is no transform to modify on a boolean
            /// gate.
            /// </summary>
            /// <param name="gate">
            /// The visited <see cref="BooleanGate"/>.
            /// </param>
            public void Visit(BooleanGate gate)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Maps a gate's center from the world coordinate system using the old transform (together with the old 
            /// measurement value a value has) to a value in the new scaled world coordinate system using the new 
            /// transform (together with the new measurement value a value has).
            /// </summary>
            /// <param name="value">
            /// A value to be mapped.
            /// </param>
            /// <param name="axis">
            /// The gate axis with the old measurement.
            /// </param>
            /// <returns>
            /// The value of the current point mapped to the world coordinate system where it was drawn using
            /// <see cref="PlotPoints"/>.
            /// </returns>
            private double World2Logical2World(double value, GateAxis axis)
            {
                // World values are mapped through logical space: the old measurement and scale
                // turn the value into a logical position, and the new measurement and scale turn
                // it back into a world value, so the gate keeps its place on the plot.
                Contract.Requires(axis != null);

                var logical = Measurement.WorldToLogical(axis.Measurement, axis.Scale, value);
                var world = Measurement.LogicalToWorld(this._newAxis.Measurement, this._newAxis.Scale, logical);
                return world;
            }

            /// <summary>
            /// Translates the center of the visited <see cref="EllipticalGate"/> if the affected axis has a measurement
            /// that is not equal to the measurement of the new axis setting. The translation is performed using the
            /// "World2Logical2World" strategy.
            /// </summary>
            /// <param name="gate">
            /// The visited <see cref="EllipticalGate"/>.
            /// </param>
            public void Visit(EllipticalGate gate)
            {
                var oldMeasurement = this._affectedAxis == BivariateAxis.X ? gate.XMeasurement : gate.YMeasurement;
                // Measurements are compared by reference, so an equal but distinct measurement
                // instance still causes a translation.
                if (object.ReferenceEquals(oldMeasurement, this._newAxis.Measurement))
                {
                    return;
                }

                if (this._affectedAxis == BivariateAxis.X)
                {
                    // Axes[0] is the X axis and Axes[1] the Y axis, and they must still hold the
                    // old measurement and scale at this point.
                    gate.X = this.World2Logical2World(gate.X, gate.Axes[0]);
                }
                else
                {
                    gate.Y = this.World2Logical2World(gate.Y, gate.Axes[1]);
                }
            }

            /// <summary>
            /// If the <see cref="LinearGate"/> only has a <see cref="VerticalGateConstraint"/> translates the vertices
            /// using the "World2Logical2World" strategy.
            /// </summary>
            /// <remarks>
            /// A visited <see cref="LinearGate"/> is only translated if nothing is done before to prevent an infinite 
            /// translation loop. The translation is performed using the "World2Logical2World" strategy.
            ///</remarks>
            /// <param name="gate">
            /// The visited <see cref="LinearGate"/>.
            /// </param>
            public void Visit(LinearGate gate)
            {
                // Unlike the other gate types, this check always looks at X, whatever the affected
                // axis is.
                if(object.ReferenceEquals(gate.XMeasurement, _newAxis.Measurement))
                {
                    return;
                }

                if (gate.VerticalConstraint != null)
                {
                    // Only the gate stored as Left moves the shared vertical constraint, so a pair
                    // of linked gates is moved once and not once per gate.
                    if (object.ReferenceEquals(gate.VerticalConstraint.Left, gate))
                    {
                        Visit(gate.VerticalConstraint);
                    }
                }
                else
                {
                    gate.X0 = this.World2Logical2World(gate.X0, gate.Axes[0]);
                    gate.X1 = this.World2Logical2World(gate.X1, gate.Axes[0]);
                }
            }

            /// <summary>
            /// Translates the points of the visited <see cref="PolygonalGate"/> if the affected axis has a measurement
            /// that is not equal to the measurement of the new axis setting. The translation is performed using the
            /// "World2Logical2World" strategy.
            /// </summary>
            /// <remarks>
            /// If the a visited <see cref="PolygonalGate"/> has a constraint, there are only two possible to 
            /// constraints: <see cref="HingedGateConstraint"/> and <see cref="StaggeredGateConstraint"/>. In either 
            /// cases, only one constraint is paired to one <see cref="PolygonalGate"/>. Constraints check whether or 
            /// not their internal geometries match, which means that if the lower-left gate of any of those
            /// constraints is translated, the remaining ones that compose a quadrant will be translated as well.
            /// </remarks>
            /// <param name="gate">
            /// The visited <see cref="PolygonalGate"/>.
            /// </param>
            public void Visit(PolygonalGate gate)
            {
                if (gate.HingedGateConstraint != null)
                {
                    // Only the lower-left gate drives its constraint; the constraint keeps the
                    // other gates in the quadrant in step, so visiting them as well would move the
                    // quadrant more than once.
                    if(object.ReferenceEquals(gate, gate.HingedGateConstraint.LowerLeft))
                    {
                        Visit(gate.HingedGateConstraint);
                    }
                }
                else if(gate.StaggeredGateConstraint != null)
                {
                    if(object.ReferenceEquals(gate, gate.StaggeredGateConstraint.LowerLeft))
                    {
                        Visit(gate.StaggeredGateConstraint);
                    }
                }
                else
                {
                    Measurement oldMeasurement = this._affectedAxis == BivariateAxis.X ? gate.XMeasurement : gate.YMeasurement;
                    if (object.ReferenceEquals(oldMeasurement, this._newAxis.Measurement))
                    {
                        return;
                    }

                    if (this._affectedAxis == BivariateAxis.X)
                    {
                        for (int p = 0; p < gate.Points.Count; p++)
                        {
                            PointM point = gate.Points[p];
                            // PointM is rebuilt instead of changed in place, and only the
                            // coordinate on the affected axis is mapped.
                            gate.Points[p] = new PointM(this.World2Logical2World(point.X, gate.Axes[0]), point.Y);
                        }
                    }
                    else
                    {
                        for (int p = 0; p < gate.Points.Count; p++)
                        {
                            PointM point = gate.Points[p];
                            gate.Points[p] = new PointM(point.X, this.World2Logical2World(point.Y, gate.Axes[1]));
                        }
                    }
                }
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because radar gates are not supported.
            /// </summary>
            /// <param name="gate">
            /// The visited <see cref="RadarEllipticalGate"/>.
            /// </param>
            public void Visit(RadarEllipticalGate gate)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because radar gates are not supported.
            /// </summary>
            /// <param name="gate">
            /// The visited <see cref="RadarPolygonalGate"/>.
            /// </param>
            public void Visit(RadarPolygonalGate gate)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because radar gates are not supported.
            /// </summary>
            /// <param name="gate">
            /// The visited <see cref="RadarRectangularGate"/>.
            /// </param>
            public void Visit(RadarRectangularGate gate)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Translates the points of the visited <see cref="RectangularGate"/> if the affected axis has a 
            /// measurement that is not equal to the measurement of the new axis setting. The translation is performed 
            /// using the "World2Logical2World" strategy.
            /// </summary>
            /// <param name="gate">
            /// The visited <see cref="RectangularGate"/>.
            /// </param>
            public void Visit(RectangularGate gate)
            {
                Measurement oldMeasurement = this._affectedAxis == BivariateAxis.X ? gate.XMeasurement : gate.YMeasurement;
                if (object.ReferenceEquals(oldMeasurement, this._newAxis.Measurement))
                {
                    return;
                }

                if (this._affectedAxis == BivariateAxis.X)
                {
                    gate.X0 = this.World2Logical2World(gate.X0, gate.Axes[0]);
                    gate.X1 = this.World2Logical2World(gate.X1, gate.Axes[0]);
                }
                else
                {
                    gate.Y0 = this.World2Logical2World(gate.Y0, gate.Axes[1]);
                    gate.Y1 = this.World2Logical2World(gate.Y1, gate.Axes[1]);
                }
            }

            /// <summary>
            /// Sets the axis of a visited <see cref="HingedGateConstraint"/> if its affected axis has a measurement
            /// that is not equal to the measurement of the new axis setting.
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(HingedGateConstraint constraint)
            {
                Measurement oldMeasurement = this._affectedAxis == BivariateAxis.X ? constraint.LowerLeft.XMeasurement : constraint.LowerLeft.YMeasurement;
                // The measurement is read from the lower-left gate because that gate stands for
                // the whole hinged set.
                if (!object.ReferenceEquals(oldMeasurement, this._newAxis.Measurement))
                {
                    if (this._affectedAxis == BivariateAxis.X)
                    {
                        constraint.SettingAxesX(this._newAxis.Measurement, this._newAxis.Scale);
                    }
                    else
                    {
                        constraint.SettingAxesY(this._newAxis.Measurement, this._newAxis.Scale);
                    }
                }
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because the visitor is never expected to be used on a
            /// <see cref="LinkedGateConstraint"/>.
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(LinkedGateConstraint constraint)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because the visitor is never expected to be used on a
            /// <see cref="QuadrantGateConstraint"/>.
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(QuadrantGateConstraint constraint)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Sets the axis of a visited <see cref="StaggeredGateConstraint"/> if its affected axis has a measurement
            /// that is not equal to the measurement of the new axis setting.
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(StaggeredGateConstraint constraint)
            {
                Measurement oldMeasurement = this._affectedAxis == BivariateAxis.X ? constraint.LowerLeft.XMeasurement : constraint.LowerLeft.YMeasurement;
                if (!object.ReferenceEquals(oldMeasurement, this._newAxis.Measurement))
                {
                    if (this._affectedAxis == BivariateAxis.X)
                    {
                        constraint.SettingAxesX(this._newAxis.Measurement, this._newAxis.Scale);
                    }
                    else
                    {
                        constraint.SettingAxesY(this._newAxis.Measurement, this._newAxis.Scale);
                    }
                }
            }

            /// <summary>
            /// Sets the axis of a visited <see cref="VerticalGateConstraint"/>.
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(VerticalGateConstraint constraint)
            {
                // No measurement check is made here; the caller has already returned early when
                // the measurement did not change.
                constraint.SettingAxesX(this._newAxis.Measurement, this._newAxis.Scale);
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because the visitor is never expected to be used on a
            /// <see cref="LinkMultiQuadrantGatesConstraint"/>.
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(LinkMultiQuadrantGatesConstraint constraint)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because the visitor is never expected to be used on a
            /// <see cref="LinkVerticalAndStaggeredGatesConstraint"/>
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(LinkVerticalAndStaggeredGatesConstraint constraint)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// A visitor that modifies the axis for all <see cref="Gate"/> visited and changes the <see cref="GateGeometry"/> 
        /// according to rules defined earlier in the action.
        /// </summary>
        private class ChangeGateLinkByNewAxisVisitor : IGateVisitor, IGateConstraintVisitor
        {
            /// <summary>
            /// The affected axis.
            /// </summary>
            private readonly BivariateAxis _affectedAxis;
            
            /// <summary>
            /// The axis setting.
            /// </summary>
            private readonly AxisSettings _newAxis;

            /// <summary>
            /// Initializes a new instance of the <see cref="ChangeGateLinkByNewAxisVisitor"/> class.
            /// </summary>
            /// <param name="affectedAxis">
            /// The affected axis.
            /// </param>
            /// <param name="newAxis">
            /// The new axis.
            /// </param>
            public ChangeGateLinkByNewAxisVisitor(BivariateAxis affectedAxis, AxisSettings newAxis)
            {
                this._newAxis = newAxis;
                this._affectedAxis = affectedAxis;
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because there is no transform to modify on a boolean
            /// gate.
            /// </summary>
            /// <param name="gate">
            /// The visited <see cref="BooleanGate"/>.
            /// </param>
            public void Visit(BooleanGate gate)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Changes the <see cref="EllipticalGate"/> geometry to simple gating if its affected axis has a 
            /// <see cref="SELRODEX.Kaluza.Core.Scale"/> that is not equal to the <see cref="SELRODEX.Kaluza.Core.Scale"/> of the 
            /// new axis setting.
            /// </summary>
            /// <param name="gate">
            /// The visited <see cref="EllipticalGate"/>.
            /// </param>
            public void Visit(EllipticalGate gate)
            {
                // A change of scale on the affected axis is what makes an existing link invalid; a
                // change of measurement alone keeps every link.
                var exceedGeometryLimit = false;
                if (this._affectedAxis == BivariateAxis.X)
                {
                    if (gate.XScale != this._newAxis.Scale)
                    {
                        exceedGeometryLimit = true;
                    }
                }
                else if (this._affectedAxis == BivariateAxis.Y)
                {
                    if (gate.YScale != this._newAxis.Scale)
                    {
                        exceedGeometryLimit = true;
                    }
                }

                if (exceedGeometryLimit)
                {
                    RemoveLink(gate, true);
                }
            }

            /// <summary>
            /// Changes a <see cref="LinearGate"/> geometry to simple gating if the affected axis has a 
            /// <see cref="SELRODEX.Kaluza.Core.Scale"/> that is not equal to the <see cref="SELRODEX.Kaluza.Core.Scale"/> of the 
            /// new axis setting and the gate is implicitly linked with other gates due to a quadrant gating 
            /// constraint. The geometry is changed on the condition that, after modifying the axis state, the gates 
            /// can be linked again. Verifies the <see cref="LinearGate"/> resulting from the axis modification and 
            /// destroys any <see cref="LinkVerticalAndStaggeredGatesConstraint"/> or 
            /// <see cref="LinkMultiQuadrantGatesConstraint"/> found whose members can no longer be linked.
            /// </summary>
            /// <remarks>
            /// A visited <see cref="LinearGate"/> can either have a <see cref="VerticalGateConstraint"/> or a
            /// <see cref="QuadrantGateConstraint"/>.
            /// </remarks>
            /// <param name="gate">
            /// The visited <see cref="LinearGate"/>.
            /// </param>
            public void Visit(LinearGate gate)
            {
                // Only the X axis is considered, since a linear gate has no Y scale to compare.
                if (this._affectedAxis == BivariateAxis.X && gate.XScale != this._newAxis.Scale)
                {
                    var isSimpleGate = gate.VerticalConstraint == null;
                    if (isSimpleGate)
                    {
                        RemoveLink(gate, true);
                    }
                    else
                    {
                        // The new scale is set for a short time so that the link checks below see
                        // the gate as it will be after the change, and the old scale is put back
                        // afterwards for the translation step that follows.
                        var sourceXScaleHolder = gate.XScale;
                        gate.XScale = this._newAxis.Scale;
                        // This is the quadrant or vertical constraint of the gate itself, the key
                        // by which its link entries are found.
                        GateConstraint nonLinkedConstraint = gate.FindNonLinkGateConstraint();

                        // The loop walks backwards over a fresh array on each pass because Unlink
                        // can remove constraints from the gate while the loop is still running.
                        for (int i = gate.Constraints.Count() - 1; i >= 0; i--)
                        {
                            var gateConstraint = gate.Constraints.ToArray()[i];
                            if (gateConstraint is LinkVerticalAndStaggeredGatesConstraint)
                            {
                                // Remove broken doubly-linked staggered/vertical link.
                                var gatesVerticalAndQuadrantLink = gateConstraint as LinkVerticalAndStaggeredGatesConstraint;
                                // The indexer expects an entry for nonLinkedConstraint, and the
                                // inner loop also walks backwards because Unlink shortens this
                                // list.
                                var linkList = gatesVerticalAndQuadrantLink.VerticalAndQuadrantLinkHash[nonLinkedConstraint];
                                for (var j = linkList.Count - 1; j >= 0; j--)
                                {
                                    var linkedConstraint = linkList[j];
                                    var canLink = GateConstraint.CanLinkInGateConstraints(nonLinkedConstraint, linkedConstraint);
                                    if (!canLink)
                                    {
                                        gatesVerticalAndQuadrantLink.Unlink(nonLinkedConstraint, linkedConstraint);
                                    }
                                }

                                // A gate belongs to at most one link constraint of this kind, so
                                // the loop stops after handling the first one found.
                                break;
                            }
                            
                            if (gateConstraint is LinkMultiQuadrantGatesConstraint)
                            {
                                // Remove broken multiple-gate quadrant link.
                                var gatesQuadrantLink = gateConstraint as LinkMultiQuadrantGatesConstraint;
                                for (var k = gatesQuadrantLink.LinkGateConstraintList.Count - 1; k >= 0; k--)
                                {
                                    GateConstraint linkedConstraint = gatesQuadrantLink.LinkGateConstraintList[k];
                                    // A constraint is never checked against itself.
                                    if (!object.ReferenceEquals(linkedConstraint, nonLinkedConstraint))
                                    {
                                        var canLink = GateConstraint.CanLinkInGateConstraints(nonLinkedConstraint, linkedConstraint);
                                        if (!canLink)
                                        {
                                            gatesQuadrantLink.Unlink(nonLinkedConstraint);
                                        }
                                    }
                                }

                                break;
                            }
                        }

                        // The original scale must be restored; the outer visitor sets the final
                        // scale only after the translation, which relies on the old value.
                        gate.XScale = sourceXScaleHolder;
                    }
                }
            }

            /// <summary>
            /// Removes a link for the <see cref="Gate"/> as quadrant or simple gating.
            /// </summary>
            /// <param name="gate">
            /// The gate without its link.
            /// </param>
            /// <param name="isSimpleGate">
            /// Whether the gate is a simple gate.
            /// </param>
            private static void RemoveLink(Gate gate, bool isSimpleGate)
            {
                // Walking backwards over a new array each time keeps the indices valid while
                // Unlink changes the gate's constraint collection.
                for (int i = gate.Constraints.Count() - 1; i >= 0; i--)
                {
                    var gateConstraint = gate.Constraints.ToArray()[i];
                    // Simple gates lose their LinkedGateConstraint, while quadrant gates lose only
                    // their LinkMultiQuadrantGatesConstraint.
                    if (isSimpleGate)
                    {
                        if (gateConstraint is LinkedGateConstraint)
                        {
                            var linkGate = gateConstraint as LinkedGateConstraint;
                            linkGate.Unlink(gate);
                        }
                    }
                    else
                    {
                        if (gateConstraint is LinkMultiQuadrantGatesConstraint)
                        {
                            var linkGate = gateConstraint as LinkMultiQuadrantGatesConstraint;
                            linkGate.Unlink(gate);
                        }
                    }
                }
            }

            /// <summary>
            /// Changes a <see cref="PolygonalGate"/> geometry to {bivariate gating} when the gate is a part of a 
            /// quadrant gating constraint. In the case of a <see cref="PolygonalGate"/> that is not linked to other 
            /// <see cref="Gate"/>s in a quadrant, its measurement changes by order of the action, and this visitor 
            /// also changes its scale to mapping a geometry using the new setting. After the measurement and the scale 
            /// of the <see cref="PolygonalGate"/> are changed, if it does not fulfill the validation rules to being 
            /// relinked in a quadrant-gating scheme, <see cref="LinkVerticalAndStaggeredGatesConstraint"/> and 
            /// <see cref="LinkMultiQuadrantGatesConstraint"/> constraints are discovered in order to destroy the links 
            /// that are broken.
            /// </summary>
            /// <param name="gate">
            /// The visited <see cref="PolygonalGate"/>.
            /// </param>
            public void Visit(PolygonalGate gate)
            {
                bool exceedGeometryLimit = false;
                // This value is only a default; it is replaced by the gate's real scale whenever
                // exceedGeometryLimit becomes true, and only that case reads it.
                var xOrYScale = Core.Scale.Unknown;
                if (this._affectedAxis == BivariateAxis.X)
                {
                    if (gate.XScale != this._newAxis.Scale)
                    {
                        exceedGeometryLimit = true;
                        xOrYScale = gate.XScale;
                    }
                }
                else if (this._affectedAxis == BivariateAxis.Y)
                {
                    if (gate.YScale != this._newAxis.Scale)
                    {
                        exceedGeometryLimit = true;
                        xOrYScale = gate.YScale;
                    }
                }

                if (exceedGeometryLimit)
                {
                    // A polygonal gate in a hinged or staggered quadrant keeps its links as long
                    // as the gates can still be linked; any other polygonal gate loses its simple
                    // links straight away.
                    var isSimpleGate = gate.HingedGateConstraint == null && gate.StaggeredGateConstraint == null;
                    if (isSimpleGate)
                    {
                        RemoveLink(gate, true);
                    }
                    else
                    {
                        if (this._affectedAxis == BivariateAxis.X)
                        {
                            // The new scale is set for a short time so that the check against
                            // CanLinkInGateConstraints sees the result after the change; it is
                            // restored below.
                            gate.XScale = this._newAxis.Scale;
                        }
                        else if (this._affectedAxis == BivariateAxis.Y)
                        {
                            gate.YScale = this._newAxis.Scale;
                        }

                        GateConstraint nonLinkedConstraint = gate.FindNonLinkGateConstraint();

                        for (int i = gate.Constraints.Count() - 1; i >= 0; i--)
                        {
                            var gateConstraint = gate.Constraints.ToArray()[i];
                            if (gateConstraint is LinkVerticalAndStaggeredGatesConstraint)
                            {
                                // Remove broken doubly-linked staggered/vertical link.
                                var gatesVerticalAndQuadrantLink = gateConstraint as LinkVerticalAndStaggeredGatesConstraint;
                                var linkList = gatesVerticalAndQuadrantLink.VerticalAndQuadrantLinkHash[nonLinkedConstraint];
                                for (var j = linkList.Count - 1; j >= 0; j--)
                                {
                                    var linkedConstraint = linkList[j];
                                    var canLink = GateConstraint.CanLinkInGateConstraints(nonLinkedConstraint, linkedConstraint);
                                    if (!canLink)
                                    {
                                        gatesVerticalAndQuadrantLink.Unlink(nonLinkedConstraint, linkedConstraint);
                                    }
                                }

                                break;
                            }

                            if (gateConstraint is LinkMultiQuadrantGatesConstraint)
                            {
                                // Remove broken multiple-gate quadrant link.
                                var gatesQuadrantLink = gateConstraint as LinkMultiQuadrantGatesConstraint;
                                for (var k = gatesQuadrantLink.LinkGateConstraintList.Count - 1; k >= 0; k--)
                                {
                                    var linkedConstraint = gatesQuadrantLink.LinkGateConstraintList[k];
                                    if (!object.ReferenceEquals(linkedConstraint, nonLinkedConstraint))
                                    {
                                        var canLink = GateConstraint.CanLinkInGateConstraints(nonLinkedConstraint, linkedConstraint);
                                        if (!canLink)
                                        {
                                            gatesQuadrantLink.Unlink(nonLinkedConstraint);
                                        }
                                    }
                                }

                                break;
                            }
                        }

                        // Restore the original scale of the affected axis.
                        if (this._affectedAxis == BivariateAxis.X)
                        {
                            gate.XScale = xOrYScale;
                        }
                        else if (this._affectedAxis == BivariateAxis.Y)
                        {
                            gate.YScale = xOrYScale;
                        }
                    }
                }
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because radar gates are not supported.
            /// </summary>
            /// <param name="gate">
            /// The visited <see cref="RadarEllipticalGate"/>.
            /// </param>
            public void Visit(RadarEllipticalGate gate)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because radar gates are not supported.
            /// </summary>
            /// <param name="gate">
            /// The visited <see cref="RadarPolygonalGate"/>.
            /// </param>
            public void Visit(RadarPolygonalGate gate)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because radar gates are not supported.
            /// </summary>
            /// <param name="gate">
            /// The visited <see cref="RadarRectangularGate"/>.
            /// </param>
            public void Visit(RadarRectangularGate gate)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Changes the visited <see cref="RectangularGate"/> geometry to simple gating if the affected axis has  
            /// <see cref="SELRODEX.Kaluza.Core.Scale"/> that is not equal to the <see cref="SELRODEX.Kaluza.Core.Scale"/> of the
            /// new axis setting.
            /// </summary>
            /// <remarks>
            /// A <see cref="RectangularGate"/> without a <see cref="QuadrantGateConstraint"/> has its simple links
            /// removed; one with a <see cref="QuadrantGateConstraint"/> is removed from any
            /// <see cref="LinkMultiQuadrantGatesConstraint"/> it belongs to.
            /// </remarks>
            /// <param name="gate">
            /// The visited <see cref="RectangularGate"/>.
            /// </param>
            public void Visit(RectangularGate gate)
            {
                // A rectangle with no quadrant constraint counts as a simple gate for RemoveLink.
                var isSimpleGate = gate.QuadrantGateConstraint == null;
                
                var exceedGeometryLimit = false;
                if (this._affectedAxis == BivariateAxis.X)
                {
                    if (gate.XScale != this._newAxis.Scale)
                    {
                        exceedGeometryLimit = true;
                    }
                }
                else if (this._affectedAxis == BivariateAxis.Y)
                {
                    if (gate.YScale != this._newAxis.Scale)
                    {
                        exceedGeometryLimit = true;
                    }
                }

                if (exceedGeometryLimit)
                {
                    RemoveLink(gate, isSimpleGate);
                }
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because there is no truncation happening on an hinged
            /// gate.
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(HingedGateConstraint constraint)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because there is no truncation happening on a constraint 
            /// linking {simple, quadrant, multi-quadrant} gates.
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(LinkedGateConstraint constraint)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because there is no truncation happening on a quadrant
            /// gating constraint.
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(QuadrantGateConstraint constraint)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because there is no truncation happening on a staggered 
            /// gating constraint.
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(StaggeredGateConstraint constraint)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because there is no truncation happening on a vertical 
            /// gating constraint.
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(VerticalGateConstraint constraint)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because there is no truncation happening on this 
            /// type of constraint.
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(LinkMultiQuadrantGatesConstraint constraint)
            {
                throw new NotImplementedException();
            }
            
            /// <summary>
            /// Throws <see cref="NotImplementedException"/> because there is no truncation happening on this 
            /// type of constraint.
            /// </summary>
            /// <param name="constraint">
            /// The visited constraint.
            /// </param>
            public void Visit(LinkVerticalAndStaggeredGatesConstraint constraint)
            {
                throw new NotImplementedException();
            }
        }
    }
}
