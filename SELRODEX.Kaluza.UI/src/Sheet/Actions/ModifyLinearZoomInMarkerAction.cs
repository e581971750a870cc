/*
 * An undoable edit of linear zoom-in markers. It relies on the base class for the optional X0, X1
 * and Y values, the Normalize flag, the description field and StartsNewInteraction. Execute writes
 * the supplied values only to items that are LinearZoomInMarker, leaving null values unchanged.
 * With Normalize set, it swaps X0 and X1 on each item whose X0 is larger.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;
namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
	[Serializable]
	internal class ModifyLinearZoomInMarkerAction : BaseModifyLineTypeGateAction
	{
		public ModifyLinearZoomInMarkerAction(SELRODEX.Kaluza.UI.Common.Actions.ILinearCoordinatesSelection selection, double? x0, double? x1, double? y, bool startNewInteraction) : base(selection, x0, x1, y, startNewInteraction)
		{
			this._Description = Resources.Sheet_Action_ModifyZoomInMarker;
		}
		protected override void Execute(IModel model)
		{
			foreach (SELRODEX.Kaluza.Model.ILinearCoordinates current in base.Selection.GetILinearCoordinatesItems(model))
			{
				// Only zoom-in markers receive the new coordinates; other linear-coordinate items
				// in the selection skip this block.
				if (current is SELRODEX.Kaluza.Model.LinearZoomInMarker)
				{
					if (this.X0.HasValue)
					{
						current.X0 = (double)this.X0;
					}
					if (this.X1.HasValue)
					{
						current.X1 = (double)this.X1;
					}
					if (this.Y.HasValue)
					{
						current.Y = (double)this.Y;
					}
				}
				// This check sits outside the marker test, so it applies to every item returned by
				// the selection. Example: X0 = 8 and X1 = 3 become X0 = 3 and X1 = 8.
				if (this.Normalize && current.X0 > current.X1)
				{
					double x = current.X0;
					current.X0 = current.X1;
					current.X1 = x;
				}
			}
		}
		public override bool Coalesce(IAction action)
		{
			var item = action as ModifyLinearZoomInMarkerAction;
			// Merges only with another zoom-in marker action whose own StartsNewInteraction is
			// false and whose selection matches through IsSameSelection.
			return item != null && !item.StartsNewInteraction && base.Selection.IsSameSelection(item.Selection);
		}
	}
}
