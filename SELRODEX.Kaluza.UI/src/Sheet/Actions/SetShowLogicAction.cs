/*
 * Turns the logic display on or off for the selected statistics sheet items. Execute resolves the
 * selection against the analysis model and sets ShowLogic on each StatisticsSheetItem.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
	[Serializable]
	public class SetShowLogicAction : BaseAction
	{               
		/// <summary>
		/// Returns the base selection as the SheetItemSelection given to the constructor.
		/// </summary>
		public new SheetItemSelection Selection {get { return (SheetItemSelection)base.Selection; } }

		private bool _ShowLogic;

		public SetShowLogicAction(SheetItemSelection selection, bool showLogic) : base(selection)
		{
			_ShowLogic = showLogic;
		}

		public override string Description
		{
			get { return Properties.Resources.Sheet_SetShowLogicActionDescription; }
		}

		protected override void Execute(IModel model)
		{
			// OfType drops selected items that are not StatisticsSheetItem, so in a mixed
			// selection only the statistics items change.
			foreach (var item in Selection.GetSheetItems((AnalysisModel)model).OfType<StatisticsSheetItem>())
			{
				item.ShowLogic = _ShowLogic;
			}
		}
	}
}
