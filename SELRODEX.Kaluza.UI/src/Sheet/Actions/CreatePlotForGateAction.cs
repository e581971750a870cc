/*
 * Creates a plot on the selected sheet that displays one chosen gate. Execute resolves the gate
 * and its protocol and then calls gate.Accept(this), which runs the Visit overload for the gate's
 * concrete type. Elliptical, polygonal and rectangular gates get a scatter plot, linear gates get
 * a histogram, and the three radar gate types get a radar plot. Each Visit appends the new item to
 * the protocol's selected sheet and stores its node in AddedNode, which Execute then prepares. The
 * _Protocol and AddedNode fields hold values only while Execute runs.
 */
using System;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Create a plot for gate action
    /// </summary>
    [Serializable]
    public class CreatePlotForGateAction : BaseAction, IGateVisitor
    {
        /// <summary>
        /// The Protocol. Only used while performing
        /// </summary>
        [NonSerialized]
        private Protocol _Protocol;

        /// <summary>
        /// The gate selection
        /// </summary>
        private GateSelection GateSelection;

        /// <summary>
        /// The node in the sheet item model that is being added
        /// </summary>
        [NonSerialized]
        private SheetItemNode AddedNode;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreatePlotForGateAction"/> class.
        /// </summary>
        public CreatePlotForGateAction(GateSelection selection)
            : base(selection)
        {
            // Execute later resolves the gate with GetSingleGate, so a selection with zero gates
            // or with several gates is rejected here, when the action is built.
            if (selection.Count != 1)
            {
                throw new ArgumentOutOfRangeException("selection", "Must use a selection with only one gate");
            }

            GateSelection = selection;
        }

        /// <inheritdoc />
        public override string Description
        {
            get
            {
                // The selection's first gate name is inserted into the localized format string.
                return string.Format(CultureInfo.CurrentCulture, Resources.CreatePlotForGateActionDescription, GateSelection.FirstName);
            }
        }

        /// <inheritdoc />
        protected override void Execute(IModel model)
        {
            Gate gate = GateSelection.GetSingleGate(model);
            Protocol protocol = GateSelection.GetProtocol(model);
            // CanAppend returns null when a new item can be added. Any message it returns is
            // thrown before a plot is created, so the sheet is left unchanged.
            KaluzaMessage message = protocol.Sheets.SelectedSheet.CanAppend();
            if (message != null)
            {
                throw new KaluzaException(message);
            }

            // The Visit methods read _Protocol, so it must be set before Accept dispatches to
            // them. Each Visit leaves the node it appended in AddedNode for the steps that follow.
            _Protocol = protocol;
            gate.Accept(this);
            protocol.Sheets.SelectedSheet.ReplaceSheetItemSelection(AddedNode, gate, null);

            AddNewSheetItemAction.PrepareSheetItem(protocol.Sheets.SelectedSheet, AddedNode, null, false, model);
            // Both fields are cleared so that the action does not keep a reference to the model
            // after it has run.
            _Protocol = null;
            AddedNode = null;
        }

        /// <summary>
        /// Configure a scatter plot to show a gate
        /// </summary>
        /// <param name="gate">The Gate</param>
        private void ConfigureScatterPlot(Gate gate)
        {
            // Axes[0] becomes the X axis and Axes[1] becomes the Y axis. A gate with any other
            // axis count throws before anything is appended.
            if (gate.Axes.Count != 2)
            {
                throw new InvalidOperationException("gates on scatter plots must have exactly 2 axes");
            }

            AddedNode = _Protocol.Sheets.SelectedSheet.Append(new ScatterPlotSheetItem());
            ScatterPlotSheetItem item = AddedNode.Item as ScatterPlotSheetItem;
            item.DataSetRef = gate.DataSetRef;
            item.InputGate = gate.InputGate;

            item.XAxis.Measurement = gate.Axes[0].Measurement;
            item.XAxis.Scale = gate.Axes[0].Scale;

            item.YAxis.Measurement = gate.Axes[1].Measurement;
            item.YAxis.Scale = gate.Axes[1].Scale;

            // The gate is added first. Gates that share a hinged, staggered or quadrant constraint
            // with it are then added, but the gate itself is skipped. For example, a quadrant
            // constraint over four gates makes all four of them visible on the new plot.
            item.VisibleGates.Add(gate);
            foreach (GateConstraint constraint in gate.Constraints)
            {
                HingedGateConstraint hgc = constraint as HingedGateConstraint;

                if (hgc != null)
                {
                    foreach (Gate g in hgc.Gates)
                    {
                        if (g != gate)
                        {
                            item.VisibleGates.Add(g);
                        }
                    }
                }

                StaggeredGateConstraint sgc = constraint as StaggeredGateConstraint;

                if (sgc != null)
                {
                    foreach (Gate g in sgc.Gates)
                    {
                        if (g != gate)
                        {
                            item.VisibleGates.Add(g);
                        }
                    }
                }
                
                QuadrantGateConstraint qgc = constraint as QuadrantGateConstraint;

                if (qgc != null)
                {
                    foreach (Gate g in qgc.Gates)
                    {
                        if (g != gate)
                        {
                            item.VisibleGates.Add(g);
                        }
                    }
                }
            }

            // The data set name appears in the plot title unless the protocol's owner has the
            // Single container type.
            item.ShowDataSetNameInTitle = _Protocol.Owner.ContainerType != ContainerType.Single;
        }

        private void ConfigureRadarPlot(Gate gate)
        {
            // One radar axis is added for each gate axis, in the same order, copying its
            // measurement, scale, angle and length. Only the gate itself is made visible, because
            // constraints are not scanned here.
            AddedNode = _Protocol.Sheets.SelectedSheet.Append(new RadarPlotSheetItem());
            RadarPlotSheetItem plotSheetItem = AddedNode.Item as RadarPlotSheetItem;
            plotSheetItem.DataSetRef = gate.DataSetRef;
            plotSheetItem.InputGate = gate.InputGate;

            foreach (GateAxis gateAxis in gate.Axes)
            {
                RadarPlotAxis newAxis = plotSheetItem.Axes.Add(gateAxis.Measurement, gateAxis.Scale);
                newAxis.Angle = gateAxis.Angle;
                newAxis.Length = gateAxis.Length;
            }

            plotSheetItem.VisibleGates.Add(gate);
            plotSheetItem.ShowDataSetNameInTitle = _Protocol.Owner.ContainerType != ContainerType.Single;
        }

        /// <inheritdoc />
        public void Visit(BooleanGate gate)
        {
            // Boolean gates have no plot form, so Execute fails with this exception for them.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public void Visit(EllipticalGate gate)
        {
            // Elliptical, polygonal and rectangular gates all share the two-axis scatter plot
            // setup.
            ConfigureScatterPlot(gate);
        }

        /// <inheritdoc />
        public void Visit(LinearGate gate)
        {
            // A linear gate becomes a histogram on the gate's X measurement and X scale. Gates
            // linked to it by a vertical constraint are shown as well.
            AddedNode = _Protocol.Sheets.SelectedSheet.Append(new HistogramPlotSheetItem());
            HistogramPlotSheetItem item = AddedNode.Item as HistogramPlotSheetItem;
            item.DataSetRef = gate.DataSetRef;
            item.InputGate = gate.InputGate;

            item.Axis.Measurement = gate.XMeasurement;
            item.Axis.Scale = gate.XScale;

            item.VisibleGates.Add(gate);
            foreach (GateConstraint constraint in gate.Constraints)
            {
                VerticalGateConstraint vgc = constraint as VerticalGateConstraint;

                if (vgc != null)
                {
                    foreach (Gate g in vgc.Gates)
                    {
                        if (g != gate)
                        {
                            item.VisibleGates.Add(g);
                        }
                    }
                }
            }

            item.ShowDataSetNameInTitle = _Protocol.Owner.ContainerType != ContainerType.Single;
        }

        /// <inheritdoc />
        public void Visit(PolygonalGate gate)
        {
            ConfigureScatterPlot(gate);
        }

        /// <inheritdoc />
        public void Visit(RadarEllipticalGate gate)
        {
            // All three radar gate types share the radar plot setup, which copies every axis of
            // the gate.
            ConfigureRadarPlot(gate);
        }

        /// <inheritdoc />
        public void Visit(RadarPolygonalGate gate)
        {
            ConfigureRadarPlot(gate);
        }

        /// <inheritdoc />
        public void Visit(RadarRectangularGate gate)
        {
            ConfigureRadarPlot(gate);
        }

        /// <inheritdoc />
        public void Visit(RectangularGate gate)
        {
            ConfigureScatterPlot(gate);
        }
    }
}
