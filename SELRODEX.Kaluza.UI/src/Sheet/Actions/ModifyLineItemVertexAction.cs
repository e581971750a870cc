/*
 * An undoable edit that writes one fixed pair of endpoints onto every line-like item in a line
 * selection. Execute copies the stored coordinates and ORs together the line types it touched. It
 * then narrows the generic shapes description to a line, arrow or rectangle description when the
 * combined type matches exactly one of those. Coalesce merges a following edit on the same
 * selection unless that edit starts a new interaction.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class ModifyLineItemVertexAction : BaseAction, IPlotItemModificationAction
    {
        #region Constructors

        public ModifyLineItemVertexAction(LineItemSelection selection, bool newInteraction, double x0, double y0, double x1, double y1)
            :base(selection)
        {
            _StartsNewInteraction = newInteraction;
            // Generic text until Execute runs. Only then can UpdateDescriptionByTypes replace it
            // with a type-specific one.
            _Description = Properties.Resources.Sheet_Action_ModifyShapes_Description;
            X0 = x0;
            Y0 = y0;
            X1 = x1;
            Y1 = y1;
        }

        #endregion
        public override string Description
        {
            get { return _Description; }
        }

        public new LineItemSelection Selection
        {
            get { return base.Selection as LineItemSelection; }
        }

        #region Ugly?
        public bool StartsNewInteraction
        {
            get { return _StartsNewInteraction; }
        }

        #endregion

        /// <summary>
        /// Compares the OR of all touched types with each single type value. Example: if every
        /// selected item is an arrow, the OR equals ArrowItem and the arrow text is used. Any
        /// combination equal to none of the three leaves the existing description in place.
        /// </summary>
        private void UpdateDescriptionByTypes(int lineTypes)
        {
            if ((int)LineItemType.LineItem == lineTypes)
            {
                _Description = Properties.Resources.Sheet_Action_ModifyLine_Description;
            }
            else if ((int)LineItemType.ArrowItem == lineTypes)
            {
                _Description = Properties.Resources.Sheet_Action_ModifyArrow_Description;
            }
            else if ((int)LineItemType.RectangleItem == lineTypes)
            {
                _Description = Properties.Resources.Sheet_Action_ModifyRectangle_Description;
            }
        }

        protected override void Execute(IModel model)
        {
            int lineTypes = 0;
            foreach (var line in Selection.GetLines(model))
            {
                line.X0 = this.X0;
                line.Y0 = this.Y0;

                line.X1 = this.X1;
                line.Y1 = this.Y1;
                // The types are combined as integer flags, so a mixed selection yields a value
                // that matches no single type.
                lineTypes |= (int)line.LineType;
            }
            UpdateDescriptionByTypes(lineTypes);
        }

        public override bool Coalesce(IAction action)
        {
            ModifyLineItemVertexAction item = action as ModifyLineItemVertexAction;
            // Checks the incoming action's interaction flag and compares selections through
            // IsSameSelection.
            return item != null && !item.StartsNewInteraction && Selection.IsSameSelection(item.Selection);
        }

        private string _Description;
        private bool _StartsNewInteraction;
        private double X0;
        private double Y0;
        private double X1;
        private double Y1;
    }
}
