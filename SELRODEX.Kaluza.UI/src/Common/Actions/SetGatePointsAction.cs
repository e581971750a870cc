using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// Replaces the points of the selected gate.
    /// </summary>
    [Serializable]
    internal class SetGatePointsAction : BaseAction
    {
        #region fields
        int WorklistEntryIndex;
        int ChildDataSetIndex;
        string GateName;
        PointM[] PointList;
        #endregion fields

        #region methods

        #region properties
        /// <summary>
        /// Gets the description of this action
        /// </summary>
        public override string Description
        {
            get { return "Change Gate Points"; }
        }
        #endregion properties

        #region constructors
        /// <summary>
        /// Constructor for a SetGatePointsAction
        /// </summary>
        /// <param name="selection">The selection that identifies what will be reset on Execute.</param>
        /// <param name="pointList">The new points the gate will be set to</param>
        public SetGatePointsAction(GateSelection selection, PointM[] pointList)
            : base(selection)
        {
            // Stash away the ID of the object before it enters undo land
            this.WorklistEntryIndex = selection.WorklistIndex;
            this.ChildDataSetIndex = selection.DataSetIndex;
            this.GateName = selection.FirstName;
            // The array is stored by reference, so later changes to it by the caller change what
            // Execute applies.
            this.PointList = pointList;
        }
        #endregion constructors

        /// <summary>
        /// Instructs the action to perform as it was intended to.
        /// </summary>
        /// <param name="model">the model the action is to perform upon.</param>
        protected override void Execute(IModel model)
        {
            AnalysisModel analysisModel = model as AnalysisModel;

            if (analysisModel == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            GateSelection gs = Selection as GateSelection;
            DataSetRef dsRef = gs.GetProtocol(analysisModel).DataSetRefs.Find(this.ChildDataSetIndex);

            foreach (Gate g in analysisModel.Worklist[WorklistEntryIndex].Protocol.Gates.GetGatesIn(dsRef))
            {
                // The gate name is matched ordinally (exact case), unlike the auto-gate actions.
                if (string.CompareOrdinal(g.Name, this.GateName) == 0)
                {
                    // The new points are appended before the old ones are removed, so the gate
                    // always holds points during the change.
                    int oldGatePointCount = g.Points.Count;

                    foreach (var pt in this.PointList)
                    {
                        g.Points.Add(pt);
                    }

                    // The call to the Points setter only applies to the newly added points
                    // so need to manually remove the old points.
                    for (int i = 0; i < oldGatePointCount; ++i)
                    {
                        g.Points.RemoveAt(0);
                    }

                    break;
                }

            }
        }

        #endregion methods

        #region overriden methods

        /// <summary>
        /// Determines if an action can be folded into this one.
        /// </summary>
        /// <param name="action">action to test</param>
        /// <returns>true if action accepted</returns>
        public override bool Coalesce(IAction action)
        {
            SetGatePointsAction other = action as SetGatePointsAction;

            // Successive point edits on the same selection collapse into one undo step.
            return other != null && this.Selection.IsSameSelection(
              other.Selection);
        }
        #endregion
    }
}
