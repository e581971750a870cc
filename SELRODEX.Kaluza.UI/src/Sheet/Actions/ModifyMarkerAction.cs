/*
 * Writes optional X0, X1 and Y values into every linear-coordinates item of a selection, keeping
 * any coordinate given as null, and may reorder the X ends.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class ModifyMarkerAction : BaseModifyLineTypeGateAction
    {
        public ModifyMarkerAction(ILinearCoordinatesSelection selection, double? x0, double? x1, double? y, bool startNewInteraction) : base(selection, x0, x1, y, startNewInteraction)
        {
        }

        protected override void Execute(IModel model)
        {
            foreach (ILinearCoordinates item in Selection.GetILinearCoordinatesItems(model))
            {
                if (this.X0.HasValue == true)
                    item.X0 = this.X0.Value;
                if (this.X1.HasValue == true)
                    item.X1 = this.X1.Value;
                if (this.Y.HasValue == true)
                    item.Y = this.Y.Value;

                // With Normalize set, the swap runs after the new values are written, so X0 = 5
                // and X1 = 2 end as X0 = 2 and X1 = 5.
                if (this.Normalize == true && item.X0 > item.X1)
                {
                    double swap = item.X0;
                    item.X0 = item.X1;
                    item.X1 = swap;
                }
            }
        }

        /// <summary>
        /// Compares only the type, the interaction flag and the selection, never the coordinate
        /// values.
        /// </summary>
        public override bool Coalesce(IAction action)
        {
            ModifyMarkerAction modify = action as ModifyMarkerAction;
            return modify != null
                && modify.StartsNewInteraction == false
                && Selection.IsSameSelection(modify.Selection);
        }
    }
}
