/*
 * Turns the cell cycle statistics display on or off for the selected sheet items. Execute resolves
 * the stored selection against the analysis model and sets ShowCellCycleStatistics on each item,
 * handled as a CellCyclePlotSheetItem.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
	[Serializable]
	class SetShowCellCycleStatisticAction : BaseAction
	{
		private SheetItemSelection _Selection;
		private bool _ShowStatistics = true;

		public SetShowCellCycleStatisticAction(SheetItemSelection selection, bool showStatistics)
		{
			_Selection = selection;
			_ShowStatistics = showStatistics;
		}

		public override string Description
		{
			get
			{
				// The same text is returned whether statistics are being shown or hidden.
				return Properties.Resources.Show_CellCycleStatisticsActionDescription;
			}
		}

		protected override void Execute(IModel model)
		{
			var analysisModel = model as AnalysisModel;

			var sheetItems = _Selection.GetSheetItems(analysisModel);

			foreach (SheetItem sheetItem in sheetItems)
			{
				var cellCyclePlot = sheetItem as CellCyclePlotSheetItem;
				cellCyclePlot.ShowCellCycleStatistics = _ShowStatistics;
			}
		}


	}
}
