/*
 * Sets whether the input gate name appears in the titles of the selected sheet items. Execute
 * resolves the selection against the analysis model and changes only the items that implement
 * IDisplaysGatedEvents.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
	[Serializable]
	public class SetShowInputGateNameInTitleAction : BaseAction
	{               
		/// <summary>
		/// Returns the base selection as the SheetItemSelection passed in at construction.
		/// </summary>
		public new SheetItemSelection Selection {get { return (SheetItemSelection)base.Selection; } }

		private bool _Show;

		public SetShowInputGateNameInTitleAction(SheetItemSelection selection, bool show) : base(selection)
		{
			_Show = show;
		}

		public override string Description
		{
			get { return Properties.Resources.Sheet_SetShowInputGateNameInTitleActionDescription; }
		}

		protected override void Execute(IModel model)
		{
			// Selected items without IDisplaysGatedEvents are filtered out and stay unchanged.
			foreach (IDisplaysGatedEvents item in Selection.GetSheetItems((AnalysisModel)model).OfType<IDisplaysGatedEvents>())
			{
				item.ShowInputGateNameInTitle = _Show;
			}
		}
	}
}
