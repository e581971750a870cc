/*
 * An undoable edit that sets the label offset of the selected gates or of the selected overlay
 * markers. The action acts as its own gate visitor: each gate accepts it, and the matching Visit
 * writes a new offset point. A Boolean gate throws. When the selection is not a GateSelection,
 * Execute treats it as an OverlayMarkerSelection and sets each marker's offset directly.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class ModifyGateLabelPositionAction : BaseAction, IGateVisitor
    {
        #region Constructors

        public ModifyGateLabelPositionAction(ISelection selection, bool newInteraction, double offsetX, double offsetY)
            : base(selection)
        {
            LabelOffsetX = offsetX;
            LabelOffsetY = offsetY;
            StartsNewInteraction = newInteraction;
        }
        #endregion

        public override string Description
        {
            get { return Properties.Resources.Sheet_Action_ModifyGateLabelPosition; }
        }

        /// <summary>
        /// Null unless the selection is a GateSelection; Execute uses this to choose the gate
        /// branch.
        /// </summary>
        public GateSelection GateSelection
        {
            get { return Selection as GateSelection; }
        }

        public OverlayMarkerSelection OverlayMarkerSelection
        {
            get { return Selection as OverlayMarkerSelection; }
        }

        #region Action Members

        protected override void Execute(IModel model)
        {
            // The gate branch takes priority, and the marker branch runs only when the selection
            // is not a GateSelection.
            if (GateSelection != null)
            {
                foreach (var gate in GateSelection.GetGates(model))
                {
                    gate.Accept(this);
                }
            }
            else
            {
                foreach (var marker in OverlayMarkerSelection.GetMarkers(model))
                {
                    // A fresh PointM is created for each marker, so no two markers share one
                    // offset instance.
                    marker.LabelOffset = new PointM(LabelOffsetX, LabelOffsetY);
                }
            }
        }

        public override bool Coalesce(IAction action)
        {
            ModifyGateLabelPositionAction item = action as ModifyGateLabelPositionAction;
            // Merges a following label move on the same selection unless that move starts a new
            // interaction.
            return item != null && !item.StartsNewInteraction && Selection.IsSameSelection(item.Selection);
        }
        #endregion

        #region IGateVisitor Members

        /// <summary>
        /// Boolean gates have no label offset here, so visiting one throws
        /// InvalidOperationException and stops Execute.
        /// </summary>
        public void Visit(BooleanGate gate)
        {
            throw new InvalidOperationException();
        }

        public void Visit(EllipticalGate gate)
        {
            gate.LabelOffset = new PointM(LabelOffsetX, LabelOffsetY);
        }

        public void Visit(LinearGate gate)
        {
            gate.LabelOffset = new PointM(LabelOffsetX, LabelOffsetY);
        }

        public void Visit(PolygonalGate gate)
        {
            gate.LabelOffset = new PointM(LabelOffsetX, LabelOffsetY);
        }

        public void Visit(RadarEllipticalGate gate)
        {
            gate.LabelOffset = new PointM(LabelOffsetX, LabelOffsetY);
        }

        public void Visit(RadarPolygonalGate gate)
        {
            gate.LabelOffset = new PointM(LabelOffsetX, LabelOffsetY);
        }

        public void Visit(RadarRectangularGate gate)
        {
            gate.LabelOffset = new PointM(LabelOffsetX, LabelOffsetY);
        }

        public void Visit(RectangularGate gate)
        {
            gate.LabelOffset = new PointM(LabelOffsetX, LabelOffsetY);
        }
        #endregion

        private double LabelOffsetX;
        private double LabelOffsetY;
        /// <summary>
        /// Set once in the constructor and read on the incoming action in Coalesce.
        /// </summary>
        private bool StartsNewInteraction;
    }
}
