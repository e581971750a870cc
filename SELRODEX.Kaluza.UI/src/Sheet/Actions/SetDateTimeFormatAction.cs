/*
 * Sets the date-time format of every date-time sheet item in a selection. Each item is then
 * re-sized to fit and asked to stay within its sheet, and finally the sheet's layer values are
 * refreshed.
 */
using System;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetDateTimeFormatAction: BaseAction
    {
        DateTimeFormat _Format;
        public SetDateTimeFormatAction(SheetItemSelection selection, DateTimeFormat format)
			: base(selection)
		{
			_Format = format;
		}

        public override string Description
        {
            get
            {
                // Built on every read from the current culture and the format's description text.
                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_SetDateTimeFormatActionDescription, _Format.Description());
            }
        }

        public SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }

        protected override void Execute(SELRODEX.Kaluza.Core.IModel model)
        {
			foreach (DateTimeSheetItem item in Selection.GetSheetItems((AnalysisModel)model).OfType<DateTimeSheetItem>())
			{
                item.DateTimeFormat = _Format;
                // A new format changes the text, so the size is re-estimated before the owning
                // sheet constrains the item's position with that new size.
                item.Size = DateTimeFormatUtilities.EstimateSize(item);
                item.Owner.Sheet.ConstrainItemPosition(item);
            }

            // Runs once after the loop, when every item already has its new size and position.
            SetSheetItemsLayerAction.UpdateLayerValues(Selection.GetSheet(model), model);
        }
    }
}
