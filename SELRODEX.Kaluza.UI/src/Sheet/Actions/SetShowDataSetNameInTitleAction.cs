/*
 * Sets whether the data set name appears in the titles of the selected sheet items. Execute
 * resolves the selection against the analysis model and updates only the items that implement
 * IDisplaysEvents.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
	[Serializable]
	public class SetShowDataSetNameInTitleAction : BaseAction
	{               
		/// <summary>
		/// Exposes the base selection as the SheetItemSelection that was handed to the constructor.
		/// </summary>
		public new SheetItemSelection Selection {get { return (SheetItemSelection)base.Selection; } }

		private bool _Show;

		public SetShowDataSetNameInTitleAction(SheetItemSelection selection, bool show) : base(selection)
		{
			_Show = show;
		}

		public override string Description
		{
			get { return Properties.Resources.Sheet_SetShowDataSetNameInTitleActionDescription; }
		}

		protected override void Execute(IModel model)
		{
			// OfType skips selected items without IDisplaysEvents, so they are left as they are.
			foreach (IDisplaysEvents item in Selection.GetSheetItems((AnalysisModel)model).OfType<IDisplaysEvents>())
			{
				item.ShowDataSetNameInTitle = _Show;
			}
		}
	}
}
