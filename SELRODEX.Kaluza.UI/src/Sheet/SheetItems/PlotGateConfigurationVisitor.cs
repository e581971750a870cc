/*
 * Copies the state of model gates onto the plot gates that draw them, one gate per Visit call,
 * through the IGateVisitor double dispatch. Each Visit overload first checks the gate's axes
 * against the plot's axes and records a transform conflict in Messages on a mismatch. It then
 * looks up the gate's plot gate in the shared mapping and writes label, selection, statistics and
 * geometry to it. For elliptical, linear, polygonal and rectangular gates, coordinates pass
 * through the plot axes' WorldToLogical, while radar gates are copied unconverted. Linear,
 * polygonal and rectangular gates also feed their constraints to a nested QuadConstraintVisitor,
 * which numbers constraint groups and links each plot gate to a partner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// A <see cref="IGateVisitor"/> that uses a visitor pattern to read a <see cref="Model.Gate"/> 
    /// and write to the <see cref="PlotGate"/> supplied for each <see cref="Model.Gate"/>
    /// when constructed.
    /// </summary>
    class PlotGateConfigurationVisitor : IGateVisitor
    {
        #region Members

        /// <summary>
        /// Mapping of Model Gates to Plot gates
        /// </summary>
        IDictionary<Gate, PlotGate> GateMapping;

        /// <summary>
        /// Current error collection
        /// </summary>
        IList<KaluzaMessage> _Messages = new List<KaluzaMessage>();

        /// <summary>
        /// Quadrant gate consistency handler
        /// </summary>
        QuadConstraintVisitor QuadVisitor;

        /// <summary>
        /// Current interaction mode of the plot
        /// </summary>
        readonly InteractionMode InteractionMode;

        /// <summary>
        /// X axis settings of the plot
        /// </summary>
        readonly AxisSettings PlotXAxis;

        /// <summary>
        /// Y axis settings of the plot
        /// </summary>
        readonly AxisSettings PlotYAxis;

        /// <summary>
        /// Axis settings of the radar plot
        /// </summary>
        readonly IList<RadarAxisSettings> RadarAxes;

        #endregion

        #region Construction

        /// <summary>
        /// Creates a visitor that has basic common properties
        /// and initializes the gate mapping
        /// </summary>
        /// <param name="mapping">Gate mapping</param>
        private PlotGateConfigurationVisitor(IDictionary<Gate, PlotGate> mapping)
        {
            // The same dictionary object is later handed to QuadConstraintVisitor, so both
            // visitors look up plot gates in one mapping. Every visited gate, and every partner
            // gate named by a constraint, needs an entry. A missing key makes the indexer throw.
            // An entry of the wrong plot gate type makes the as casts below yield null, and the
            // next assignment then throws.
            GateMapping = mapping;
        }

        /// <summary>
        /// Initializes a PlotGateConfigurationVisitor to write to 
        /// supplied gate elements bound to the supplied gates in the supplied
        /// list, with the supplied interaction mode and radar axes
        /// </summary>
        public PlotGateConfigurationVisitor(IDictionary<Gate, PlotGate> mapping, InteractionMode interactionMode, IList<RadarAxisSettings> radarAxes)
            : this(mapping)
        {
            // Radar form: PlotXAxis, PlotYAxis and QuadVisitor stay null. A visitor built this way
            // suits the radar Visit overloads, which compare against RadarAxes and copy
            // coordinates without axis conversion.
            this.InteractionMode = interactionMode;
            this.RadarAxes = radarAxes;
        }

        /// <summary>
        /// Initializes a PlotGateConfigurationVisitor to write to 
        /// supplied gate elements bound to the supplied gates in the supplied
        /// list, with the supplied interaction mode and plot axes
        /// </summary>
        public PlotGateConfigurationVisitor(IDictionary<Gate, PlotGate> mapping, InteractionMode interactionMode, AxisSettings xAxis, AxisSettings yAxis)
            : this(mapping)
        {
            // Cartesian form: RadarAxes stays null, so this instance suits the elliptical, linear,
            // polygonal and rectangular overloads. The radar overloads' GateAxesMatch reads
            // RadarAxes.Count and needs the other constructor.
            this.InteractionMode = interactionMode;
            this.PlotXAxis = xAxis;
            this.PlotYAxis = yAxis;

            // Only this constructor creates QuadVisitor, and it lives as long as this instance.
            // Its constraint numbering therefore carries across every gate visited here, so gates
            // sharing a constraint get one id only when the same instance visits them.
            this.QuadVisitor = new QuadConstraintVisitor(mapping, this.PlotXAxis, this.PlotYAxis);
        }
        
        #endregion

        /// <summary>
        /// Gets the messages currently held by the visitor
        /// </summary>
        public IList<KaluzaMessage> Messages
        {
            // Returns the live list rather than a copy. Each Visit appends to it and nothing in
            // this class clears it, so conflicts from all visited gates accumulate and a caller
            // reads them after the visits.
            get { return this._Messages; }
        }

        #region Gate Consistency Checks

        /// <summary>
        /// Compares the Gate Axes to see if they match the definition of the
        /// I/O plot
        /// </summary>
        /// <param name="xAxis">Gate X Axis</param>
        /// <param name="yAxis">Gate Y Axis</param>
        /// <returns>True if the gate axes match</returns>
        bool GateAxesMatch(GateAxis xAxis, GateAxis yAxis)
        {
            // A mismatch on X returns at once; a match goes on to the Y pair, so both axes of a
            // two-axis gate are checked.
            if (xAxis != null && PlotXAxis != null)
            {
                // The gate axis is wrapped in AxisSettings so the comparer can check measurement
                // name and scale against the plot's X axis. For example, the same measurement on a
                // different scale fails here, and the method returns false without looking at Y.
                AxisSettings actual = new AxisSettings(xAxis);

                if (!AxisSettings.MeasurementNameAndScaleComparer.Equals(actual, this.PlotXAxis))
                {
                    return false;
                }
            }
            else if ((xAxis != null) || (PlotXAxis != null))
            {
                // Exactly one side has an X axis, for example a gate axis against a plot with no X
                // axis. That counts as a mismatch.
                return false;
            }

            // Reached only when X matched or both X values were null. A linear gate passes a null
            // Y; against a plot with no Y axis it falls through to true, but against a plot with a
            // Y axis it fails below.
            if (yAxis != null && PlotYAxis != null)
            {
                AxisSettings actual = new AxisSettings(yAxis);
                return AxisSettings.MeasurementNameAndScaleComparer.Equals(actual, this.PlotYAxis);
            }
            else if ((yAxis != null) || (PlotYAxis != null))
            {
                // Exactly one side has a Y axis, so the axes cannot match.
                return false;
            }

            //Each pair matches or is null on both sides
            return true;
        }

        /// <summary>
        /// Compares the GateAxesCollection to see if they match the definition of the
        /// radar plot
        /// </summary>
        /// <param name="axes">GateAxesCollection</param>
        /// <returns>True if the gate axes match</returns>
        bool GateAxesMatch(GateAxisList axes)
        {
            // A differing count fails at once. This also keeps the indexed loop below inside both
            // lists.
            if (axes.Count != this.RadarAxes.Count)
                return false;

            // Axes are matched by position, not as a set. A gate on axes A, B against a radar plot
            // on B, A fails at index 0, even though the counts and names agree.
            for (int i = 0; i < axes.Count; i++)
            {
                // Names go through Measurement.NameComparer while scales are compared with !=.
                // Both must agree at every index.
                if (!Measurement.NameComparer.Equals(axes[i].Measurement.Name, this.RadarAxes[i].Measurement.Name) ||
                    axes[i].Scale != this.RadarAxes[i].Scale)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region IGateVisitor Implementation

        /// <summary>
        /// Nothing to do
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(BooleanGate gate)
        {
            
        }

        /// <summary>
        /// Writes supplied EllipticalGate to supplied EllipsePlotGate
        /// </summary>
        public void Visit(EllipticalGate gate)
        {
            // A conflict is only recorded. The gate is still written to its plot gate below, so a
            // mismatched gate keeps drawing and the caller learns of it through Messages.
            if (!GateAxesMatch(gate.Axes[0], gate.Axes[1]))
            {
                this.Messages.Add(SheetMessages.GateTransformConflictError(gate.Name));
            }

            // The mapping must hold an EllipsePlotGate for this gate. Another plot gate type makes
            // this cast null, and the first assignment below then throws.
            EllipsePlotGate plotGate = GateMapping[gate] as EllipsePlotGate;

            plotGate.ShownInStats = gate.IsShownInStatsPane;

            // A, B and Angle are copied as they are. Only the centre further down goes through
            // WorldToLogical.
            plotGate.A = gate.A;
            plotGate.B = gate.B;
            plotGate.EngineId = GateEngineIdentifiers.GetCheckedEngineID(gate);
            // Highlighting needs both the Select interaction mode and a selected gate, so a
            // selected gate is drawn plain in any other mode.
            plotGate.Highlight = (this.InteractionMode == InteractionMode.Select) && gate.IsSelected;
            plotGate.Label = gate.Name;
            plotGate.LabelOffsetX = gate.LabelOffset.X;
            plotGate.LabelOffsetY = gate.LabelOffset.Y;
            plotGate.ShowStatistic = gate.GateStatistics.AsPlotGateStatistic();
            plotGate.ShowStatisticLabel = gate.ShowGateStatisticsLabel;
            plotGate.Tag = gate;
            // With no points, X and Y are not written, so the plot gate keeps whatever centre it
            // already had.
            if (gate.Points.Count > 0)
            {
                plotGate.X = this.PlotXAxis.WorldToLogical(gate.X);
                plotGate.Y = this.PlotYAxis.WorldToLogical(gate.Y);
            }

            plotGate.Angle = gate.Angle;
            plotGate.ShowName = gate.ShowName;
        }

        /// <summary>
        /// Writes supplied LinearGate to supplied LinearPlotGate
        /// </summary>
        public void Visit(LinearGate gate)
        {
            // A linear gate has only an X axis, so null is passed for Y, which matches the
            // histogram's missing Y axis.
            if (!GateAxesMatch(gate.Axes[0], null))
            {
                this.Messages.Add(SheetMessages.GateTransformConflictError(gate.Name));
            }

            // The mapping entry for a linear gate must be a LinearPlotGate, for the same reason as
            // in the elliptical visit.
            LinearPlotGate plotGate = GateMapping[gate] as LinearPlotGate;

            plotGate.ShownInStats = gate.IsShownInStatsPane;
            plotGate.EngineId = GateEngineIdentifiers.GetCheckedEngineID(gate);
            plotGate.Highlight = (this.InteractionMode == InteractionMode.Select) && gate.IsSelected;
            plotGate.Label = gate.Name;
            plotGate.LabelOffsetX = gate.LabelOffset.X;
            plotGate.LabelOffsetY = gate.LabelOffset.Y;
            plotGate.Tag = gate;
            if (gate.Points.Count > 0)
            {
                // Only the two X ends are converted, through PlotXAxis. Y is copied unconverted,
                // in line with the null Y axis passed to GateAxesMatch above.
                plotGate.X0 = this.PlotXAxis.WorldToLogical(gate.X0);
                plotGate.X1 = this.PlotXAxis.WorldToLogical(gate.X1);
                plotGate.Y = gate.Y;
            }

            //Configure the quadrant logic
            QuadVisitor.TargetGate = gate;
            // TargetGate has to be set before this loop, because every constraint Visit in
            // QuadConstraintVisitor finds its plot gate through GateMapping[TargetGate]. A
            // VerticalGateConstraint here sets the plot gate's SegmentId, Segment and SegmentTag.
            foreach (GateConstraint constraint in gate.Constraints)
            {
                constraint.Accept(QuadVisitor);
            }

            plotGate.ShowStatistic = gate.GateStatistics.AsPlotGateStatistic();
            plotGate.ShowStatisticLabel = gate.ShowGateStatisticsLabel;
            plotGate.ShowName = gate.ShowName;

            // Auto gating is configured last, after geometry, constraints and statistics have been
            // written.
            ConfigureAutoGate(gate, plotGate);
        }

        /// <summary>
        /// Writes supplied PolygonalGate to supplied PolygonPlotGate
        /// </summary>
        public void Visit(PolygonalGate gate)
        {
            if (!GateAxesMatch(gate.Axes[0], gate.Axes[1]))
            {
                this.Messages.Add(SheetMessages.GateTransformConflictError(gate.Name));
            }

            PolygonPlotGate plotGate = GateMapping[gate] as PolygonPlotGate;
            plotGate.ShownInStats = gate.IsShownInStatsPane;

            plotGate.EngineId = GateEngineIdentifiers.GetCheckedEngineID(gate);
            // Incomplete mirrors IsDefining, so a polygon still being defined on the model is
            // marked unfinished on the plot gate.
            plotGate.Incomplete = gate.IsDefining;
            plotGate.Label = gate.Name;
            plotGate.LabelOffsetX = gate.LabelOffset.X;
            plotGate.LabelOffsetY = gate.LabelOffset.Y;
            plotGate.Angle = gate.Angle;
            plotGate.Tag = gate;
            // The centre is written only when both nullable coordinates have values, and the
            // double casts below rely on that check. Otherwise the plot gate keeps its previous
            // centre.
            if (gate.CenterX != null
                && gate.CenterY != null)
            {
                plotGate.X = this.PlotXAxis.WorldToLogical((double)gate.CenterX);
                plotGate.Y = this.PlotYAxis.WorldToLogical((double)gate.CenterY);
            }

            // Configure the quadrant logic
            this.QuadVisitor.TargetGate = gate;
            // Constraints are visited before the topology step below. A hinged constraint visit
            // writes the plot gate's points from HingedGateHelper, and the hinged branch then
            // leaves them alone.
            foreach (GateConstraint constraint in gate.Constraints)
            {
                constraint.Accept(this.QuadVisitor);
            }

            // Configure polygon topology
            if (gate.HingedGateConstraint != null)
            {
                // No ApplyGatePoints on this branch. The hinged strategy receives the constraint,
                // and the gate's own vertices are not copied here.
                plotGate.InteractionStrategy =
                    new PolygonPlotGate.PolygonGateStrategyHinged
                        (plotGate, gate.HingedGateConstraint);
            }
            else if (gate.StaggeredGateConstraint != null)
            {
                // A staggered gate takes its own vertices, converted through the plot axes. The
                // staggered constraint visit above set only the quadrant fields, not the points.
                this.ApplyGatePoints(plotGate, gate);
                plotGate.InteractionStrategy =
                    new PolygonPlotGate.PolygonGateStrategyStaggered
                        (plotGate, gate.StaggeredGateConstraint);
            }
            else
            {
                // A gate with neither constraint gets its vertices copied and the normal
                // interaction strategy.
                this.ApplyGatePoints(plotGate, gate);
                plotGate.InteractionStrategy = new PolygonPlotGate.PolygonGateStrategyNormal(plotGate);
            }

            plotGate.ShowStatistic = gate.GateStatistics.AsPlotGateStatistic();
            plotGate.ShowStatisticLabel = gate.ShowGateStatisticsLabel;

            plotGate.ShowVertexHandles = gate.ShowVertices;
            plotGate.ShowName = gate.ShowName;

            plotGate.Highlight = (this.InteractionMode == InteractionMode.Select) && gate.IsSelected;
            
            // Passing a PolygonPlotGate selects the image-plot overload, so auto gating is set up
            // only when the plot layer is a scatter or density plot.
            ConfigureAutoGate(gate, plotGate);
        }

        /// <summary>
        /// Configures auto gate functionality if necessary
        /// </summary>
        private static void ConfigureAutoGate(Gate gate, PolygonPlotGate polygonGate)
        {
            //If this is an auto plot gate and the plot is selected in the element configure auto gating
            if (polygonGate != null
                && (polygonGate.Layer.Parent.PlotLayer is ScatterPlot
                || polygonGate.Layer.Parent.PlotLayer is DensityPlot))
            {
                // The null gate check comes after the layer test. A null gate on a matching plot
                // returns before IsAutoGate is written, so the plot gate keeps its previous value.
                if (gate == null)
                {
                    return;
                }

                // The explicit cast needs both ScatterPlot and DensityPlot layers to be
                // ImageParameterPlot types. A layer that is not would throw InvalidCastException
                // here.
                ImageParameterPlot plot =
                    (ImageParameterPlot)polygonGate.Layer.Parent.PlotLayer;

                // For a gate that is not an auto gate, any existing AutoTool is left on the model
                // untouched. Only the plot gate's IsAutoGate is switched off below.
                if (gate.IsAutoGate)
                {
                    if (gate.AutoTool == null)
                    {
                        // The tool is created once per gate and then reused. Later calls refresh
                        // HeightData and Resolution so the tool follows the plot's current height
                        // map and size.
                        var autoTool = new AutoGateTool
                        {
                            HeightData = plot.DataMapWithHeight,
                            Resolution = plot.Size
                        };

                        gate.AutoTool = autoTool;
                    }
                    else
                    {
                        gate.AutoTool.HeightData = plot.DataMapWithHeight;
                        gate.AutoTool.Resolution = plot.Size;
                    }
                }

                // Written whether or not the gate is an auto gate, so turning auto gating off on
                // the model also clears it on the plot gate.
                polygonGate.IsAutoGate = gate.IsAutoGate;
            }
        }

        /// <summary>
        /// Configures auto gate functionality if necessary
        /// </summary>
        private static void ConfigureAutoGate(Gate gate, VerticalGate plotGate)
        {
            //If this is an auto plot gate and the plot is selected in the element configure auto gating
            if (plotGate != null
                && plotGate.Layer.Parent.PlotLayer is Histogram)
            {
                // As in the image overload, a null gate returns after the layer test and leaves
                // the plot gate's IsAutoGate as it was.
                if (gate == null)
                {
                    return;
                }

                Histogram plot =
                    (Histogram)plotGate.Layer.Parent.PlotLayer;

                if (gate.IsAutoGate)
                {
                    if (gate.AutoTool == null)
                    {
                        // Only HeightData is taken from the histogram's Data. Unlike the image
                        // overload, no Resolution is set, either on a new tool or on a reused one.
                        var autoTool = new AutoGateTool
                        {
                            HeightData = plot.Data,
                        };

                        gate.AutoTool = autoTool;
                    }
                    else
                    {
                        gate.AutoTool.HeightData = plot.Data;
                    }
                }

                // Mirrors the model flag every time, so disabling auto gating on the model clears
                // it on the plot gate.
                plotGate.IsAutoGate = gate.IsAutoGate;
            }
        }

        /// <summary>
        /// Applies points from a <see cref="Model.Gate"/> to a <see cref="PolygonPlotGate"/>
        /// </summary>
        /// <param name="polygonGate">Destination polygon plot gate</param>
        /// <param name="gate">Source model gate</param>
        private void ApplyGatePoints
            (PolygonPlotGate polygonGate, PolygonalGate gate)
        {
            // There are two update paths. A PlotParameterCollection receives the whole converted
            // list in one Copy call. Any other point list is edited in place, index by index.
            PlotParameterCollection<Point> propParameters =
                polygonGate.Points as PlotParameterCollection<Point>;

            if (propParameters == null)
            {
                // In-place path examples. With 5 plot points and 3 gate points, indices 0 to 2 are
                // overwritten, none are added, and the removal loop then deletes 4 and 3. With 2
                // plot points and 4 gate points, indices 0 and 1 are overwritten and 2 and 3 are
                // appended.
                for (int iGateIndex = 0; iGateIndex < gate.Points.Count; iGateIndex++)
                {
                    // nWorldX and nWorldY hold the values returned by WorldToLogical, which are
                    // what the plot gate stores.
                    double nWorldX = this.PlotXAxis.WorldToLogical(gate.Points[iGateIndex].X);
                    double nWorldY = this.PlotYAxis.WorldToLogical(gate.Points[iGateIndex].Y);

                    if (iGateIndex < polygonGate.Points.Count)
                    {
                        polygonGate.Points[iGateIndex] = new Point(nWorldX, nWorldY);
                    }
                    else
                    {
                        polygonGate.Points.Add(new Point(nWorldX, nWorldY));
                    }
                }

                // Extras are removed backwards from the end, so each RemoveAt index is still valid
                // when it runs. When the counts already match, the loop body never executes.
                for (int iIndex = polygonGate.Points.Count - 1; iIndex >= gate.Points.Count; iIndex--)
                {
                    polygonGate.Points.RemoveAt(iIndex);
                }
            }
            else
            {
                // Every point is converted before the single Copy call, so the collection receives
                // the complete new set at once.
                IList<Point> transformedPoints = new List<Point>();
                foreach (PointM axisPoint in gate.Points)
                {
                    double nWorldX = this.PlotXAxis.WorldToLogical(axisPoint.X);
                    double nWorldY = this.PlotYAxis.WorldToLogical(axisPoint.Y);
                    transformedPoints.Add(new Point(nWorldX, nWorldY));
                }

                propParameters.Copy(transformedPoints);                
            }
        }

        /// <summary>
        /// Writes supplied RadarEllipticalGate to supplied EllipsePlotGate
        /// </summary>
        public void Visit(RadarEllipticalGate gate)
        {
            if (!GateAxesMatch(gate.Axes))
            {
                this.Messages.Add(SheetMessages.GateTransformConflictError(gate.Name));
            }

            // Radar gates are not converted. X, Y, A and B are copied straight from the model, and
            // the centre is written without checking the gate's points.
            EllipsePlotGate plotGate = GateMapping[gate] as EllipsePlotGate;

            plotGate.A = gate.A;
            plotGate.B = gate.B;
            plotGate.EngineId = GateEngineIdentifiers.GetCheckedEngineID(gate);
            plotGate.Highlight = (this.InteractionMode == InteractionMode.Select) && gate.IsSelected;
            plotGate.Label = gate.Name;
            plotGate.LabelOffsetX = gate.LabelOffset.X;
            plotGate.LabelOffsetY = gate.LabelOffset.Y;
            plotGate.ShowStatistic = gate.GateStatistics.AsPlotGateStatistic();
            plotGate.ShowStatisticLabel = gate.ShowGateStatisticsLabel;
            plotGate.Tag = gate;
            plotGate.X = gate.X;
            plotGate.Y = gate.Y;
            plotGate.Angle = gate.Angle;
            plotGate.ShowName = gate.ShowName;
        }

        /// <summary>
        /// Writes supplied RadarPolygonalGate to supplied PolygonPlotGate
        /// </summary>
        public void Visit(RadarPolygonalGate gate)
        {
            if (!GateAxesMatch(gate.Axes))
            {
                this.Messages.Add(SheetMessages.GateTransformConflictError(gate.Name));
            }

            PolygonPlotGate plotGate = GateMapping[gate] as PolygonPlotGate;
            plotGate.EngineId = GateEngineIdentifiers.GetCheckedEngineID(gate);
            plotGate.Highlight = (this.InteractionMode == InteractionMode.Select) && gate.IsSelected;

            plotGate.Incomplete = gate.IsDefining;
            plotGate.Label = gate.Name;
            plotGate.LabelOffsetX = gate.LabelOffset.X;
            plotGate.LabelOffsetY = gate.LabelOffset.Y;
            // The centre is written only when both nullable values are present. As with every
            // radar gate, the values are not converted.
            if (gate.CenterX != null
                && gate.CenterY != null)
            {
                plotGate.X = (double)gate.CenterX;
                plotGate.Y = (double)gate.CenterY;
            }

            int iIndex;
            // Same in-place sync as the non-collection path of ApplyGatePoints, but with raw
            // coordinates. For example, 3 gate points onto 5 plot points overwrites indices 0 to
            // 2, and the next loop removes 4, then 3.
            for (iIndex = 0; iIndex < gate.Points.Count; iIndex++)
            {
                if (iIndex < plotGate.Points.Count)
                {
                    plotGate.Points[iIndex] = new Point(gate.Points[iIndex].X, gate.Points[iIndex].Y);
                }
                else
                {
                    plotGate.Points.Add(new Point(gate.Points[iIndex].X, gate.Points[iIndex].Y));
                }
            }

            for (iIndex = plotGate.Points.Count - 1; iIndex >= gate.Points.Count; iIndex--)
            {
                plotGate.Points.RemoveAt(iIndex);
            }

            // Radar polygons always get the normal strategy. Their constraints are not visited, so
            // their quadrant fields are never set by this class.
            plotGate.InteractionStrategy = new PolygonPlotGate.PolygonGateStrategyNormal(plotGate);

            plotGate.Tag = gate;
            plotGate.ShowStatistic = gate.GateStatistics.AsPlotGateStatistic();
            plotGate.ShowStatisticLabel = gate.ShowGateStatisticsLabel;

            plotGate.ShowVertexHandles = gate.ShowVertices;
            plotGate.ShowName = gate.ShowName;
        }

        /// <summary>
        /// Writes supplied RadarRectangularGate to supplied RectanglePlotGate
        /// </summary>
        public void Visit(RadarRectangularGate gate)
        {
            if (!GateAxesMatch(gate.Axes))
            {
                this.Messages.Add(SheetMessages.GateTransformConflictError(gate.Name));
            }

            RectanglePlotGate plotGate = GateMapping[gate] as RectanglePlotGate;
            plotGate.EngineId = GateEngineIdentifiers.GetCheckedEngineID(gate);
            plotGate.Highlight = (this.InteractionMode == InteractionMode.Select) && gate.IsSelected;
            plotGate.Label = gate.Name;
            plotGate.LabelOffsetX = gate.LabelOffset.X;
            plotGate.LabelOffsetY = gate.LabelOffset.Y;
            plotGate.Tag = gate;
            // All four edges are copied unconverted and unconditionally, whereas a RectangularGate
            // converts them and skips gates that have no points.
            plotGate.X0 = gate.X0;
            plotGate.X1 = gate.X1;
            plotGate.Y0 = gate.Y0;
            plotGate.Y1 = gate.Y1;

            plotGate.ShowStatistic = gate.GateStatistics.AsPlotGateStatistic();
            plotGate.ShowStatisticLabel = gate.ShowGateStatisticsLabel;
            plotGate.ShowName = gate.ShowName;

        }

        /// <summary>
        /// Writes supplied RectangularGate to supplied RectanglePlotGate
        /// </summary>
        public void Visit(RectangularGate gate)
        {
            if (!GateAxesMatch(gate.Axes[0], gate.Axes[1]))
            {
                this.Messages.Add(SheetMessages.GateTransformConflictError(gate.Name));
            }

            RectanglePlotGate plotGate = GateMapping[gate] as RectanglePlotGate;
            plotGate.ShownInStats = gate.IsShownInStatsPane;

            plotGate.EngineId = GateEngineIdentifiers.GetCheckedEngineID(gate);
            plotGate.Highlight = (this.InteractionMode == InteractionMode.Select) && gate.IsSelected;
            plotGate.Label = gate.Name;
            plotGate.LabelOffsetX = gate.LabelOffset.X;
            plotGate.LabelOffsetY = gate.LabelOffset.Y;
            plotGate.Tag = gate;
            // Each edge is converted on its own axis: X0 and X1 through PlotXAxis, Y0 and Y1
            // through PlotYAxis. A gate without points leaves the previous rectangle on the plot
            // gate.
            if (gate.Points.Count > 0)
            {
                plotGate.X0 = this.PlotXAxis.WorldToLogical(gate.X0);
                plotGate.X1 = this.PlotXAxis.WorldToLogical(gate.X1);
                plotGate.Y0 = this.PlotYAxis.WorldToLogical(gate.Y0);
                plotGate.Y1 = this.PlotYAxis.WorldToLogical(gate.Y1);
            }

            //Configure the quadrant logic
            QuadVisitor.TargetGate = gate;
            // Each QuadrantGateConstraint of the gate sets QuadrantId, Quadrant and QuadrantTag on
            // this rectangle's plot gate.
            foreach (GateConstraint constraint in gate.Constraints)
            {
                constraint.Accept(QuadVisitor);
            }

            plotGate.ShowStatistic = gate.GateStatistics.AsPlotGateStatistic();
            plotGate.ShowStatisticLabel = gate.ShowGateStatisticsLabel;
            plotGate.ShowName = gate.ShowName;
        }
        #endregion

        /// <summary>
        /// Visitor that handles logic regarding quadrants and their
        /// boundaries
        /// </summary>
        private class QuadConstraintVisitor : IGateConstraintVisitor
        {
            #region Members

            /// <summary>
            /// The plot's axes are read only by the hinged visit, which passes their measurement
            /// and scale to HingedGateHelper.
            /// </summary>
            AxisSettings PlotXAxis;
            AxisSettings PlotYAxis;            

            /// <summary>
            /// Mapping of Model Gates to Plot gates
            /// </summary>
            IDictionary<Gate, PlotGate> GateMapping;

            /// <summary>
            /// Set by the outer visitor before each constraint is accepted. Every Visit below finds
            /// its plot gate through GateMapping[TargetGate], and the value stays set between gates
            /// until it is replaced.
            /// </summary>
            public Gate TargetGate { get; set; }
            /// <summary>
            /// Maps each constraint object to the number it received on first visit. Every gate of
            /// that constraint therefore reads the same id, which ties the partner plot gates
            /// together.
            /// </summary>
            IDictionary<GateConstraint, int> QuadrantIdentifiers;
            
            /// <summary>
            /// Handles 1:n relationship between plot boundaries and their quadrants
            /// </summary>
            int NextQuadIdentifier = 1;
            #endregion

            /// <summary>
            /// Initializes a visitor to determine the necessary logic for updating
            /// a gate relating to quadrants, with the supplied gate mapping
            /// and supplied x and y axis settings
            /// </summary>
            public QuadConstraintVisitor(IDictionary<Gate, PlotGate> mapping, 
                AxisSettings xAxis, AxisSettings yAxis)
            {
                GateMapping = mapping;
                PlotXAxis = xAxis;
                PlotYAxis = yAxis;

                // Starts empty. Numbering starts at 1 from NextQuadIdentifier and is never reset,
                // so ids only grow over this visitor's life.
                QuadrantIdentifiers = new Dictionary<GateConstraint, int>();
            }

            #region IGateConstraintVisitor Implementation

            /// <summary>
            /// Sets the quadrant and hinges for a hinged polygon
            /// </summary>
            public void Visit(HingedGateConstraint constraint)
            {
                //Handle mapping from constraints to quadrants
                #region Quadrants
                if (!this.QuadrantIdentifiers.ContainsKey(constraint))
                {
                    // The first sight of a constraint takes the next number. For example, the
                    // first constraint gets 1 and the second gets 2; when the remaining gates of
                    // the first constraint are visited, they find it and read 1 again. All four
                    // constraint kinds draw from this one counter, so their ids never coincide.
                    this.QuadrantIdentifiers.Add(constraint, NextQuadIdentifier++);
                }
                #endregion

                // For a hinged constraint, the mapped plot gate of the target must be a
                // PolygonPlotGate.
                PolygonPlotGate plotGate =
                    this.GateMapping[this.TargetGate] as PolygonPlotGate;

                plotGate.QuadrantId = this.QuadrantIdentifiers[constraint];

                // The helper builds each corner's outline from the constraint, and each corner
                // method below receives the plot's X and Y measurement and scale.
                HingedGateHelper constraintHelper = 
                    new HingedGateHelper(constraint);

                var pGatePointsParameter = plotGate.Points
                    as PlotParameterCollection<Point>;
                IList<Point> points = new List<Point>();

                // Corners are matched by reference. QuadrantTag points at the plot gate of the
                // diagonally opposite corner, here UpperRight for LowerLeft, so that gate must be
                // in the mapping too. A target matching no corner keeps only its QuadrantId.
                if (TargetGate == constraint.LowerLeft)
                {
                    plotGate.Quadrant = Quadrant.BottomLeft;
                    plotGate.QuadrantTag = this.GateMapping[constraint.UpperRight];

                    // A plain point list is cleared and refilled. A PlotParameterCollection
                    // instead gets one Copy call with the fully built list.
                    if (pGatePointsParameter == null)
                    {
                        plotGate.Points.Clear();
                        foreach (Point point in constraintHelper.GetlowerLeftLogicalPoints
                            (this.PlotXAxis.Measurement, this.PlotXAxis.Scale,
                                this.PlotYAxis.Measurement, this.PlotYAxis.Scale)
                                .Select(a => new Point(a.X, a.Y)))
                        {
                            plotGate.Points.Add(point);
                        }
                    }
                    else
                    {
                        foreach (Point point in constraintHelper.GetlowerLeftLogicalPoints
                            (this.PlotXAxis.Measurement, this.PlotXAxis.Scale,
                                this.PlotYAxis.Measurement, this.PlotYAxis.Scale)
                                .Select(a => new Point(a.X, a.Y)))
                        {
                            points.Add(point);
                        }

                        pGatePointsParameter.Copy(points);
                        // The visit ends here after Copy. The plain-list path instead leaves the
                        // if chain, and no other branch runs.
                        return;
                    }
                }
                else if (TargetGate == constraint.LowerRight)
                {
                    plotGate.Quadrant = Quadrant.BottomRight;
                    // Pairs LowerRight with the diagonally opposite UpperLeft, whose plot gate
                    // must be mapped.
                    plotGate.QuadrantTag = this.GateMapping[constraint.UpperLeft];

                    if (pGatePointsParameter == null)
                    {
                        plotGate.Points.Clear();
                        foreach (Point point in constraintHelper.GetlowerRightLogicalPoints
                            (this.PlotXAxis.Measurement, this.PlotXAxis.Scale,
                                this.PlotYAxis.Measurement, this.PlotYAxis.Scale)
                                .Select(a => new Point(a.X, a.Y)))
                        {
                            plotGate.Points.Add(point);
                        }
                    }
                    else
                    {
                        foreach (Point point in constraintHelper.GetlowerRightLogicalPoints
                            (this.PlotXAxis.Measurement, this.PlotXAxis.Scale,
                                this.PlotYAxis.Measurement, this.PlotYAxis.Scale)
                                .Select(a => new Point(a.X, a.Y)))
                        {
                            points.Add(point);
                        }

                        pGatePointsParameter.Copy(points);
                        return;
                    }
                }
                else if (TargetGate == constraint.UpperLeft)
                {
                    plotGate.Quadrant = Quadrant.TopLeft;
                    // Pairs UpperLeft with the diagonally opposite LowerRight.
                    plotGate.QuadrantTag = this.GateMapping[constraint.LowerRight];

                    if (pGatePointsParameter == null)
                    {
                        plotGate.Points.Clear();
                        foreach (Point point in constraintHelper.GetTopLeftLogicalPoints
                            (this.PlotXAxis.Measurement, this.PlotXAxis.Scale,
                                this.PlotYAxis.Measurement, this.PlotYAxis.Scale)
                                .Select(a => new Point(a.X, a.Y)))
                        {
                            plotGate.Points.Add(point);
                        }
                    }
                    else
                    {
                        foreach (Point point in constraintHelper.GetTopLeftLogicalPoints
                            (this.PlotXAxis.Measurement, this.PlotXAxis.Scale,
                                this.PlotYAxis.Measurement, this.PlotYAxis.Scale)
                                .Select(a => new Point(a.X, a.Y)))
                        {
                            points.Add(point);
                        }

                        pGatePointsParameter.Copy(points);
                        return;
                    }
                }
                else if (TargetGate == constraint.UpperRight)
                {
                    plotGate.Quadrant = Quadrant.TopRight;
                    // Pairs UpperRight with the diagonally opposite LowerLeft, completing the four
                    // diagonal pairs.
                    plotGate.QuadrantTag = this.GateMapping[constraint.LowerLeft];

                    if (pGatePointsParameter == null)
                    {
                        plotGate.Points.Clear();
                        foreach (Point point in constraintHelper.GetTopRightLogicalPoints
                            (this.PlotXAxis.Measurement, this.PlotXAxis.Scale,
                                this.PlotYAxis.Measurement, this.PlotYAxis.Scale)
                                .Select(a => new Point(a.X, a.Y)))
                        {
                            plotGate.Points.Add(point);
                        }
                    }
                    else
                    {
                        foreach (Point point in constraintHelper.GetTopRightLogicalPoints
                            (this.PlotXAxis.Measurement, this.PlotXAxis.Scale,
                                this.PlotYAxis.Measurement, this.PlotYAxis.Scale)
                                .Select(a => new Point(a.X, a.Y)))
                        {
                            points.Add(point);
                        }

                        pGatePointsParameter.Copy(points);
                    }
                }
            }

            /// <summary>
            /// Linked constraints need nothing from this visitor. The empty overloads let the outer
            /// visits call Accept on every constraint of a gate without filtering.
            /// </summary>
            public void Visit(LinkedGateConstraint constraint)
            {
                //No constraint logic
            }

            public void Visit(LinkMultiQuadrantGatesConstraint constraint)
            {
                //No constraint logic
            }

            public void Visit(
                LinkVerticalAndStaggeredGatesConstraint linkConstraint)
            {
                // No constraint logic
            }

            /// <summary>
            /// Sets the rectangular gates quadrant tag based on constraint
            /// </summary>
            public void Visit(QuadrantGateConstraint constraint)
            {
                //Handle mapping from constraints to quadrants
                #region Quadrants
                if (!this.QuadrantIdentifiers.ContainsKey(constraint))
                {
                    // Numbered from the same counter as hinged, vertical and staggered
                    // constraints, under the same first-visit rule.
                    this.QuadrantIdentifiers.Add(constraint, NextQuadIdentifier++);
                }
                #endregion

                // For a quadrant constraint, the mapped plot gate must be a RectanglePlotGate.
                RectanglePlotGate plotGate =
                    this.GateMapping[this.TargetGate] as RectanglePlotGate;
                plotGate.QuadrantId = this.QuadrantIdentifiers[constraint];

                // Same diagonal pairing as the hinged visit: LowerLeft with UpperRight, and
                // LowerRight with UpperLeft. A target matching none of the four keeps only its
                // QuadrantId.
                if (TargetGate == constraint.LowerLeft)
                {
                    plotGate.Quadrant = Quadrant.BottomLeft;
                    plotGate.QuadrantTag = this.GateMapping[constraint.UpperRight];

                }
                else if (TargetGate == constraint.LowerRight)
                {
                    plotGate.Quadrant = Quadrant.BottomRight;
                    plotGate.QuadrantTag = this.GateMapping[constraint.UpperLeft];
                }
                else if (TargetGate == constraint.UpperLeft)
                {
                    plotGate.Quadrant = Quadrant.TopLeft;
                    plotGate.QuadrantTag = this.GateMapping[constraint.LowerRight];
                }
                else if (TargetGate == constraint.UpperRight)
                {
                    plotGate.Quadrant = Quadrant.TopRight;
                    plotGate.QuadrantTag = this.GateMapping[constraint.LowerLeft];
                }
            }

            /// <summary>
            /// Sets the linear gates vertical segment tag based on constraint
            /// </summary>
            public void Visit(VerticalGateConstraint constraint)
            {
                //Handle mapping from constraints to quadrants
                #region Quadrants
                if (!this.QuadrantIdentifiers.ContainsKey(constraint))
                {
                    // The id for a vertical constraint comes from the shared counter, so segment
                    // ids and quadrant ids are distinct within one visitor.
                    this.QuadrantIdentifiers.Add(constraint, NextQuadIdentifier++);
                }
                #endregion

                // For a vertical constraint, the mapped plot gate must be a LinearPlotGate.
                LinearPlotGate plotGate =
                    this.GateMapping[this.TargetGate] as LinearPlotGate;
                // Both the Left and the Right gate of one constraint read the same SegmentId.
                plotGate.SegmentId = this.QuadrantIdentifiers[constraint];

                if (TargetGate == constraint.Left)
                {
                    plotGate.Segment = VerticalSegment.Left;
                    plotGate.SegmentTag = this.GateMapping[constraint.Left];

                }
                else if (TargetGate == constraint.Right)
                {
                    plotGate.Segment = VerticalSegment.Right;
                    plotGate.SegmentTag = this.GateMapping[constraint.Right];
                }
            }

            /// <summary>
            /// Sets only the quadrant fields. A staggered polygon's vertices are written by
            /// ApplyGatePoints in the polygonal visit.
            /// </summary>
            public void Visit(StaggeredGateConstraint constraint)
            {
                //Handle mapping from constraints to quadrants
                #region Quadrants
                if (!this.QuadrantIdentifiers.ContainsKey(constraint))
                {
                    this.QuadrantIdentifiers.Add(constraint, NextQuadIdentifier++);
                }
                #endregion

                PolygonPlotGate plotGate =
                    this.GateMapping[this.TargetGate] as PolygonPlotGate;

                // The same counter and first-visit rule give all gates of one staggered constraint
                // a shared QuadrantId.
                plotGate.QuadrantId = this.QuadrantIdentifiers[constraint];

                // Same diagonal pairing as the quadrant visit, with the target's plot gate cast to
                // PolygonPlotGate.
                if (TargetGate == constraint.LowerLeft)
                {
                    plotGate.Quadrant = Quadrant.BottomLeft;
                    plotGate.QuadrantTag = this.GateMapping[constraint.UpperRight];

                }
                else if (TargetGate == constraint.LowerRight)
                {
                    plotGate.Quadrant = Quadrant.BottomRight;
                    plotGate.QuadrantTag = this.GateMapping[constraint.UpperLeft];
                }
                else if (TargetGate == constraint.UpperLeft)
                {
                    plotGate.Quadrant = Quadrant.TopLeft;
                    plotGate.QuadrantTag = this.GateMapping[constraint.LowerRight];
                }
                else if (TargetGate == constraint.UpperRight)
                {
                    plotGate.Quadrant = Quadrant.TopRight;
                    plotGate.QuadrantTag = this.GateMapping[constraint.LowerLeft];
                }
            }
            #endregion
        }
    }
}
