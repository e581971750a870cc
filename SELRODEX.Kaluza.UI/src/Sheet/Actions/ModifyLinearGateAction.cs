/*
 * Applies optional X0, X1 and Y values to each item in a linear-coordinates selection, leaving a
 * value unchanged when its argument is null. Linear gates convert X from logical to world units
 * when the selection is a gate selection, and overlay markers take the values as given. Afterwards
 * any item, including one of another type, may have its ends swapped by Normalize.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;
namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
	[Serializable]
	public class ModifyLinearGateAction : BaseModifyLineTypeGateAction
	{
		public ModifyLinearGateAction(SELRODEX.Kaluza.UI.Common.Actions.ILinearCoordinatesSelection selection, double? x0, double? x1, double? y, bool startNewInteraction) : base(selection, x0, x1, y, startNewInteraction)
		{
		}
		protected override void Execute(IModel model)
		{
			// Only a gate selection holds logical coordinates needing world conversion; other
			// selections store X values as given.
			var isGateSelection = base.Selection is SELRODEX.Kaluza.UI.Common.Actions.GateSelection;
			foreach (SELRODEX.Kaluza.Model.ILinearCoordinates current in base.Selection.GetILinearCoordinatesItems(model))
			{
				if (current is SELRODEX.Kaluza.Model.LinearGate)
				{
                    // The gate's first axis is read even for other selections, where the
                    // conversion goes unused.
                    var xAxis = (current as LinearGate).Axes[0];
                    if (this.X0.HasValue)
					{
						current.X0 = (isGateSelection ? xAxis.LogicalToWorld((double)this.X0) : ((double)this.X0));
					}
					if (this.X1.HasValue)
					{
						current.X1 = (isGateSelection ? xAxis.LogicalToWorld((double)this.X1) : ((double)this.X1));
					}
					if (this.Y.HasValue)
					{
						// Y is never converted, whatever the selection.
						current.Y = (double)this.Y;
					}
				}
				else
				{
					// Items of any other type receive no values here but still reach the Normalize
					// swap below.
					if (current is SELRODEX.Kaluza.Model.OverlayMarker)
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
				}
				// With Normalize set, reversed ends are swapped, e.g. X0 5 and X1 2 become 2 and
				// 5.
				if (this.Normalize && current.X0 > current.X1)
				{
					double x = current.X0;
					current.X0 = current.X1;
					current.X1 = x;
				}
			}
		}
		/// <summary>
		/// Only a later linear edit on the same selection merges, and only when that incoming
		/// action does not start a new interaction.
		/// </summary>
		public override bool Coalesce(IAction action)
		{
			var item = action as ModifyLinearGateAction;
			return item != null && !item.StartsNewInteraction && base.Selection.IsSameSelection(item.Selection);
		}
	}
}
