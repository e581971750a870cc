using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    ///   Changes the points of an auto gate.
    /// </summary>
    [System.Serializable]
    internal class SetAutoGatePointsAction : BaseAction
    {
        #region Fields
        /// <summary>
        ///   Defines the worklist index used to identify the data set that this action is changing.
        /// </summary>
        private readonly int _worklistEntryIndex;

        /// <summary>
        ///   Defines the data set index that this action will change.
        /// </summary>
        private readonly int _childDataSetIndex;

        /// <summary>
        ///   Defines the name of the gate to change.
        /// </summary>
        private readonly string _gateName;

        /// <summary>
        /// Holds the new auto gate points
        /// </summary>
        private readonly PointM[] _newPoints;

        /// <summary>
        /// Stores the auto gate tool.
        /// </summary>
        private readonly AutoGateTool _autoGateTool;
        #endregion

        #region Properties

        /// <summary>
        ///   Gets a value describing what this action will do when executed.
        /// </summary>
        public override string Description
        {
            get
            {
                return "Change Auto Gate Points";
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref = "SetAutoGatePointsAction" /> class.
        /// </summary>
        /// <param name = "selection">A <see cref = "GateSelection" /> containing information about the gate that is being changed.</param>
        /// <param name = "pointList">Array of new auto gate points.</param>
        /// <param name="autoGateToolObject"><see cref="AutoGateTool"/> associated with the gate.</param>
        public SetAutoGatePointsAction(GateSelection selection, PointM[] pointList, AutoGateTool autoGateToolObject)
            : base(selection)
        {
            _autoGateTool = autoGateToolObject; 
            _worklistEntryIndex = selection.WorklistIndex;
            _childDataSetIndex = selection.DataSetIndex;
            _gateName = selection.FirstName;
            _newPoints = pointList;
        }
        #endregion

        #region Methods
        /// <summary>
        ///   Executes the change on the given model.
        /// </summary>
        /// <param name="model">The model that should be acted on.</param>
        protected override void Execute(IModel model)
        {
            var analysis = model as AnalysisModel;

            if (analysis == null)
            {
                // Any model that is not an analysis model is rejected as if it were null.
                throw new System.ArgumentNullException("model");
            }

            var gateSelection = Selection as GateSelection;
            // The data set is resolved by stored index through the selection's protocol at execute
            // time rather than holding a reference.
            var dataSetRef = gateSelection.GetProtocol(analysis).DataSetRefs.Find(_childDataSetIndex);
            var gates = analysis.Worklist[_worklistEntryIndex].Protocol.Gates.GetGatesIn(dataSetRef);

            // Only the first gate whose name matches ordinally is changed, because of the break at
            // the end.
            foreach (var gate in gates.Where(gate => string.CompareOrdinal(gate.Name, _gateName) == 0))
            {
                int prevCount = gate.Points.Count;
                double totalX = 0;
                double totalY = 0;

                foreach (PointM newPoint in _newPoints)
                {
                    totalX += newPoint.X;
                    totalY += newPoint.Y;
                    // New points are appended before old ones are removed, so the gate never
                    // passes through an empty point list while being replaced.
                    gate.Points.Add(newPoint);
                }

                for (int i = 0; i < prevCount; i++)
                {
                    // Removing from the front prevCount times drops exactly the original points,
                    // leaving only the new ones in order.
                    gate.Points.RemoveAt(0);
                }

                // Center is the mean of the new points; for (0,0) and (4,2) it is (2,1). An empty
                // point array gives a zero count, so the center becomes NaN.
                gate.CenterX = totalX / gate.Points.Count;
                gate.CenterY = totalY / gate.Points.Count;
                gate.AutoTool = _autoGateTool;
                break;
            }
        }

        /// <summary>
        ///   Determines whether or not this change should be allowed to coalesce
        ///   with the given action. Coalescing actions remove the need for the
        ///   given action to be added to the undo stack and allow multiple changes to be combined
        ///   into a single step.
        /// </summary>
        /// <param name="action">The action to coalesce with.</param>
        /// <returns><see langword="true" /> if the actions should coalesce, <see langword="false" /> if they should not.</returns>
        public override bool Coalesce(IAction action)
        {
            var otherAction = action as SetAutoGatePointsAction;
            // Only actions on the same selection coalesce, so repeated point edits on one gate
            // merge into one undo step.
            return otherAction != null && Selection.IsSameSelection(otherAction.Selection);
        }
        #endregion
    }
}
