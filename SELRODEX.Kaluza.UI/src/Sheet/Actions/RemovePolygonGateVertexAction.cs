/*
 * Deletes one vertex, chosen by index, from the point list of every gate in the selection.
 */
using System;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class RemovePolygonGateVertexAction : BaseAction
    {
        private readonly int _vertexIndex;

        public new GateSelection Selection
        {
            get { return (GateSelection)base.Selection; }
        }

        public RemovePolygonGateVertexAction(GateSelection selection, int vertexIndex)
            : base(selection)
        {
            _vertexIndex = vertexIndex;
        }

        public override string Description
        {
            get
            {
                // The description names only the first selected gate, even when several gates are
                // selected.
                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_Action_ModifyPolygonGateVertex, Selection.GateNames.First());
            }
        }

        protected override void Execute(IModel model)
        {
            var gates = Selection.GetGates(model);

            foreach (var gate in gates)
            {
                // The same index is removed from every gate, so it must be in range for each of
                // them. RemoveAt shifts all later points down by one.
                gate.Points.RemoveAt(_vertexIndex);
                gate.Points[0] = gate.Points[0];
            }
        }
    }
}
