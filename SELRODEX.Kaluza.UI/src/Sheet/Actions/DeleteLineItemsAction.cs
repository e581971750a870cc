/*
 * Deletes the selected line, arrow and rectangle items from their owners. The description starts
 * as a generic shape message. Execute ORs together the type of every deleted item and then passes
 * the result to UpdateDescriptionByTypes, which replaces the text with a type-specific message
 * when the combined value matches a single type.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    class DeleteLineItemsAction : BaseAction
    {
        string _Description;

        public DeleteLineItemsAction(LineItemSelection selection)
            : base(selection)
        {
            _Description = Properties.Resources.Sheet_DeleteShapeActionDescription;
        }

        public override string Description
        {
            get { return _Description; }
        }

        public LineItemSelection Selection
        {
            get { return (LineItemSelection)base.Selection; }
        }

        /// <summary>
        /// Update description according element type
        /// </summary>
        /// <param name="lineTypes">Deleted element types</param>
        void UpdateDescriptionByTypes(int lineTypes)
        {
            // Only a combined value equal to one case changes the text. Any other value, including
            // 0 when nothing was deleted, keeps the previous description.
            switch (lineTypes)
            {
                case (int)LineItemType.LineItem:
                    _Description = Properties.Resources.Sheet_DeleteLineActionDescription;
                    break;
                case (int)LineItemType.ArrowItem:
                    _Description = Properties.Resources.Sheet_DeleteArrowActionDescription;
                    break; 
                case (int)LineItemType.RectangleItem:
                    _Description = Properties.Resources.Sheet_DeleteRectangleActionDescription;
                    break;
            }       
        }

        protected override void Execute(IModel model)
        {
            // The accumulator starts at 0 so that it holds only the types of items deleted in this
            // run.
            int lineType = 0;
            foreach (LineItem lineItem in Selection.GetLines(model))
            {
                // The type is read before the item is removed from its owner.
                lineType |= (int)lineItem.LineType;
                lineItem.Owner.Remove(lineItem);
            }
            UpdateDescriptionByTypes(lineType);
        }
    }
}
