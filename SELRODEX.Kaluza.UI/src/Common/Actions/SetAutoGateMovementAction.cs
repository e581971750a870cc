/*
 * Applies a new auto-gate tracking value to one gate and rebuilds its outline from the auto tool.
 * Execute sets the coefficient and converts the gate's centre to logical coordinates. It then asks
 * the auto tool for dot-cluster points (polygonal gates) or histogram-cluster points (linear
 * gates), converts them back to world coordinates and swaps them into the gate with the matching
 * name. Coalesce merges repeated changes on the same selection into one action.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    [Serializable]
    class SetAutoGateMovementAction : BaseAction
    {
        #region fields

        //Use these instead of serializing target
        readonly string _gateName;
        readonly int _movement;
        readonly GateSelection _selectedGate;

        #endregion

        #region properties

        public override string Description
        {
            get {
                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Common_SetAutoGateMovement,_gateName);
            }
        }

        #endregion properties

        #region methods

        protected override void Execute(
            IModel model)
        {
            // Get the gate
            Gate gate = _selectedGate.GetSingleGate(model);

            // The coefficient is set before the centre check, so a gate without both centre values
            // still gets the new value but keeps its points.
            gate.AutoTool.TrackingCoefficient = _movement;

            // Scale factor between logical coordinates and the auto tool's grid: multiplied in on
            // the way in, divided out on the way back.
            double logicalCoEfficientResolution = gate.AutoTool.Resolution / Constants.MaximumLogicalValue; 

            if (!(gate.CenterX.HasValue && gate.CenterY.HasValue))
                return;

            double logicalCenterX = gate.Axes[0].WorldToLogical(gate.CenterX.Value);
            logicalCenterX *= logicalCoEfficientResolution;

            List<PointM> gatePoints = new List<PointM>();

            if (gate is PolygonalGate)
            {
                // Y is flipped against the logical maximum, so logical 0 becomes the maximum and
                // the maximum becomes 0.
                double logicalCenterY = Constants.MaximumLogicalValue - gate.Axes[1].WorldToLogical(gate.CenterY.Value);
                logicalCenterY *= logicalCoEfficientResolution;

                // Arguments go Y first, then X; accordingly each returned point's Y becomes the
                // world X, and its X, unscaled and flipped back, becomes the world Y.
                PointM[] autoPoints = gate.AutoTool.GetGatePointsForDotCluster(logicalCenterY, logicalCenterX);
                if (autoPoints == null || autoPoints.Length == 0)
                    return;

                foreach (PointM p in autoPoints)
                {
                    double worldX = gate.Axes[0].LogicalToWorld(p.Y / logicalCoEfficientResolution);
                    double worldY = gate.Axes[1].LogicalToWorld(Constants.MaximumLogicalValue - p.X / logicalCoEfficientResolution);

                    gatePoints.Add(new PointM(worldX, worldY));
                }
            }
            else if (gate is LinearGate)
            {
                // The centre is the logical midpoint of the first two points' X, so the gate needs
                // at least two points.
                double logicalX0 = gate.Axes[0].WorldToLogical(gate.Points[0].X);
                double logicalX1 = gate.Axes[0].WorldToLogical(gate.Points[1].X);
                double logicalCenter = (logicalX0 + logicalX1) / 2;
                
                // No resolution scaling here: the centre goes in as a logical value, returned X
                // values are converted straight to world, and every new point keeps the gate's
                // CenterY.
                PointM[] autoPoints = gate.AutoTool.GetGatePointsForHistCluster(logicalCenter, gate.CenterY.Value);
                if (autoPoints == null || autoPoints.Length == 0)
                    return;

                foreach (PointM p in autoPoints)
                {
                    double worldX = gate.Axes[0].LogicalToWorld(p.X);

                    gatePoints.Add(new PointM(worldX, gate.CenterY.Value));
                }
            }

            int datasetindex = _selectedGate.DataSetIndex;
            int worklistindex = _selectedGate.WorklistIndex;

            DataSetRef dsRef = _selectedGate.GetProtocol(model).DataSetRefs.Find(datasetindex);

            AnalysisModel _amodel = model as AnalysisModel;

            if (_amodel == null)
                return;

            IEnumerable<Gate> gatesinset = _amodel.Worklist[worklistindex].Protocol.Gates.GetGatesIn(dsRef);

            foreach(Gate g in gatesinset)
            {
                if(String.Compare(g.Name, _gateName, true, CultureInfo.CurrentCulture)== 0 )
                {

                    // Clean old points
                    int pointToDelete = g.Points.Count;
                    // New points are appended first, then the old count is removed from the front;
                    // with 4 old and 6 new the list grows to 10, and four RemoveAt(0) calls leave
                    // only the 6 new points in order.
                    foreach (PointM p in gatePoints)
                    {
                        g.Points.Add(p);
                    }

                    for (int i = 0; i < pointToDelete; i++)
                    {
                        g.Points.RemoveAt(0);
                    }

                    break;
                }
            }
       
        }

        #endregion methods

        #region constructors

        public SetAutoGateMovementAction(
           GateSelection selection, int iMovementValue)
            : base(selection)
        {

            // Only the first gate name is kept, so the action changes one gate even when the
            // selection holds several.
            _gateName = selection.FirstName;
            _movement = iMovementValue;
            _selectedGate = selection;
        }

        #endregion constructors

        #region overriden methods

        /// <summary>
        /// Determines if an action can be folded into this one.
        /// </summary>
        /// <param name="action">action to test</param>
        /// <returns>true if action accepted</returns>
        public override bool Coalesce(
            IAction action)
        {
                SetAutoGateMovementAction other =
                action as SetAutoGateMovementAction;

            // Selections match when worklist index, data set index and ordered gate names all
            // agree.
            return other != null &&
                this.Selection.IsSameSelection(other.Selection);
        }
        #endregion
    }
}
